/*
 * Loads the sprite layout for a texture and answers lookups by tag and sprite number, optionally
 * with a bit mask per sprite. loadUVData tries its sources in order. First it tries an entry in
 * the shared resource file opened by loadUVX. Next it tries a binary file named like the given
 * file with "x" appended. Last it reads the given file as XML and, failing that, as binary. Each
 * load rebuilds tagList, which maps a tag number to the index of its first area, and the binary
 * paths also read an optional .msk file of masks that line up with the area list.
 */
using System;					
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Windows.Forms;

using SlimDX;
using SlimDX.Direct3D9;
using System.Collections.Generic;

namespace DXGraphics
{
    public class UVSpriteLoader
    {
        public UVXSaveData UVData;
        public int[] tagList;
        /// <summary>
        /// Static, so all instances share it. loadUVX sets it, closeUVX clears it, and loadUVData
        /// checks it first when it is set.
        /// </summary>
        private static ResourceLoader uvxLoader = null;

        public static void loadUVX(string filename)
        {
            uvxLoader = new ResourceLoader(filename);
        }

        public static void closeUVX()
        {
            if (uvxLoader != null)
            {
                uvxLoader.Close();
                uvxLoader = null;
            }
        }

        /// <summary>
        /// Returns the loaded texture path. It returns "" when binary loading leaves UVData null.
        /// All file paths are resolved under the application's startup folder.
        /// </summary>
        public string loadUVData(string filename)
        {

            if (uvxLoader != null)
            {
  
                // The resource key is the bare file name: "sprites/hud.uv" looks up "hud", which
                // ResourceLoader then normalises.
                string name = System.IO.Path.GetFileNameWithoutExtension(filename);
                MemoryStream ms = uvxLoader.LoadUVX(name);
                
                if (ms != null)
                {
                    try
                    {
                        IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        UVData = (UVXSaveData)formatter.Deserialize(ms);
                        BuildTagList();

                        // The mask name comes from the same "x" name: "hud.uv" becomes "hud.uvx",
                        // which loadMask turns into "hud.msk".
                        string fileMask = Path.Combine(System.Windows.Forms.Application.StartupPath, filename) + "x";
                        loadMask(fileMask);
                    }
                    catch (System.Exception)
                    {
                    }

                    // Once a resource entry matched, the method returns here even if deserialising
                    // failed, giving "" or the path of any earlier load. Only a missing entry
                    // falls through to the file sources.
                    ms.Close();

                    if (UVData!=null)
                        return UVData.TexturePath.ToString();
                    else
                        return "";
                }
            }


            string file =  Path.Combine(System.Windows.Forms.Application.StartupPath, filename);
            string newFile = file + "x";

            // A binary file with the "x" suffix takes precedence over the named file itself.
            if (File.Exists(newFile))
            {
                Stream stream = new FileStream(newFile, FileMode.Open, FileAccess.Read);
                try
                {
                    IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    UVData = (UVXSaveData)formatter.Deserialize(stream);
                    BuildTagList();
                    loadMask(newFile);
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    stream.Close();
                }
                if (UVData != null)
                    return UVData.TexturePath.ToString();
                else
                    return "";
            }

            // In the XML path, areas are copied from the untyped ArrayList into the typed list,
            // and no mask is loaded.
            XmlSerializer s = new XmlSerializer(typeof(UVSaveData));

            FileStream fs = null;
            try
            {
                UVSaveData tmpUV = new UVSaveData();
                // UVData is replaced before reading. If both the XML read and the binary retry
                // fail, UVData is this empty object and the method returns "".
                UVData = new UVXSaveData();

                fs = new FileStream(file, FileMode.Open,  FileAccess.Read);
                tmpUV = (UVSaveData)s.Deserialize(fs);
                fs.Close();

                UVData.TexturePath = tmpUV.TexturePath;
                
                foreach (TextureAreaData t in tmpUV.UVAreaList)
                {
                    UVData.UVAreaList.Add(t);
                }

                BuildTagList();

                return UVData.TexturePath;

            }
            catch (System.Exception)
            {
                if (fs != null)
                    fs.Close();
                // Retries the same file as binary, with the mask name taken from that file's own
                // name.
                Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read);
                try
                {
                    IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    UVData = (UVXSaveData)formatter.Deserialize(stream);
                    BuildTagList();
                    loadMask(file);
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    stream.Close();
                }
                if (UVData!=null)
                    return UVData.TexturePath.ToString();
                else
                    return "";
            }
            
        }
        /// <summary>
        /// loadMask appends masks in file order without clearing this list, and getMask indexes it
        /// by area index.
        /// </summary>
        public List<MaskImage> maskList = new List<MaskImage>();

