/*
 * Plain data holder for a text string with its offset, color and two flags; it has no methods.
 */
using System.Drawing;

namespace DXGraphics
{
    public class SpriteText
    {
        public string m_attachedText = "";
        /// <summary>
        /// The integer Point converts implicitly to PointF, so the offset starts at zero.
        /// </summary>
        public PointF m_attachedTextOffset = new Point(0, 0);
        public Color m_attachedTextColor = ARGBColors.White;
        public bool m_attachedTextCentered = false;
        public bool m_attackedTextKeepVisible = false;
    } // end SpriteText
}
