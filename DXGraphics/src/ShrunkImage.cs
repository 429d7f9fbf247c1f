/*
 * Crops fully transparent borders off a bitmap and records where the kept part sat in the
 * original, so it can be drawn back at the same spot. Start must run first to allocate a static
 * pixel buffer of at least width*height*4 bytes for the largest image; Stop frees it. FromFile and
 * FromImage copy the pixels into that buffer as 32-bit ARGB. They then count blank rows from the
 * top and bottom and blank columns from the left and right, using xLineBlank and yLineBlank, and
 * draw the kept rectangle into a new bitmap. Because the buffer is static, two trims must not run
 * at the same time.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace DXGraphics
{
    public class ShrunkImage
    {
        /// <summary>
        /// Allocates four bytes per pixel. For example, Start(512, 512) gives 1,048,576 bytes,
        /// which covers any image of up to 262,144 pixels.
        /// </summary>
        public static void Start(int xSize, int ySize)
        {
            // size it properly
            Shrink_RgbBytes = new byte[xSize*ySize*4];
        }

        public static void Stop()
        {
            Shrink_RgbBytes = null;
        }


        /// <summary>
        /// Holds the trimmed bitmap. Its size is given by size, and its position in the original by
        /// topCorner.
        /// </summary>
        public Image image = null;
        public Size size = new Size();
        public Point topCorner = new Point();
        /// <summary>
        /// The kept region, in the coordinates of the original image.
        /// </summary>
        public Rectangle Dest
        {
            get
            {
                return new Rectangle(topCorner.X, topCorner.Y, size.Width, size.Height);
            }
        }

        /// <summary>
        /// The same size as Dest but placed at the origin, which is the whole trimmed bitmap.
        /// </summary>
        public Rectangle Source
        {
            get
            {
                return new Rectangle(0, 0, size.Width, size.Height);
            }
        }

        /// <summary>
        /// Shared by every trim and sized by Start. It holds rows back to back, width*4 bytes each,
        /// which matches the stride of a 32bpp lock.
        /// </summary>
        static byte[] Shrink_RgbBytes = null;

        /// <summary>
        /// Loads the file and trims it exactly like FromImage. The loaded image is disposed before
        /// returning, so only the cropped copy remains.
        /// </summary>
        public static ShrunkImage FromFile(string filename)
        {
            ShrunkImage si = new ShrunkImage();
            Image tempImage = Image.FromFile(filename);
            // Pixel (x, y) starts at byte (x + y*width)*4, and its alpha value is at that offset +
            // 3.
            int sizeInBytes = tempImage.Width * tempImage.Height * 4;
            
            Rectangle rect = new Rectangle(0, 0, tempImage.Width, tempImage.Height);
            Bitmap b = (Bitmap)tempImage;
            
            // Lock the bitmap's bits.
            BitmapData bmpData =
                b.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // Get the address of the first line.
            IntPtr ptr = bmpData.Scan0;

            // Copy the RGB values into the array.
            Marshal.Copy(ptr,  Shrink_RgbBytes, 0, sizeInBytes);

            // Unlock the bits.
            b.UnlockBits(bmpData);


            // top bit
            int TopBit = 0;
            // The loop stops at Height-1, so the last row is never counted from the top. For
            // example, a 10-row image with 3 transparent top rows gives TopBit 3.
            for (int y = 0; y < tempImage.Height - 1; y++)
            {
                bool isBlank = xLineBlank(0, y, tempImage.Width, Shrink_RgbBytes);

                if (isBlank == false)
                    break;
                TopBit++;
            }

            // bottom bit
            int BottomBit = 0;
            // Only rows below TopBit are scanned, so the top and bottom trims never overlap. In a
            // fully transparent image TopBit reaches Height-1 and BottomBit stays 0, which leaves
            // one row.
            for (int y = tempImage.Height - 1; y > TopBit; y--)
            {
                bool isBlank = xLineBlank(0, y, tempImage.Width, Shrink_RgbBytes);

                if (isBlank == false)
                    break;
                BottomBit++;
            }

            // left hand bit
            int LeftBit = 0;
            // Columns follow the same rules as rows: the last column is never counted from the
            // left, and the right scan stops at LeftBit, so at least one column is always kept.
            for (int x = 0; x < tempImage.Width - 1; x++)
            {
                bool isBlank = yLineBlank(0, x, tempImage.Height, tempImage.Width, Shrink_RgbBytes);

                if (isBlank == false)
                    break;
                LeftBit++;
            }

            // right hand bit
            int RightBit = 0;
            for (int x = tempImage.Width - 1; x > LeftBit; x--)
            {
                bool isBlank = yLineBlank(0, x, tempImage.Height, tempImage.Width, Shrink_RgbBytes);

                if (isBlank == false)
                    break;
                RightBit++;
            }

            si.topCorner = new Point(LeftBit, TopBit);
            // Example: a 100x80 image with LeftBit 10, RightBit 5, TopBit 4 and BottomBit 6 gives
            // size 85x70 at corner (10, 4).
            si.size = new Size(tempImage.Width - LeftBit - RightBit, tempImage.Height - TopBit - BottomBit);

            Bitmap finishedBitmap = new Bitmap(si.size.Width, si.size.Height);
            Graphics gfx = Graphics.FromImage(finishedBitmap);

            // Dest picks the kept region out of the source, and Source covers the whole new
            // bitmap, so the pixels are copied 1:1 to the new bitmap's origin.
            Rectangle from = si.Dest;
            Rectangle to = si.Source;
            gfx.DrawImage(b, to, from, GraphicsUnit.Pixel);
            si.image = finishedBitmap;

            b.Dispose();
            gfx.Dispose();

            return si;
        }


        /// <summary>
        /// The image must be a Bitmap, or the cast throws. It is disposed on return, so the caller
        /// must not use it afterwards; only si.image survives.
        /// </summary>
        public static ShrunkImage FromImage(Image tempImage)
        {
            ShrunkImage si = new ShrunkImage();
            int sizeInBytes = tempImage.Width * tempImage.Height * 4;

            Rectangle rect = new Rectangle(0, 0, tempImage.Width, tempImage.Height);

            Bitmap b = (Bitmap)tempImage;

            // Lock the bitmap's bits.
            BitmapData bmpData =
                b.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // Get the address of the first line.
            IntPtr ptr = bmpData.Scan0;

            // Copy the RGB values into the array.
            Marshal.Copy(ptr, Shrink_RgbBytes, 0, sizeInBytes);

            // Unlock the bits.
            b.UnlockBits(bmpData);


            // top bit
            int TopBit = 0;
            for (int y = 0; y < tempImage.Height - 1; y++)
            {
                bool isBlank = xLineBlank(0, y, tempImage.Width, Shrink_RgbBytes);

                if (isBlank == false)
                    break;
                TopBit++;
            }

            // bottom bit
            int BottomBit = 0;
            for (int y = tempImage.Height - 1; y > TopBit; y--)
            {
                bool isBlank = xLineBlank(0, y, tempImage.Width, Shrink_RgbBytes);

                if (isBlank == false)
                    break;
                BottomBit++;
            }

            // left hand bit
            int LeftBit = 0;
            for (int x = 0; x < tempImage.Width - 1; x++)
            {
                bool isBlank = yLineBlank(0, x, tempImage.Height, tempImage.Width, Shrink_RgbBytes);

                if (isBlank == false)
                    break;
                LeftBit++;
            }

            // right hand bit
            int RightBit = 0;
            for (int x = tempImage.Width - 1; x > LeftBit; x--)
            {
                bool isBlank = yLineBlank(0, x, tempImage.Height, tempImage.Width, Shrink_RgbBytes);

                if (isBlank == false)
                    break;
                RightBit++;
            }

            si.topCorner = new Point(LeftBit, TopBit);
            si.size = new Size(tempImage.Width - LeftBit - RightBit, tempImage.Height - TopBit - BottomBit);

            Bitmap finishedBitmap = new Bitmap(si.size.Width, si.size.Height);
            Graphics gfx = Graphics.FromImage(finishedBitmap);

            Rectangle from = si.Dest;
            Rectangle to = si.Source;
            gfx.DrawImage(b, to, from, GraphicsUnit.Pixel);
            si.image = finishedBitmap;

            b.Dispose();
            gfx.Dispose();

            return si;
        }

        /// <summary>
        /// Tests one column. It walks lineHeight rows from yPos at column xPos and returns false at
        /// the first pixel whose alpha byte is not zero. Pixel (0, 0) and pixel (153, 499) are
        /// always skipped, so an opaque pixel there does not stop the trim.
        /// </summary>
        private static bool yLineBlank(int yPos, int xPos, int lineHeight, int lineWidth, byte[] rgbValues)
        {
            for (int i = yPos; i < yPos + lineHeight; i++)
            {
                int pixel = (xPos + i * lineWidth);
                if (rgbValues[pixel * 4 + 3] != 0) // if not the specified transparent colour
                {
                    if (xPos == 0 && i == 0 || xPos == 153 && i == 499)	// & the first pixel isn't the transparent colour
                        continue;
                    return false;
                }
            }
            return true;

        }


        /// <summary>
        /// Does the same test along row yPos, where byte (i + yPos*lineWidth)*4 + 3 is the alpha
        /// value of pixel (i, yPos). The same two pixel positions are skipped.
        /// </summary>
        private static bool xLineBlank(int xPos, int yPos, int lineWidth, byte[] rgbValues)
        {
            for (int i = xPos; i < xPos + lineWidth; i++)
            {
                int pixel = (i + yPos * lineWidth);
                if (rgbValues[pixel * 4 + 3] != 0) // if not the specified transparent colour
                {

                    if (i == 0 && yPos == 0 || i == 153 && yPos == 499)	// & the first pixel isn't the transparent colour
                        continue;
                    return false;
                }
            }
            return true;
        }



    }
}