        /// <summary>
        /// Uses one bit per pixel, eight pixels per byte. width is the number of bytes per row, so
        /// pixel (x, y) is bit x &amp; 7 of byte x/8 + y*width. Example: with width 4, pixel (10,
        /// 2) is bit 2 of byte 9.
        /// </summary>
        public class MaskImage
        {
            public int width = 0;
            public int height = 0;
            public byte[] data;

            public void initMask(int w, int h)
            {
                width = w;
                height = h;
                data = new byte[width * h];
            }

            public void setData(int offset, byte newData)
            {
                data[offset] = newData;
            }

            public bool test(int x, int y)
            {
                int offset = x / 8 + y * width;

                if ((data[offset] & (byte)(1 << (x & 7))) != 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// The mask file holds a 32-bit count, then for each mask a 32-bit width and height
        /// followed by width*height bytes. Any error, including a missing file, is swallowed, and
        /// masks already added stay in the list.
        /// </summary>
        private void loadMask(string filename)
        {
            // load the Mask image.  There maybe not be one.
            string mskFile = filename.Replace(".uvx", ".msk");
            FileStream fs = null;
            try
            {
                fs = new FileStream(mskFile, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);


                int maskCount = br.ReadInt32();

                for (int i = 0; i < maskCount; i++)
                {
                    MaskImage m = new MaskImage();
                    int w = br.ReadInt32();
                    int h = br.ReadInt32();
                    m.initMask(w, h);

                    int s = w * h ;
                    for (int j = 0; j < s; j++)
                    {
                        m.setData(j, br.ReadByte());
                    }
                    maskList.Add(m);
                }


                br.Close();
                fs.Close();
            }
            catch (System.Exception)
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Computes the area index as GetSpriteXYdata does, falls back to 0 when it is past the
        /// last area, and returns null when fewer masks than that were loaded.
        /// </summary>
        public MaskImage getMask(int tagID, int spriteNo)
        {

            int areaIndex = tagList[tagID] + spriteNo;
            if (areaIndex >= UVData.UVAreaList.Count)
                areaIndex = 0;
            if (maskList != null && (maskList.Count > areaIndex))
                return maskList[areaIndex];
            return (null);

        }


        /// <summary>
        /// Sizes tagList to the number of tagged areas + 2, so tags run from 1 up and the first and
        /// last slots stay 0. Example: areas [tagged, plain, tagged] give ct 4 and tagList [0, 0,
        /// 2, 0].
        /// </summary>
        public void BuildTagList()
        {
            int ct = 2;
            foreach (TextureAreaData t in UVData.UVAreaList)
            {
                if (!string.IsNullOrEmpty(t.tagString))
                    ct++;
            }

            int i = 0;
            int n = 1;
            tagList = new int[ct];
            for (int dp = 0; dp < ct; dp++)
            {
                tagList[dp] = 0;
            }

            foreach (TextureAreaData t in UVData.UVAreaList)
            {
                if (!string.IsNullOrEmpty(t.tagString))
                {
                    tagList[n++] = i;
                }
                i++;

                // For areas still marked -1, the current size becomes the real size and the corner
                // becomes zero, so GetSpriteXYdata returns realSize equal to the source
                // rectangle's size.
                if (t.oldWidth == -1)
                {
                    t.oldWidth = t.width;
                    t.oldHeight = t.height;
                    t.xCorner = 0;
                    t.yCorner = 0;
                }
            }

        }

        /// <summary>
        /// The index is used as it is; a tag beyond tagList or an area index past the list throws.
        /// </summary>
        public void GetSpriteUVdata(
                int spriteTag, int spriteTagOfset,
                ref int width, ref int height)
        {

            int areaIndex = tagList[spriteTag] + spriteTagOfset;
            TextureAreaData t = UVData.UVAreaList[areaIndex];

            width = t.width;
            height = t.height;

        }

       
        /// <summary>
        /// An index past the end falls back to area 0. Any exception, such as a tag beyond tagList
        /// or a null UVData, gives a 1x1 source rectangle at the origin, a zero corner and a 1x1
        /// real size.
        /// </summary>
        public void GetSpriteXYdata(
                int spriteTag, int spriteTagOfset,
                out Rectangle sourceRect, out PointF cornerOffset, out SizeF realSize)
        {
            try
            {
                int areaIndex = tagList[spriteTag] + spriteTagOfset;
                if (areaIndex >= UVData.UVAreaList.Count)
                    areaIndex = 0;

                TextureAreaData t = UVData.UVAreaList[areaIndex];

                sourceRect = new Rectangle(t.xOfset, t.yOfset, t.width, t.height);
                cornerOffset = new PointF(t.xCorner, t.yCorner);
                realSize = new SizeF(t.oldWidth, t.oldHeight);
            }
            catch (System.Exception)
            {
                sourceRect = new Rectangle(0, 0, 1, 1);
                cornerOffset = new PointF(0f, 0f);
                realSize = new SizeF(1, 1);
            }

        }

        public int GetNumSprites()
        {
            return UVData.UVAreaList.Count;
        }
    }
}
