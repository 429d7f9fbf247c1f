/*
 * Holds a face name, a pixel height and a Direct3D font weight for DXFont.initFont to read. The
 * write-only Weight property converts a five-step scale into FontWeight values.
 */
using SlimDX.Direct3D9;

namespace DXGraphics
{
    //source for a font which is rendered with d3d
    public class FontDesc
    {
        public enum Weighting
        {
            Light = 0,
            Normal = 1,
            Medium = 2,
            SemiBold = 3,
            Bold = 4,
        }

        public string Family = "";
        public FontWeight weight = FontWeight.Normal;
        public int Height = 18;

        /// <summary>
        /// A value outside the five names leaves weight unchanged.
        /// </summary>
        public Weighting Weight
        {
            set
            {
                switch (value)
                {
                    case Weighting.Light: weight = FontWeight.Light; break;
                    case Weighting.Normal: weight = FontWeight.Normal; break;
                    case Weighting.Medium: weight= FontWeight.Medium; break;
                    case Weighting.SemiBold: weight =  FontWeight.Semibold; break;
                    case Weighting.Bold: weight = FontWeight.Bold; break;
                }
            }
        }
    }
}
