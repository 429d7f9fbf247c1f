/*
 * Wraps one textured 2D sprite and keeps its frame rectangle, size, pivot, rotation, tint and
 * position, with up to two text labels attached. Initialize stores a GraphicsMgr in a static field
 * shared by every instance and loads the frame rectangle for the current texture and frame. Each
 * frame, Update picks the animation frame from elapsed time and facing, then computes the absolute
 * drawPos by adding this sprite's local pos2d to its parent's drawPos, and recurses into the
 * children. AddToRenderList queues the sprite by layer, and Draw submits it through the shared
 * manager, drawing the labels between endSprites and beginSprites. Parent and child links form a
 * tree whose positions, layers and draw order follow the parent.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using SlimDX;
using SlimDX.Direct3D9;


namespace DXGraphics
{
    public class SpriteWrapper
    {
        public int TroopType = 0;
        public bool GreenTroop = false;

        private int tagID;
        private UVSpriteLoader spriteLoader = null;
        /// <summary>
        /// One generator is shared by all instances and is read only by randomizeAnimStart.
        /// </summary>
        private static Random commonRand = new Random();

        /// <summary>
        /// Static, so it is shared by all sprites: any Initialize call with a non-null manager
        /// replaces it, and every later Draw, keepVisible or keepBounded call on any sprite uses
        /// that manager.
        /// </summary>
        private static GraphicsMgr gfx;

        public bool isStatic = false;

        #region drawmodes
        public const int DRAW_ORIGIN_FAKE = 0;
        public const int DRAW_ORIGIN_CLEAR = 1;
        public const int DRAW_ORIGIN_CLEAR_NOCENTRE = 2;
        public const int DRAW_ORIGIN_CHILDREN = 4;

        #endregion

        public static bool borderVisible = false;

        private SpriteWrapper parent = null;
        /// <summary>
        /// Stays null until the first AddChild or AddChildAsLast call, so every traversal checks it
        /// for null first.
        /// </summary>
        protected List<SpriteWrapper> children;
        /// <summary>
        /// When true, Draw draws the children straight after this sprite, and AddToRenderList does
        /// not queue them on their own.
        /// </summary>
        private bool drawChildrenTogether = false;
        /// <summary>
        /// Once ForceDrawChildrenWithParent sets this, Initialize no longer clears
        /// drawChildrenTogether, and nothing shown here sets it back.
        /// </summary>
        private bool drawChildrenTogetherAlways;


        private bool bVisible = false;
        private bool bUseTransparency = false;

        // default size of the frame
        private SizeF defaultSize;
        // full size of the texture frame
        private SizeF originalSize;

        // the offset of the image within the cell, which is removed
        public PointF cornerOffset;

        private int textureID = -1;
        /// <summary>
        /// The size actually drawn. AdjustScaling and Update rebuild it from defaultSize, except in
        /// scaleMode 1, where it is kept as set.
        /// </summary>
        private SizeF size;
        /// <summary>
        /// Position relative to the parent, or absolute for a root sprite. Update adds it to the
        /// parent's drawPos.
        /// </summary>
        private PointF pos2d;
        /// <summary>
        /// Absolute screen position, valid only after Update has run for this sprite and its
        /// ancestors.
        /// </summary>
        private PointF drawPos;

        //the base center (initial center that is not modified)
        private PointF baseCenter;
        /// <summary>
        /// Working pivot that AdjustScaling derives from BaseCenter. In scaleMode 2 it is
        /// BaseCenter multiplied by ScaleX and ScaleY, so it can differ from what the Center getter
        /// returns.
        /// </summary>
        public PointF center;

        private bool autoCentre = false;
        private float rotationAngle = 0.0f;
        /// <summary>
        /// Kept in step with pos2d by PosX, PosY and move. Drawing reads pos2d and drawPos, not
        /// this vector.
        /// </summary>
        private Vector3 pos;
        private Matrix scaling;
        #region animation

        private bool m_animated = false;
        private int m_baseFrame = 0;
        private int m_numAnimFrames = 1;
        private int m_frameAdvance = 1;
        private int m_frameRate = 25;
        /// <summary>
        /// Optional frame lookup table. When it is set, the animation tick indexes this array
        /// instead of being added straight to m_baseFrame.
        /// </summary>
        private short[] m_animArray = null;
        private int m_currentFrameID = 0;

        private int m_numDirections = 1;
        private int m_upDirectionOffset = 0;
        private int m_currentFacing = 0; //current angle in steps, 0 to  m_numDirections. angle = 0 = up
        /// <summary>
        /// Millisecond timestamp of the animation start. Frames come from the time elapsed since
        /// it, not from how many times Update has been called.
        /// </summary>
        private decimal m_lastTime = 0;
        private bool m_antiClockwiseDirections = false;

        public int CurrentFramID
        {
            get { return m_currentFrameID; }
        }
        #endregion

        private bool pixelAligned = false;

        private int scaleMode = 0; // 0 = no scaling, 1 = fixed size, 2 = scalefactors
        private float m_scaleX = 1f;
        private float m_scaleY = 1f;
        private int layer = -1;
        private bool keepLast = false;

        private Color clColor = ARGBColors.White;
        private bool colorChanged = false;

        private Rectangle sourceRect;

        private SpriteText attachedText1 = null;
        private SpriteText attachedText2 = null;

        private bool polySprite = false;

        #region properties

        public SpriteWrapper Parent
        {
            get { return parent; }
        }

        public int Layer
        {
            get { return layer; }
            set { layer = value; }
        }

        public Rectangle SourceRectangle
        {
            get { return sourceRect; }
            // AdjustScaling runs but defaultSize is left as it was, so in scaleMode 0 the drawn
            // size does not follow the new rectangle.
            set { sourceRect = value; AdjustScaling(); }
        }

        public SizeF Size
        {
            get { return size; }
            // Switches to fixed-size mode, so later Update calls keep this size while the
            // animation frames change.
            set { size = value; scaleMode = 1; AdjustScaling(); }
        }

        public bool isAnimated
        {
            get { return m_animated; }
        }

        public int AnimCount
        {
            get { if (m_animArray != null) return m_animArray.Length; return 0; }
        }

        public float Width
        {
            get { return size.Width; }
            // Changing just one dimension also switches to fixed-size mode, with the other
            // dimension kept as it was.
            set { size.Width = value; scaleMode = 1; AdjustScaling(); }
        }
        public float Height
        {
            get { return size.Height; }
            set { size.Height = value; scaleMode = 1; AdjustScaling(); }
        }



        public float PosX
        {
            get { return pos.X; }
            // Writes both the vector and the 2D copy so the two positions stay the same.
            set
            {
                pos.X = value;
                pos2d.X = value;
            }
        }
        public float PosY
        {
            get { return pos.Y; }
            set
            {
                pos.Y = value;
                pos2d.Y = value;

            }
        }

        public void move(int dx, int dy)
        {
            pos.X += dx;
            pos.Y += dy;
            pos2d.X += dx;
            pos2d.Y += dy;
        }

        /// <summary>
        /// Copies pos2d back through the setters, which lines pos up again after keepVisible,
        /// keepBounded or centreSmallerSprite have changed only pos2d.
        /// </summary>
        public void fixup2DPos()
        {
            PosY = pos2d.Y;
            PosX = pos2d.X;
        }

        public PointF DrawPos
        {
            get { return drawPos; }
        }

        public PointF BaseCenter
        {
            get
            {
                return baseCenter;
            }
            set
            {
                baseCenter = value;
            }
        }
        public PointF Center
        {
            get { return BaseCenter; }
            // Setting a centre turns auto-centring off, so Draw uses the center field, which
            // AdjustScaling has just recomputed.
            set { autoCentre = false; BaseCenter = value; AdjustScaling(); }
        }

        public bool AutoCentre
        {
            get { return autoCentre; }
            set { autoCentre = value; }
        }

        public float RotationAngle
        {
            get { return rotationAngle; }
            set { rotationAngle = value; }
        }

        public bool Visible
        {
            get { return bVisible; }
            set { bVisible = value; }
        }
        public bool UseTransparency
        {
            get { return bUseTransparency; }
            set { bUseTransparency = value; }
        }
        public int TextureID
        {
            get { return textureID; }
            // A reload happens only when the value changes, and reInitialize keeps the current
            // position and centre.
            set
            {
                if (textureID != value)
                {
                    textureID = value;
                    reInitialize(textureID, m_baseFrame);
                }
            }
        }


        public int SpriteNo
        {
            get { return m_baseFrame; }
            set
            {
                // Sets a single static frame. The rectangle is reloaded only when a loader is
                // present, but animation stops in every case.
                m_baseFrame = value;
                if (spriteLoader != null)
                {
                    spriteLoader.GetSpriteXYdata(tagID, m_baseFrame, out sourceRect, out cornerOffset, out originalSize);
                    sourceRect.Width -= fakeWidthShrink;

                    size.Width = sourceRect.Width;
                    size.Height = sourceRect.Height;
                    defaultSize = size;
                    AdjustScaling();
                }
                m_animated = false;
            }
        }


        public bool PixelAlign
        {
            get { return pixelAligned; }
            set { pixelAligned = value; }
        }

        public UVSpriteLoader SourceSpriteLoader
        {
            get { return spriteLoader; }
            set { spriteLoader = value; }
        }

        public bool HasColourChanged
        {
            get { return colorChanged; }
        }

        public Color ColorToUse
        {
            get { return clColor; }
            // Every assignment sets colorChanged, including the one in the constructor, so
            // HasColourChanged is true from construction onward.
            set { colorChanged = true; clColor = value; }
        }

        public int Facing
        {
            get { return m_currentFacing; }
            set { m_currentFacing = value; }
        }

        #region scaling
        public float Scale
        {
            get { return m_scaleX; }
            // Sets both axes and selects scaleMode 2. Draw multiplies cornerOffset, the
            // auto-centre and the rotation pivot by this getter, which returns ScaleX only.
            set { m_scaleX = value; m_scaleY = value; scaleMode = 2; AdjustScaling(); }
        }

        public float ScaleX
        {
            get { return m_scaleX; }
            set { m_scaleX = value; scaleMode = 2; AdjustScaling(); }
        }

        public float ScaleY
        {
            get { return m_scaleY; }
            set { m_scaleY = value; scaleMode = 2; AdjustScaling(); }
        }
        #endregion

        #region drawing children
        public bool DrawChildrenWithParent
        {
            get { return drawChildrenTogether; }
            set { drawChildrenTogether = value; }
        }
        public bool ForceDrawChildrenWithParent
        {
            get { return drawChildrenTogether; }
            // The getter reads the same flag as DrawChildrenWithParent. The setter also marks the
            // choice as permanent, so that Initialize keeps it.
            set { drawChildrenTogether = value; drawChildrenTogetherAlways = true; }
        }
        #endregion
        #endregion

        #region Fixed Scaling

        /// <summary>
        /// Returns to source-pixel size, where the drawn size is reset to defaultSize and center to
        /// BaseCenter.
        /// </summary>
        public void defaultScaling()
        {
            scaleMode = 0;
            AdjustScaling();
        }

        /// <summary>
        /// Mode 0 copies defaultSize, mode 1 keeps size, and mode 2 scales it. Example in mode 2:
        /// defaultSize 40x20, ScaleX 1.5, ScaleY 2 and BaseCenter (10,5) give a size of 60x40 and a
        /// center of (15,10).
        /// </summary>
        private void AdjustScaling()
        {
            switch (scaleMode)
            {
                case 0:
                    size = defaultSize;
                    center = BaseCenter;
                    break;
                case 1:
                    center = BaseCenter;
                    break;
                case 2:
                    size.Width = defaultSize.Width * ScaleX;
                    size.Height = defaultSize.Height * ScaleY;
                    center.X = BaseCenter.X * ScaleX;
                    center.Y = BaseCenter.Y * ScaleY;
                    break;
            }
        }
        #endregion
        #region special text functions

        public void clearText()
        {
            attachedText1 = null;
        }
        /// <summary>
        /// The alpha is clamped to 0 to 255, so 200 plus 100 gives 255 and 30 minus 50 gives 0. The
        /// RGB values are kept.
        /// </summary>
        public void changeAlpha(int value)
        {
            int v;
            v = Math.Max(Math.Min(ColorToUse.A + value, 255), 0);
            ColorToUse = Color.FromArgb(v, ColorToUse.R, ColorToUse.G, ColorToUse.B);
        }

        public string getText()
        {
            if (attachedText1 != null)
            {
                return attachedText1.m_attachedText;
            }
            return "";
        }

        public string getSecondText()
        {
            if (attachedText2 != null)
            {
                return attachedText2.m_attachedText;
            }
            return "";
        }

        public void changeText(string text)
        {
            if (attachedText1 != null)
            {
                attachedText1.m_attachedText = text;
            }
        }
        /// <summary>
        /// A label counts only if it is non-empty and not fully transparent. Draw uses this both to
        /// draw the label and to decide whether to end and restart the sprite batch.
        /// </summary>
        public bool checkTextExists()
        {
            if (attachedText1 != null && attachedText1.m_attachedText.Length > 0 && attachedText1.m_attachedTextColor.A > 0)
            {
                return true;
            }
            return false;
        }

        public void attachText(string text, System.Drawing.Point offset, System.Drawing.Color col, bool centered, bool keepVisible)
        {
            // An existing label object is reused, so every one of its settings is overwritten.
            if (attachedText1 == null)
            {
                attachedText1 = new SpriteText();
            }

            attachedText1.m_attachedText = text;
            attachedText1.m_attachedTextOffset.X = offset.X;
            attachedText1.m_attachedTextOffset.Y = offset.Y;

            attachedText1.m_attachedTextColor = col;
            attachedText1.m_attachedTextCentered = centered;

            attachedText1.m_attackedTextKeepVisible = keepVisible;
        }

        public void attachText(string text, System.Drawing.PointF offset, System.Drawing.Color col, bool centered, bool keepVisible)
        {
            if (attachedText1 == null)
            {
                attachedText1 = new SpriteText();
            }

            attachedText1.m_attachedText = text;
            attachedText1.m_attachedTextOffset = offset;

            attachedText1.m_attachedTextColor = col;
            attachedText1.m_attachedTextCentered = centered;

            attachedText1.m_attackedTextKeepVisible = keepVisible;
        }

        public void moveText(int dX, int dY)
        {
            if (attachedText1 != null)
            {
                attachedText1.m_attachedTextOffset.X += dX;
                attachedText1.m_attachedTextOffset.Y += dY;
            }
        }
        public void moveText(float dX, float dY)
        {
            if (attachedText1 != null)
            {
                attachedText1.m_attachedTextOffset.X += dX;
                attachedText1.m_attachedTextOffset.Y += dY;
            }
        }

        public void changeTextAlpha(int value)
        {
            if (attachedText1 != null)
            {
                // Uses the same 0 to 255 clamp as changeAlpha, but on the first label's colour.
                int v = Math.Max(Math.Min(attachedText1.m_attachedTextColor.A + value, 255), 0);
                attachedText1.m_attachedTextColor = Color.FromArgb(v, attachedText1.m_attachedTextColor.R, attachedText1.m_attachedTextColor.G, attachedText1.m_attachedTextColor.B);
            }
        }


        public void clearSecondText()
        {
            attachedText2 = null;
        }

        public void changeSecondText(string text)
        {
            if (attachedText2 != null)
            {
                attachedText2.m_attachedText = text;
            }
        }
        public void attachSecondText(string text, System.Drawing.PointF offset, System.Drawing.Color col, bool centered, bool keepVisible)
        {
            if (attachedText2 == null)
            {
                attachedText2 = new SpriteText();
            }

            attachedText2.m_attachedText = text;
            attachedText2.m_attachedTextOffset = offset;

            attachedText2.m_attachedTextColor = col;
            attachedText2.m_attachedTextCentered = centered;

            attachedText2.m_attackedTextKeepVisible = keepVisible;
        }

        public void attachSecondText(string text, System.Drawing.Point offset, System.Drawing.Color col, bool centered, bool keepVisible)
        {
            if (attachedText2 == null)
            {
                attachedText2 = new SpriteText();
            }

            attachedText2.m_attachedText = text;
            attachedText2.m_attachedTextOffset.X = offset.X;
            attachedText2.m_attachedTextOffset.Y = offset.Y;

            attachedText2.m_attachedTextColor = col;
            attachedText2.m_attachedTextCentered = centered;

            attachedText2.m_attackedTextKeepVisible = keepVisible;
        }

        public void moveSecondText(int dX, int dY)
        {
            if (attachedText2 != null)
            {
                attachedText2.m_attachedTextOffset.X += dX;
                attachedText2.m_attachedTextOffset.Y += dY;
            }
        }
        public void moveSecondText(float dX, float dY)
        {
            if (attachedText2 != null)
            {
                attachedText2.m_attachedTextOffset.X += dX;
                attachedText2.m_attachedTextOffset.Y += dY;
            }
        }

        public void changeSecondTextAlpha(int value)
        {
            if (attachedText2 != null)
            {
                // Uses the same 0 to 255 clamp, applied to the second label's colour.
                int v = Math.Max(Math.Min(attachedText2.m_attachedTextColor.A + value, 255), 0);
                attachedText2.m_attachedTextColor = Color.FromArgb(v, attachedText2.m_attachedTextColor.R, attachedText2.m_attachedTextColor.G, attachedText2.m_attachedTextColor.B);
            }
        }
        public bool checkSecondTextExists()
        {
            if (attachedText2 != null && attachedText2.m_attachedText.Length > 0 && attachedText2.m_attachedTextColor.A > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        public bool PolySprite
        {
            get { return polySprite; }
            set { polySprite = value; }
        }

        /// <summary>
        /// Subtracted from the frame width when SpriteNo or Initialize loads frame data. Frames
        /// loaded by Update keep their full width.
        /// </summary>
        private int fakeWidthShrink = 0;

        public int FakeWidthShrink
        {
            get { return fakeWidthShrink; }
            set { fakeWidthShrink = value; }
        }

        #region internal stuff
        public string DebugString = "";
        #endregion

        /// <summary>
        /// Starts visible, transparent and white with an identity scaling matrix. Nothing is loaded
        /// until Initialize is called.
        /// </summary>
        public SpriteWrapper()
        {
            bVisible = true;
            bUseTransparency = true;
            ColorToUse = ARGBColors.White;

            scaling = Matrix.Identity;
        }

        /// <summary>
        /// Initialize resets pos, pos2d and both centres to zero, so they are saved first and
        /// restored afterwards. If the shared manager is null or texID is -1, Initialize returns
        /// early and the restore writes back the same values.
        /// </summary>
        public void reInitialize(int texID, int spriteNo)
        {
            // special start 

            m_baseFrame = spriteNo;
            textureID = texID;

            // backup the positional stuff
            Vector3 pos_temp = pos;
            PointF pos2d_temp = pos2d;
            PointF center_temp = center;
            PointF BaseCenter_temp = BaseCenter;

            // init again
            Initialize(DXGraphics.SpriteWrapper.gfx);

            // special end

            // Restore settings
            pos = pos_temp;
            pos2d = pos2d_temp;
            BaseCenter = BaseCenter_temp;
            center = center_temp;
        }

        /// <summary>
        /// Special
        /// Reinitialize but keep position stuff untouched.
        /// </summary>
        /// <param name="texID"></param>
        /// <param name="SpriteNo"></param>
        public void reInitializeSpecial(int texID, int SpriteNo)
        {
            // special start 

            m_baseFrame = SpriteNo;
            textureID = texID;

            // backup the positional stuff
            Vector3 pos_temp = pos;
            PointF pos2d_temp = pos2d;
            PointF center_temp = center;
            PointF baseCenter_temp = BaseCenter;
            // The colour is saved as well. Restoring it through ColorToUse also sets colorChanged.
            Color colorToUse_temp = ColorToUse;

            // init again
            Initialize(DXGraphics.SpriteWrapper.gfx);

            // special end

            // Restore settings
            pos = pos_temp;
            pos2d = pos2d_temp;
            BaseCenter = baseCenter_temp;
            center = center_temp;

            // keep the colour
            ColorToUse = colorToUse_temp;
        }

        /// <summary>
        /// Overwrites both the scaling base and the size used for auto-centring, but leaves size
        /// and sourceRect unchanged until something rescales.
        /// </summary>
        public void resetDefaultSize(SizeF s)
        {
            defaultSize = s;
            originalSize = s;
        }

        public void Initialize(GraphicsMgr newGFX, int texID, int SpriteNo)
        {
            m_animated = false;
            m_baseFrame = SpriteNo;
            textureID = texID;
            // Any earlier animation is stopped before the texture and frame are loaded.
            Initialize(newGFX);
        }

        /// <summary>
        /// Any exception during loading is swallowed, which can leave the sprite half-initialised.
        /// A null manager returns before anything is changed, and a texture ID of -1 returns after
        /// the shared manager has been stored.
        /// </summary>
        public void Initialize(GraphicsMgr newGFX)
        {

            try
            {
                if (newGFX == null)
                {
                    return;
                }

                gfx = newGFX;

                if (textureID == -1)
                {
                    return;
                }
                // The loader call fills tagID by reference. Every later GetSpriteXYdata call on
                // this sprite passes that tagID back.
                spriteLoader = gfx.getSpriteLoader(textureID, ref tagID);

                pos = new Vector3(0, 0, 0);
                pos2d = new PointF(0, 0);
                center = new PointF(0, 0);
                BaseCenter = center;

                ImageInformation info = gfx.getImageInfo(textureID);

                // The whole image is used as the frame by default. When a sprite loader exists,
                // the frame data below replaces it.
                sourceRect = new Rectangle(0, 0, info.Width, info.Height);
                size = new SizeF(info.Width, info.Height);
                defaultSize = size;


                // Reinitialising turns off drawing children with the parent unless
                // ForceDrawChildrenWithParent was used.
                if (!drawChildrenTogetherAlways)
                    DrawChildrenWithParent = false;

                if (spriteLoader != null)
                {
                    spriteLoader.GetSpriteXYdata(tagID, m_baseFrame, out sourceRect, out cornerOffset, out originalSize);
                    sourceRect.Width -= fakeWidthShrink;

                    size.Width = sourceRect.Width;
                    size.Height = sourceRect.Height;

                    defaultSize = size;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Each tick advances the frame by frameSkip, which leaves room for facing offsets between
        /// the animation frames. The facing is reset when it would not fit within that stride.
        /// </summary>
        public void initAnim(int baseFrameID, int numFrames, int frameSkip, int frameTime)
        {
            m_baseFrame = baseFrameID;
            m_numAnimFrames = numFrames;
            m_frameAdvance = frameSkip;
            m_frameRate = frameTime;
            m_lastTime = DXTimer.GetCurrentMillisecondsDec();
            m_animated = true;
            m_animArray = null;
            if (m_currentFacing >= frameSkip)
            {
                m_currentFacing = 0;
            }
        }

        public void initAnim(short[] animArray, int frameTime)
        {
            // A table-driven animation: the table values are added to a base frame of 0, and the
            // frame count is the table length.
            m_baseFrame = 0;
            m_frameAdvance = 1;
            m_frameRate = frameTime;
            m_lastTime = DXTimer.GetCurrentMillisecondsDec();
            m_animated = true;
            m_animArray = animArray;
            m_numAnimFrames = animArray.Length; ;
            m_currentFacing = 0;
        }

        public void initAnim(int baseFrame, short[] animArray, int frameTime)
        {
            m_baseFrame = baseFrame;
            m_frameAdvance = 1;
            m_frameRate = frameTime;
            m_lastTime = DXTimer.GetCurrentMillisecondsDec();
            m_animated = true;
            m_animArray = animArray;
            m_numAnimFrames = animArray.Length; ;
            m_currentFacing = 0;
        }

        public void randomizeAnimStart()
        {
            // Moves the start time back by 0 to 999 ms, so sprites started together show different
            // phases.
            m_lastTime -= commonRand.Next(1000);
        }

        public void changeBaseFrame(int baseFrame)
        {
            m_baseFrame = baseFrame;
        }

        /// <summary>
        /// Compares the ticks elapsed since the start with the frame count, without wrapping.
        /// Example: 100 ms per frame, 5 frames and 520 ms elapsed give 5.2, which counts as
        /// finished.
        /// </summary>
        public bool isAnimFinished()
        {
            decimal curTime = DXTimer.GetCurrentMillisecondsDec();
            decimal currentTick = (curTime - m_lastTime) / m_frameRate;

            if (currentTick >= m_numAnimFrames)
            {
                return true;
            }

            return false;
        }

        public void restartAnim()
        {
            // Has no effect on a static sprite, so its timestamp stays as it was.
            if (m_animated)
                m_lastTime = DXTimer.GetCurrentMillisecondsDec();
        }

        /// <summary>
        /// Facing 0 means up. upDirectionOffet is added to the facing to find which direction frame
        /// corresponds to up.
        /// </summary>
        public void initDirectionality(int numDirections, int upDirectionOffet)
        {
            m_upDirectionOffset = upDirectionOffet;
            m_numDirections = numDirections;
            m_currentFacing = 0;
            m_antiClockwiseDirections = false;
        }

        public void initDirectionality(int numDirections, int upDirectionOffet, bool antiClockwise)
        {
            m_upDirectionOffset = upDirectionOffet;
            m_numDirections = numDirections;
            m_currentFacing = 0;
            m_antiClockwiseDirections = antiClockwise;
        }

        /// <summary>
        /// Leaves the anticlockwise flag as it was. With one direction, Update skips direction
        /// offsets entirely.
        /// </summary>
        public void clearDirectionality()
        {
            m_numDirections = 1;
            m_currentFacing = 0;
            m_upDirectionOffset = 0;
        }


        /// <summary>
        /// RAD2DEG and DEG2RAD convert between radians and degrees. getFacing uses the first, and
        /// rotated drawing uses the second.
        /// </summary>
        const double RAD2DEG = 57.2957795;
        const double DEG2RAD = 0.0174533; // degrees to radians

        public void setFacing(Point start, Point end)
        {
            PointF startF = new PointF(start.X, start.Y);
            PointF endF = new PointF(end.X, end.Y);

            setFacing(startF, endF);
        }

        public void setFacing(PointF start, PointF end)
        {
            // getFacing can return numDirections when 360 does not divide evenly. For 7 directions
            // the sector width is 51, so an angle of 358 gives 7, and the clamp turns it into 6.
            m_currentFacing = getFacing(start, end, m_numDirections);
            if (m_currentFacing < 0) m_currentFacing = 0;
            else if (m_currentFacing >= m_numDirections) m_currentFacing = m_numDirections - 1;
        }

        /// <summary>
        /// Screen Y grows downward, so dy is negated. Then 90 minus the maths angle gives degrees
        /// clockwise from up, and half a sector is added so each direction is centred on its own
        /// angle.
        /// </summary>
        public static int getFacing(PointF start, PointF end, int numDirections)
        {
            if (numDirections < 2)
            {
                return 0;
            }

            // Example with 8 directions: from (0,0) to (10,0) gives dy 0 and an angle of 90.
            // Adding 22 gives 112, and 112 divided by 45 gives facing 2. A move straight up gives
            // 0 plus 22, which is facing 0.
            double dy = -1 * (end.Y - start.Y);
            double dx = end.X - start.X;

            if (dx == 0 && dy == 0)
            {
                return 0;
            }

            // When dx is 0, the division gives plus or minus infinity and Atan returns plus or
            // minus 90 degrees, so vertical moves need no special case.
            double val = Math.Atan(dy / dx) * RAD2DEG;

            if (dx < 0)
            {
                val = val + 180;
            }

            val = 90 - val;

            // Integer division: for 8 directions this is 45 divided by 2, which is 22, not 22.5.
            val += 360 / numDirections / 2;

            while (val < 0)
            {
                val = val + 360;
            }
            while (val >= 360)
            {
                val = val - 360;
            }

            return (int)(val / (360 / numDirections));
        }

        /// <summary>
        /// Returns the heading in degrees clockwise from up, in the range 0 to 360. A zero-length
        /// move returns 0.
        /// </summary>
        public static float getFacing(PointF start, PointF end)
        {
            double dy = -1 * (end.Y - start.Y);
            double dx = end.X - start.X;

            if (dx == 0 && dy == 0)
            {
                return 0f;
            }

            double val = Math.Atan(dy / dx) * RAD2DEG;

            if (dx < 0)
            {
                val = val + 180;
            }

            val = 90 - val;

            while (val < 0)
            {
                val = val + 360;
            }
            while (val >= 360)
            {
                val = val - 360;
            }

            return (float)val;
        }


        #region Update
        /// <summary>
        /// Frame selection runs only for animated, visible sprites with a loader. The position and
        /// child updates below run every time, so a hidden sprite still moves with its parent.
        /// </summary>
        public void Update()
        {
            if (m_animated && bVisible && spriteLoader != null)
            {
                int finalFrame;
                decimal curTime = DXTimer.GetCurrentMillisecondsDec();
                // Elapsed ticks are wrapped by the frame count. Example: 100 ms per frame, 4
                // frames and 550 ms elapsed give 5.5, which wraps to 1.5 and then truncates to
                // frame 1.
                decimal currentTick = (curTime - m_lastTime) / m_frameRate;
                currentTick = currentTick % m_numAnimFrames;
                m_currentFrameID = (int)currentTick;

                finalFrame = (int)currentTick;

                // The tick is multiplied by the frame stride. With a stride of 8, tick 1 becomes 8
                // before m_baseFrame is added.
                finalFrame = finalFrame * m_frameAdvance;
                if (finalFrame < 0)
                {
                    finalFrame = 0;
                }

                if (m_animArray != null)
                {
                    // An index outside the table falls back to the table's first entry. This is
                    // reachable when m_frameAdvance is more than 1.
                    if (finalFrame >= 0 && finalFrame < m_animArray.Length)
                    {
                        finalFrame = m_animArray[finalFrame] + m_baseFrame;
                    }
                    else
                    {
                        finalFrame = m_animArray[0] + m_baseFrame;
                    }
                }
                else
                {
                    finalFrame = finalFrame + m_baseFrame;
                }

                // Example: 8 directions, facing 2 and up offset 1 give 3 clockwise, or (8 minus 2
                // plus 1) mod 8, which is 7, anticlockwise.
                if (m_numDirections > 1)
                {
                    int directionAdvance = 0;
                    if (m_antiClockwiseDirections == false)
                    {
                        directionAdvance = (m_currentFacing + m_upDirectionOffset) % m_numDirections;
                    }
                    else
                    {
                        directionAdvance = ((m_numDirections - m_currentFacing) + m_upDirectionOffset) % m_numDirections;
                    }

                    finalFrame = finalFrame + directionAdvance;
                }

                // A frame past the loader's sprite count resets to frame 0 instead of indexing
                // outside the sheet.
                if (finalFrame >= spriteLoader.GetNumSprites())
                {
                    finalFrame = 0;
                }

                if (finalFrame >= 280 && m_numAnimFrames > 13)
                {
                    finalFrame = 279;
                }

                // The rectangle of the chosen frame becomes the new defaultSize, so frames of
                // different sizes rescale correctly in modes 0 and 2.
                spriteLoader.GetSpriteXYdata(tagID, finalFrame, out sourceRect, out cornerOffset, out originalSize);

                defaultSize.Width = sourceRect.Width;
                defaultSize.Height = sourceRect.Height;

                // scaleMode 1 has no case here, so a fixed size survives frame changes.
                switch (scaleMode)
                {
                    case 0: //PIXELS_SRC:
                        size = defaultSize;
                        break;
                    case 2:		// PERCENT_SCALE:
                        size.Width = defaultSize.Width * ScaleX;
                        size.Height = defaultSize.Height * ScaleY;
                        break;
                }
            }

            // Each child's drawPos depends on the parent's drawPos. Because the parent computes
            // its own drawPos before recursing, calling Update on the root keeps the whole tree
            // consistent.
            if (parent == null)
            {
                drawPos = pos2d;
            }
            else
            {
                drawPos = parent.DrawPos;
                drawPos.X += pos2d.X;
                drawPos.Y += pos2d.Y;
            }

            if (children != null)
            {
                foreach (SpriteWrapper child in children)
                {
                    child.Update();
                }
            }
        }
        #endregion

        /// <summary>
        /// Hidden sprites skip their whole subtree. Children are queued separately unless
        /// drawChildrenTogether is set, in which case Draw draws them.
        /// </summary>
        public void AddToRenderList()
        {
            if (bVisible && gfx != null)
            {
                gfx.RenderList.addToLayer(this, layer);

                if (drawChildrenTogether == false && children != null)
                {
                    foreach (SpriteWrapper child in children)
                    {
                        child.AddToRenderList();
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the children in place with the render list's Y comparer, then recurses, so the
        /// order for drawing children with the parent follows Y at every level.
        /// </summary>
        public void preYSortChildren()
        {
            if (children != null && children.Count > 0)
            {
                if (children.Count > 1)
                {
                    children.Sort(gfx.RenderList.ySortComparerFunc2);
                }

                foreach (SpriteWrapper child in children)
                {
                    if (child.children != null && child.children.Count > 0)
                        child.preYSortChildren();
                }
            }
        }

        public void FakeDrawAndClear()
        {
            // Draws, then resets the per-draw transforms. Setting Scale selects scaleMode 2 at
            // 1.0, and setting Center turns autoCentre off, so autoCentre must be set back to true
            // after it.
            Draw(false, DXGraphics.SpriteWrapper.DRAW_ORIGIN_FAKE);
            Scale = 1.0f;
            Center = new PointF(0f, 0f);
            autoCentre = true;
            rotationAngle = 0.0f;
            ColorToUse = ARGBColors.White;
        }

        public void DrawAndClear()
        {
            Draw(false, DXGraphics.SpriteWrapper.DRAW_ORIGIN_CLEAR);
            Scale = 1.0f;
            Center = PointF.Empty;
            autoCentre = true;
            rotationAngle = 0.0f;
            ColorToUse = ARGBColors.White;
        }

        public void DrawAndClear_NoCenter()
        {
            Draw(false, DXGraphics.SpriteWrapper.DRAW_ORIGIN_CLEAR_NOCENTRE);
            Scale = 1.0f;
            Center = PointF.Empty;
            autoCentre = true;
            rotationAngle = 0.0f;
            ColorToUse = ARGBColors.White;
        }

        #region Draw
        public void Draw()
        {
            Draw(false);
        }

        public void Draw(bool drawChildren)
        {
            Draw(drawChildren, DXGraphics.SpriteWrapper.DRAW_ORIGIN_CHILDREN);
        }

        private PointF renderPos = PointF.Empty;
        private PointF rotCentre = PointF.Empty;

        public static bool usedrawpos = false;

        /// <summary>
        /// A hidden sprite or one with no texture returns before drawing its children or labels.
        /// renderPos starts at drawPos, then the frame's corner offset is added and the pivot
        /// subtracted.
        /// </summary>
        public void Draw(bool drawChildren, int calledfrom)
        {
            if (!bVisible || textureID < 0)
            {
                return;
            }

            renderPos.X = drawPos.X;
            renderPos.Y = drawPos.Y;

            if (cornerOffset.X != 0 || cornerOffset.Y != 0)
            {
                // The trimmed corner offset is scaled by Scale, which returns only the X factor,
                // for both axes.
                renderPos.X += cornerOffset.X * this.Scale;
                renderPos.Y += cornerOffset.Y * this.Scale;
            }

            if (!autoCentre)
            {
                renderPos.X -= center.X;
                renderPos.Y -= center.Y;
            }
            else
            {
                // Rounds up half of the frame's full size. A 31-pixel-wide frame gives 16, so at
                // Scale 2 renderPos moves 32 pixels left.
                int centerX = ((int)originalSize.Width + 1) / 2;
                int centerY = ((int)originalSize.Height + 1) / 2;
                renderPos.X -= centerX * this.Scale;
                renderPos.Y -= centerY * this.Scale;
            }

            if (rotationAngle != 0)
            {
                // The pivot is in unscaled source pixels, relative to the trimmed image. Adding
                // the scaled pivot back onto renderPos gives the position passed to the rotating
                // Draw2D overload.
                rotCentre = PointF.Empty;
                if (!autoCentre)
                {
                    rotCentre.X = Center.X;
                    rotCentre.Y = Center.Y;
                }
                else
                {
                    rotCentre.X = originalSize.Width / 2;
                    rotCentre.Y = originalSize.Height / 2;
                }

                rotCentre.X -= cornerOffset.X;
                rotCentre.Y -= cornerOffset.Y;

                renderPos.X += rotCentre.X * this.Scale;
                renderPos.Y += rotCentre.Y * this.Scale;

                gfx.Draw2D(gfx.getTexture(textureID), sourceRect, size, rotCentre,
                           (float)(rotationAngle * DEG2RAD), renderPos, clColor);
            }
            else
            {
                if (pixelAligned && Scale == 1)
                {
                    // Rounding happens only without rotation and at scale 1, where whole-pixel
                    // positions map texels one to one.
                    renderPos.X = (float)Math.Round(renderPos.X);
                    renderPos.Y = (float)Math.Round(renderPos.Y);
                }

                if (polySprite == false)
                {
                    gfx.Draw2D(gfx.getTexture(textureID), sourceRect, size, renderPos, clColor);
                }
                else
                {
                    // Poly sprites go through addSprite with no colour argument, so ColorToUse is
                    // not passed on this path.
                    gfx.addSprite(textureID, sourceRect, size, renderPos);
                }
            }

            if (drawChildrenTogether || drawChildren)
            {
                if (children != null)
                {
                    foreach (SpriteWrapper child in children)
                    {
                        child.Draw(true);
                    }
                }
            }

            if (this.checkTextExists() || this.checkSecondTextExists())
            {
                // The sprite batch is ended before the labels are drawn and restarted after them,
                // so the labels are not drawn inside it. Both checks use the same test, so every
                // end is matched by a begin.
                gfx.endSprites();
            }

            float offsetX = 0;
            float offsetY = 0;

            // Walks up to the root sprite. The root's size and position bound any label marked
            // keepVisible.
            SpriteWrapper p = this;
            while (p.parent != null)
            {
                p = p.parent;
            }

            float panelX;
            float panelY;
            Rectangle textRect;
            float xTest;
            float yTest;

            if (checkTextExists())
            {
                //main text
                // Check if we need to fit the text entirely on screen (eg: leaders on minimap, in no parent)
                if (attachedText1.m_attackedTextKeepVisible && p != null)
                {
                    panelX = p.Width;
                    panelY = p.Height;

                    textRect = gfx.getTextSize(attachedText1.m_attachedText, 0);

                    // Pretend the panel is on the left edge of the screen
                    xTest = drawPos.X + attachedText1.m_attachedTextOffset.X - p.PosX;
                    yTest = drawPos.Y + attachedText1.m_attachedTextOffset.Y - p.PosY;

                    if (attachedText1.m_attachedTextCentered)
                    {
                        xTest -= (textRect.Width / 2);
                    }

                    // Moves the label back inside the root panel. Example: panel width 200, xTest
                    // 190 and text width 30 give 220, which is over 200, so offsetX is minus 20.
                    if (xTest < 0)
                    {
                        offsetX = -xTest;
                    }
                    else if (xTest + textRect.Width > panelX)
                    {
                        offsetX = -(xTest + (textRect.Width - panelX));
                    }

                    if (yTest < 0)
                    {
                        offsetY = -yTest;
                    }
                    else if (yTest + textRect.Height > panelY)
                    {
                        offsetY = -(yTest + (textRect.Height - panelY));
                    }
                }

                // The first call draws a black copy one pixel down and right as a shadow, and the
                // coloured text is drawn over it. The first label uses font index 0.
                gfx.drawText(attachedText1.m_attachedText,
                    drawPos.X + attachedText1.m_attachedTextOffset.X + 1 + offsetX,
                    drawPos.Y + attachedText1.m_attachedTextOffset.Y + 1 + offsetY,
                    ARGBColors.Black,
                    attachedText1.m_attachedTextCentered,
                    0, false, false);

                gfx.drawText(attachedText1.m_attachedText,
                    drawPos.X + attachedText1.m_attachedTextOffset.X + offsetX,
                    drawPos.Y + attachedText1.m_attachedTextOffset.Y + offsetY,
                    attachedText1.m_attachedTextColor,
                    attachedText1.m_attachedTextCentered,
                    0, false, false);
            }

            if (checkSecondTextExists())
            {
                // The first label's clamp offsets do not carry over to the second.
                offsetX = 0;
                offsetY = 0;
                // Check if we need to fit the text entirely on screen (eg: leaders on minimap)
                if (attachedText2.m_attackedTextKeepVisible && p != null)
                {
                    panelX = p.Width;
                    panelY = p.Height;

                    // The second label measures and draws with font index 1, so its size and clamp
                    // can differ from those of the first label.
                    textRect = gfx.getTextSize(attachedText2.m_attachedText, 1);

                    // Pretend the panel is on the left edge of the screen
                    xTest = drawPos.X + attachedText2.m_attachedTextOffset.X - p.PosX;
                    yTest = drawPos.Y + attachedText2.m_attachedTextOffset.Y - p.PosY;

                    if (attachedText2.m_attachedTextCentered)
                    {
                        xTest -= (textRect.Width / 2);
                    }

                    if (xTest < 0)
                    {
                        offsetX = -xTest;
                    }
                    else if (xTest + textRect.Width > panelX)
                    {
                        offsetX = -(xTest + (textRect.Width - panelX));
                    }

                    if (yTest < 0)
                    {
                        offsetY = -yTest;
                    }
                    else if (yTest + textRect.Height > panelY)
                    {
                        offsetY = -(yTest + (textRect.Height - panelY));
                    }
                }

                gfx.drawText(attachedText2.m_attachedText, drawPos.X + attachedText2.m_attachedTextOffset.X + 1 + offsetX,
                    drawPos.Y + attachedText2.m_attachedTextOffset.Y + 1 + offsetY,
                    ARGBColors.Black, attachedText2.m_attachedTextCentered, 1, false, false);
                gfx.drawText(attachedText2.m_attachedText, drawPos.X + attachedText2.m_attachedTextOffset.X + offsetX,
                    drawPos.Y + attachedText2.m_attachedTextOffset.Y + offsetY,
                    attachedText2.m_attachedTextColor, attachedText2.m_attachedTextCentered, 1, false, false);
            }

            if (this.checkTextExists() || this.checkSecondTextExists())
            {
                gfx.beginSprites();
            }
        }
        #endregion

        public void Dispose()
        {
        }


        public void AddChild(SpriteWrapper child)
        {
            AddChild(child, 1);
        }

        public void AddChild(SpriteWrapper child, int layerDiff)
        {
            // The child's layer is the parent's layer plus layerDiff at the time of adding, and it
            // is not updated if the parent's layer changes later.
            child.layer = layer + layerDiff;
            if (children == null)
            {
                children = new List<SpriteWrapper>();
            }
            // A child added with AddChildAsLast stays at the end of the list, because new children
            // are inserted before it.
            if (children.Count > 0 && children[children.Count - 1].keepLast)
            {
                children.Insert(children.Count - 1, child);
            }
            else
            {
                children.Add(child);
            }

            child.SetParent(this);
        }
        public void AddChildAsLast(SpriteWrapper child)
        {
            AddChildAsLast(child, 1);
        }

        /// <summary>
        /// Marks the child so that later AddChild calls insert in front of it, keeping it last in
        /// draw and update order.
        /// </summary>
        public void AddChildAsLast(SpriteWrapper child, int layerDiff)
        {
            if (children == null)
            {
                children = new List<SpriteWrapper>();
            }
            child.keepLast = true;
            child.layer = layer + layerDiff;
            children.Add(child);

            child.SetParent(this);
        }

        public void SetParent(SpriteWrapper newparent)
        {
            parent = newparent;
        }

        public void RemoveChild(SpriteWrapper child)
        {
            // The child's parent link is cleared even when it is not in this list.
            child.SetParent(null);
            if (children != null)
            {
                children.Remove(child);
            }
        }

        public void RemoveAllChildren()
        {
            if (children != null)
            {
                // Always takes the first entry and recurses before removing it, which clears every
                // descendant link. Each RemoveChild call shrinks the list, so the loop ends.
                while (children.Count > 0)
                {
                    SpriteWrapper child = children[0];
                    child.RemoveAllChildren();
                    RemoveChild(child);
                }
            }
        }

        public void RemoveAllChildrenFast()
        {
            if (children != null)
            {
                // Only children that have children of their own are unlinked and recursed into,
                // then the whole list is emptied in one step.
                foreach (SpriteWrapper child in children)
                {
                    if (child != null && child.children != null && child.children.Count > 0)
                    {
                        child.SetParent(null);
                        child.RemoveAllChildrenFast();
                    }
                }
                children.Clear();
            }
        }

        public void RemoveSelfFromParent()
        {
            if (parent != null)
            {
                parent.RemoveChild(this);
            }
        }

        public void specialWorldMap()
        {
            // Trims 4 pixels from each edge of the current frame, so a 64 by 64 rectangle at (0,0)
            // becomes 56 by 56 at (4,4). Each call trims again.
            sourceRect = new Rectangle(sourceRect.X + 4, sourceRect.Y + 4, sourceRect.Width - 8, sourceRect.Height - 8);
        }


        /// <summary>
        /// Switches to fixed size. Tiles under 18 pixels wide are drawn 5% larger and trimmed 2
        /// pixels on each edge, so a width of 16 becomes 16.8. Tiles under 24 pixels wide are
        /// trimmed 1 pixel, and larger tiles keep the exact size.
        /// </summary>
        public void specialTileScaleAdjust(float xSize, float ySize)
        {
            scaleMode = 1; // fixed size!

            if (xSize < 18)
            {
                size.Width = xSize * 1.05f;
                size.Height = ySize * 1.05f;
                sourceRect = new Rectangle(sourceRect.X + 2, sourceRect.Y + 2, sourceRect.Width - 4, sourceRect.Height - 4);
            }
            else if (xSize < 24)
            {
                size.Width = xSize * 1.05f;
                size.Height = ySize * 1.05f;
                sourceRect = new Rectangle(sourceRect.X + 1, sourceRect.Y + 1, sourceRect.Width - 2, sourceRect.Height - 2);
            }
            else
            {
                size.Width = xSize;
                size.Height = ySize;
            }
        }


        /// <summary>
        /// Only root sprites are affected, and only pos2d changes. At least one pixel stays on
        /// screen: an X past the right edge becomes width minus 1, and a sprite wholly off the left
        /// edge gets X equal to 1 minus its width.
        /// </summary>
        public void keepVisible()
        {
            if (parent == null)
            {
                int screenWidth = gfx.Width;
                int screenHeight = gfx.Height;

                if (this.pos2d.X >= screenWidth)
                {
                    this.pos2d.X = screenWidth - 1;
                }
                else
                {
                    if (this.pos2d.X + this.size.Width < 0)
                    {
                        this.pos2d.X = -this.size.Width + 1;
                    }
                }

                if (this.pos2d.Y >= screenHeight)
                {
                    this.pos2d.Y = screenHeight - 1;
                }
                else
                {
                    if (this.pos2d.Y + this.size.Height < 0)
                    {
                        this.pos2d.Y = -this.size.Height + 1;
                    }
                }
            }
        }

        public void keepBounded()
        {
            keepBounded(1);
        }


        /// <summary>
        /// keeps an element clear of the screen edges, useful for the stars background layer
        /// </summary>
        public void keepBounded(float scalingFactor)
        {
            if (parent == null)
            {
                // The viewport is divided by scalingFactor and truncated, so a 1024 viewport at
                // factor 2 gives 512 units.
                int screenWidth = (int)(gfx.ViewportWidth  / scalingFactor);
                int screenHeight = (int)(gfx.ViewportHeight  / scalingFactor);

                // A sprite that fits the viewport is kept wholly inside it, and one larger than
                // the viewport is kept covering it. Example: width 600, screen 512 and X of minus
                // 200 leave a right edge of 400, so X becomes minus 88.
                if (this.size.Width == screenWidth)
                {
                    // if the texture width = viewport width
                    this.pos2d.X = 0;
                }
                else if (this.size.Width < screenWidth)
                {
                    // the texture is smaller than the viewport
                    if (this.pos2d.X < 0)
                    {
                        this.pos2d.X = 0;
                    }
                    else
                    {
                        if (this.pos2d.X + this.size.Width >= screenWidth)
                        {
                            this.pos2d.X = screenWidth - this.size.Width;
                        }
                    }
                }
                else
                {
                    // the texture is larger than the viewport
                    if (this.pos2d.X > 0)
                    {
                        this.pos2d.X = 0;
                    }
                    else
                    {
                        if (this.pos2d.X + this.size.Width < screenWidth)
                        {
                            this.pos2d.X = screenWidth - this.size.Width;
                        }
                    }
                }

                if (this.size.Height == screenHeight)
                {
                    // if the texture height = viewport height
                    this.pos2d.Y = 0;
                }
                else if (this.size.Height < screenHeight)
                {
                    // the texture is smaller than the viewport
                    if (this.pos2d.Y < 0)
                    {
                        this.pos2d.Y = 0;
                    }
                    else
                    {
                        if (this.pos2d.Y + this.size.Height >= screenHeight)
                        {
                            this.pos2d.Y = screenHeight - this.size.Height;
                        }
                    }
                }
                else
                {
                    // the texture is larger than the viewport
                    if (this.pos2d.Y > 0)
                    {
                        this.pos2d.Y = 0;
                    }
                    else
                    {
                        if (this.pos2d.Y + this.size.Height < screenHeight)
                        {
                            this.pos2d.Y = screenHeight - this.size.Height;
                        }
                    }
                }
            }
        }

        public void centreSmallerSprite()
        {
            centreSmallerSprite(1);
        }

        /// <summary>
        /// centres an element if it is smaller then the screen dimensions. Useful for the stars background layer
        /// </summary>
        public void centreSmallerSprite(float scalingFactor)
        {
            if (parent == null)
            {
                int screenWidth = (int)(gfx.ViewportWidth / scalingFactor);
                int screenHeight = (int)(gfx.ViewportHeight / scalingFactor);

                // Only an axis smaller than the viewport is centred. Example: screen width 800 and
                // sprite width 600 give an X of 100. Larger axes keep their position.
                if (this.size.Width < screenWidth)
                {
                    // if the texture width < viewport width
                    this.pos2d.X = (screenWidth - this.size.Width) / 2;
                }

                if (this.size.Height < screenHeight)
                {
                    // if the texture height < viewport height
                    this.pos2d.Y = (screenHeight - this.size.Height) / 2;
                }
            }
        }
    }
}
