using System.Drawing;

namespace DXGraphics
{
    /// <summary>
    /// Colours named by the graphics code, as plain ARGB values.
    /// </summary>
    public static class ARGBColors
    {
        public static readonly Color White = Color.FromArgb(255, 255, 255, 255);
        public static readonly Color Black = Color.FromArgb(255, 0, 0, 0);
        public static readonly Color Yellow = Color.FromArgb(255, 255, 255, 0);
    }
}
