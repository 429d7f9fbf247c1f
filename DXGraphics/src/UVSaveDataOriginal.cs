/*
 * Reads a sprite layout from XML into UVSaveDataOriginal and looks sprites up by tag. It uses the
 * same XML root name as UVSaveData, but its areas are TextureAreaDataOriginal, whose oldWidth and
 * oldHeight start at 0. After each load, BuildTagList maps each tagged area to a tag number. The
 * Get methods then turn a tag plus an offset into an index into the area list.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;

using SlimDX;
using SlimDX.Direct3D9;



namespace DXGraphics
{
    [Serializable]
    public class TextureAreaDataOriginal
    {
        public string tagString;
        public int xOfset;
        public int yOfset;
        public int width;
        public int height;
        public int xCorner;
        public int yCorner;
        public int oldWidth;
        public int oldHeight;
    }

    [System.Xml.Serialization.XmlRootAttribute("UVSaveData", Namespace = "http://www.velnofen.com", IsNullable = false)]
    [System.Xml.Serialization.XmlInclude(typeof(TextureAreaDataOriginal))]
    public class UVSaveDataOriginal
    {
        public string TexturePath = "";

        public int textureXPos = 0;		// Starting draw position of texture
        public int textureYPos = 0;       // Starting draw position of texture

        public int insertArrayWidth = 10;
        public int insertArrayHeight = 10;
        public int CurrentArea = 0;
        public int insertArrayWidthOffset = 0;
        public int insertArrayHeightOffset = 0;
        public Color boundingBoxColor = ARGBColors.Yellow;


        [System.Xml.Serialization.XmlElement(typeof(TextureAreaDataOriginal))]
        public ArrayList UVAreaList = new ArrayList();
    }
    public class UVSpriteLoaderOriginal
    {
        public UVSaveDataOriginal UVData = new UVSaveDataOriginal();
        /// <summary>
        /// Has a fixed 1000 slots. Tag numbers start at 1 and slot 0 stays 0, so at most 999 tagged
        /// areas fit before writing past the array throws.
        /// </summary>
        public int[] tagList = new int[1000];

        /// <summary>
        /// Returns the texture path on success, or "" on any failure, closing the file either way.
        /// After a failure, UVData and tagList keep their earlier contents.
        /// </summary>
        public string loadUVData(string filename)
        {
            XmlSerializer s = new XmlSerializer(typeof(UVSaveDataOriginal));

            FileStream fs = null;
            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                UVData = (UVSaveDataOriginal)s.Deserialize(fs);
                fs.Close();
                BuildTagList();
                return UVData.TexturePath;
            }
            catch (System.Exception)
            {
                if (fs != null)
                    fs.Close();
                return "";
            }
        }

        /// <summary>
        /// Any error is swallowed, so UVData and tagList stay as they were.
        /// </summary>
        public void loadUVData(byte[] sourceData)
        {
            XmlSerializer s = new XmlSerializer(typeof(UVSaveDataOriginal));
            try
            {
                MemoryStream fs = new MemoryStream(sourceData);
                UVData = (UVSaveDataOriginal)s.Deserialize(fs);
                fs.Close();
                BuildTagList();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Example: areas [tagged, untagged, untagged, tagged] give tagList[1] = 0 and tagList[2] =
        /// 3, so tag 2 with offset 0 is area 3. All slots are zeroed first, so tags not set by this
        /// load point at area 0.
        /// </summary>
        public void BuildTagList()
        {
            int taglistPtr = 0;
            int nextTag = 1;

            // clear the tag list
            for (int dp = 0; dp < 1000; dp++)
            {
                tagList[dp] = 0;
            }

            foreach (TextureAreaDataOriginal t in UVData.UVAreaList)
            {
                if (!string.IsNullOrEmpty(t.tagString))
                {

                    tagList[nextTag++] = taglistPtr;
                }
                taglistPtr++;
            }

        }

        /// <summary>
        /// Fills only width and height; the four texture coordinate refs come back unchanged. The
        /// index is used as it is, with no fallback.
        /// </summary>
        public void GetSpriteUVdata(
                int spriteTag, int spriteTagOfset,
                ref int width, ref int height,
                ref float Tu1, ref float Tv1, ref float Tu2, ref float Tv2)
        {

            int areaIndex = tagList[spriteTag] + spriteTagOfset;
            TextureAreaDataOriginal t = (TextureAreaDataOriginal)UVData.UVAreaList[areaIndex];

            width = t.width;
            height = t.height;

        }

        /// <summary>
        /// An index past the end falls back to area 0. For example, with 5 areas, a tag pointing at
        /// area 3 plus offset 4 gives 7, so area 0 is returned.
        /// </summary>
        public void GetSpriteXYdata(
                int spriteTag, int spriteTagOfset,
                out Rectangle sourceRect
            )
        {

            int areaIndex = tagList[spriteTag] + spriteTagOfset;
            if (areaIndex >= UVData.UVAreaList.Count)
                areaIndex = 0;

            TextureAreaDataOriginal t = (TextureAreaDataOriginal)UVData.UVAreaList[areaIndex];

            sourceRect = new Rectangle(t.xOfset, t.yOfset, t.width, t.height);
        }

        public int GetNumSprites()
        {
            return UVData.UVAreaList.Count;
        }

        /// <summary>
        /// Returns the live list, so any change the caller makes affects later lookups.
        /// </summary>
        public ArrayList getSpriteList()
        {
            return UVData.UVAreaList;
        }
    }


}
