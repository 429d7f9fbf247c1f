using System;
using System.Drawing;
using SlimDX;
using SlimDX.Direct3D9;
using Font = SlimDX.Direct3D9.Font;
namespace DXGraphics
{
    public class DXFont
    {
        //this object stores the actual font object
        private Font font;
        private Device dev;

        //setup the font ready to draw
        public void initFont(Device newDev, FontDesc myDesc)
        {
            dev = newDev;
            // This description is filled in but never passed on; the Font constructor below takes
            // the same values directly.
            FontDescription fontDesc = new FontDescription();
            fontDesc.FaceName = myDesc.Family;
            fontDesc.Quality = FontQuality.ClearTypeNatural;
            fontDesc.Height = myDesc.Height;
            fontDesc.Weight = myDesc.weight;
            fontDesc.OutputPrecision = Precision.TrueType;
            try
            {
                font = new Font(newDev, myDesc.Height, 0, myDesc.weight, 0, false, CharacterSet.Default, Precision.TrueType , FontQuality.ClearTypeNatural, PitchAndFamily.DontCare,  myDesc.Family);
            }
            catch (Exception)
            {
                font = null;
            }

            // Reached when the requested family threw; try one fixed system face before giving up.
            if (font == null)
            {
                try
                {
                    font = new Font(newDev, myDesc.Height, 0, myDesc.weight, 0, false, CharacterSet.Default, Precision.TrueType, FontQuality.ClearTypeNatural, PitchAndFamily.DontCare, "Microsoft Sans Serif");
                }
                catch (Exception)
                {
                    // Both attempts failed, so font stays null: drawText draws nothing and
                    // getTextSize gives an empty rectangle.
                    font = null;
                    return;
                }
            }

            // Caches glyphs for character codes 0 to 255 up front, so text in that range draws
            // without creating glyphs on first use.
            font.PreloadCharacters(0, 255);
        }

        //call this function when we are cleaning up.
        public void dispose()
        {
            if (font != null)
            {
                font.Dispose();
                font = null;
            }
            // Only the font is disposed; the device is owned by the caller and is just dropped
            // here.
            dev = null;
        }

        //draw text with a certain colour in a certain place on the screen
        //you can specify that you want the text to be centered or not
        //pass in false for left alignment.
        public void drawText(string text, float x, float y, Color col, bool centered)
        {
            //draw text settings
            DrawTextFormat flags = DrawTextFormat.Left | DrawTextFormat.WordBreak | DrawTextFormat.ExpandTabs | DrawTextFormat.NoClip;
            if (centered)
            {
                flags |= DrawTextFormat.Center;
                // Centering works inside the 1000-wide rect, so shifting left by half its width
                // puts the centre near x. For example, x = 400 gives a rect from -100 to 900,
                // centred on 400.
                x -= 500f;//Its not exact but it does the job :D
            }
            // Height 50 has no effect on clipping because of NoClip; the width of 1000 is the
            // word-wrap limit.
            Rectangle rect = new Rectangle((int)x, (int)y, 1000, 50);// rect max size

            if (font == null) { return; }
            font.DrawString(null, text, rect, flags, col);
        }

        public Rectangle getTextSize(string text)
        {
            //draw text settings
            DrawTextFormat flags = DrawTextFormat.Left | DrawTextFormat.WordBreak | DrawTextFormat.ExpandTabs | DrawTextFormat.NoClip;
            Rectangle rect = new Rectangle(0, 0, 1000, 50);// rect max size
            // The rect above is not used: MeasureString with WordBreak and no rect measures
            // without the 1000-pixel wrap width, so wrapped text can measure wider than drawText
            // shows it.
            if (font == null) { return new Rectangle(); }
            return font.MeasureString(null, text, flags);
        }
    }
}
