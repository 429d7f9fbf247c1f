/*
 * Reads named entries from a .resources file through one reader and enumerator, which the
 * constructor opens and every lookup shares. Each Load method normalises the requested ID, rewinds
 * the enumerator and scans all entries for a key that matches without regard to case. It returns
 * the entry as an image, a memory stream or a stream, or null when nothing matches. Close releases
 * the reader, and the loader cannot be used after that.
 */
using System;
using System.IO;
using System.Resources;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Windows.Forms;


namespace DXGraphics
{
    public class ResourceLoader
    {
        /// <summary>
        /// The reader and its enumerator are created together, and every lookup resets and walks
        /// this one enumerator, so two lookups must not run at the same time.
        /// </summary>
        System.Resources.IResourceReader rr;
        System.Collections.IDictionaryEnumerator en;

        /// <summary>
        /// Application.DoEvents lets pending UI messages run first. Backslashes in the path are
        /// turned into the platform separator before the file is opened.
        /// </summary>
        public ResourceLoader(string fileName)
        {
            Application.DoEvents();
            rr = new System.Resources.ResourceReader(fileName.Replace('\\', Path.DirectorySeparatorChar));
            en = rr.GetEnumerator();
        }

        public Image LoadImage(string resourceID)
        {
            // Example: "Big-Tree!.png" becomes "big-tree!.png", then "big_tree!.png", then
            // "big_tree_.png", and finally "big_tree_".
            string id = resourceID.ToLowerInvariant();
            id = id.Replace('-', '_');
            id = id.Replace('!', '_');
            id = id.Replace(' ', '_');
            id = id.Replace(".png", "");
            id = id.Replace(".jpg", "");

            // Reset is needed because the shared enumerator may still sit at the end from an
            // earlier lookup. Each call costs one full pass over the entries.
            en.Reset();
            while (en.MoveNext())
            {
                string s = ((string)en.Key).ToLowerInvariant();
                if (s == id)
                    return dupImage((Image)en.Value);
            }

            return null;
        }

        /// <summary>
        /// Draws the image 1:1 onto a new 32-bit ARGB bitmap of the same size and then disposes the
        /// source, so the caller must not use i afterwards.
        /// </summary>
        public Image dupImage(Image i)
        {
            Bitmap tempImage = new Bitmap(i.Width, i.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            Graphics gfx = Graphics.FromImage(tempImage);
            Rectangle s = new Rectangle(0, 0, i.Width, i.Height);

            gfx.DrawImage(i, s,s , GraphicsUnit.Pixel);
            gfx.Dispose();
            i.Dispose();
            return tempImage;

        }


        /// <summary>
        /// Uses the same ID normalisation as LoadImage. The entry must hold a byte array, which the
        /// MemoryStream wraps directly.
        /// </summary>
        public MemoryStream LoadUVX(string resourceID)
        {
            string id = resourceID.ToLowerInvariant();
            id = id.Replace('-', '_');
            id = id.Replace('!', '_');
            id = id.Replace(' ', '_');
            id = id.Replace(".png", "");
            id = id.Replace(".jpg", "");

            en.Reset();
            while (en.MoveNext())
            {
                string s = ((string)en.Key).ToLowerInvariant();
                if (s == id)
                {
                    return new MemoryStream(((byte[])en.Value));
                }
            }

            return null;
        }


        /// <summary>
        /// Strips .wav and .mp3 instead of image extensions. The entry must be stored as an
        /// UnmanagedMemoryStream, or the cast throws.
        /// </summary>
        public Stream LoadSFX(string resourceID)
        {
            string id = resourceID.ToLowerInvariant();
            id = id.Replace('-', '_');
            id = id.Replace('!', '_');
            id = id.Replace(' ', '_');
            id = id.Replace(".wav", "");
            id = id.Replace(".mp3", "");

            en.Reset();
            while (en.MoveNext())
            {
                string s = ((string)en.Key).ToLowerInvariant();
                if (s == id)
                    return (UnmanagedMemoryStream)en.Value; 
            }

            return null;
        }

        /// <summary>
        /// Normalises the same way as LoadSFX, but expects the entry as a byte array and wraps it
        /// in a MemoryStream.
        /// </summary>
        public Stream LoadSFXMP3(string resourceID)
        {
            string id = resourceID.ToLowerInvariant();
            id = id.Replace('-', '_');
            id = id.Replace('!', '_');
            id = id.Replace(' ', '_');
            id = id.Replace(".wav", "");
            id = id.Replace(".mp3", "");

            en.Reset();
            while (en.MoveNext())
            {
                string s = ((string)en.Key).ToLowerInvariant();
                if (s == id)
                    return new MemoryStream(((byte[])en.Value));
            }

            return null;
        }


        /// <summary>
        /// Trims the transparent border of the loaded image through ShrunkImage, whose shared
        /// buffer must already be sized by ShrunkImage.Start.
        /// </summary>
        public ShrunkImage LoadShrunkImage(string resourceID)
        {
            return ShrunkImage.FromImage(LoadImage(resourceID));
        }


        /// <summary>
        /// Normalises less than the other loaders: it only lowercases, turns '-' into '_' and
        /// removes ".png". One full pass finds both the image under id and its UV bytes under id +
        /// "_uv". For example, "hud-icons.png" needs the entries "hud_icons" and "hud_icons_uv",
        /// and if either is missing the result is null.
        /// </summary>
        public Image[] LoadImagesFromUV(string resourceID)
        {
            string id = resourceID.ToLowerInvariant();
            id = id.Replace('-', '_');
            id = id.Replace(".png", "");

            en.Reset();


            string uvID = id + "_uv";

            Image i = null;
            byte[] uv = null;

            while (en.MoveNext())
            {
                string s = ((string)en.Key).ToLowerInvariant();
                if (s == id)
                    i = (Image)en.Value;
                else if (s == uvID)
                    uv = (byte[])en.Value;
            }

            if (uv!= null  && i != null)
            {
                return UVImageLoader.loadImagesFromUVResourceFile(uv, i);
            }
            else 
                return null;
        }

        /// <summary>
        /// Does nothing if the loader is already closed. Otherwise it closes the reader, drops both
        /// references and forces a collection that waits for finalizers before it returns.
        /// </summary>
        public void Close()
        {
            if (rr != null)
            {
                rr.Close();
                en = null;
                rr = null;
                GC.Collect();           
                GC.WaitForPendingFinalizers();
            }
        }
    }
}
