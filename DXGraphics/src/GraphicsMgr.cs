/*
 * Wraps a Direct3D 9 device, through SlimDX, on a Windows Forms control and batches 2D drawing
 * into it: lines, triangles, textured quads, text, sprite draws and two GDI+ bitmaps copied into
 * locked overlay textures. Callers run InitControl, Initialize and initFont, register a callback,
 * then call render each frame. render clears the frame, sets a bottom-left-origin orthographic
 * projection, runs the callback and flushes pending lines and overlays. Draw calls fill fixed CPU
 * arrays that are copied into preallocated buffers whenever a batch fills, its texture changes or
 * a flush is asked for. Textures share one list whose indices are the ids callers hold.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

using SlimDX;
using SlimDX.Direct3D9;

using CommonTypes;

namespace DXGraphics
{
    /// <summary>
    /// Every drawing method uses dev and the preallocated buffers, so InitControl must have
    /// succeeded before any of them is called.
    /// </summary>
    public class GraphicsMgr : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Vertex layouts that match Direct3D flexible vertex formats. Sequential layout keeps the
        /// field order equal to the order the format declares, so DataStream.WriteRange can copy
        /// the arrays straight into vertex buffers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class CustomVertex
        {
            /// <summary>
            /// Pre-transformed screen-space vertex (x, y, z, rhw) with a diffuse color; SizeInBytes
            /// is 16 + 4 = 20.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct TransformedColored
            {
                public Vector4 Position;
                public Int32 Color;
                public static readonly VertexFormat Format = VertexFormat.Diffuse | VertexFormat.PositionRhw;
                public static readonly Int32 SizeInBytes = Vector4.SizeInBytes + 4;
            }
            /// <summary>
            /// Untransformed position with a packed ARGB color, 12 + 4 = 16 bytes per vertex. Used
            /// for both line and triangle batches, so the projection set in render positions them.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct PositionColored
            {
                public Vector3 Position;
                public Int32 Color;
                public static readonly VertexFormat Format = VertexFormat.Diffuse | VertexFormat.Position;
                public static readonly Int32 SizeInBytes = Vector3.SizeInBytes + 4;
            }
            /// <summary>
            /// Position plus one texture coordinate pair, 12 + 8 = 20 bytes; addSprite fills four
            /// of these per quad.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct PositionTextured
            {
                public Vector3 Position;
                public float Tu, Tv;
                public static readonly VertexFormat Format = VertexFormat.Position | VertexFormat.Texture1;
                public static readonly Int32 SizeInBytes = Vector3.SizeInBytes + 8;
            }
        }

        SpriteRenderList renderList = new SpriteRenderList();

        /// <summary>
        /// Batch capacities are 1000 lines (2000 vertices) and 1000 triangles (3000 vertices).
        /// NUM_TRIANGLES is also reused for 1000 quads (4000 vertices, 6000 indices).
        /// </summary>
        const Int32 NUM_LINES = 1000;
        const Int32 NUM_TRIANGLES = 1000;

        List<TextureInfo> loadedTextures = new List<TextureInfo>();

        /// <summary>
        /// CPU-side staging arrays. Each flush copies the whole array into the matching vertex
        /// buffer but draws only the counted prefix, so entries past the counter are stale and
        /// never drawn.
        /// </summary>
        CustomVertex.PositionColored[] mb_lineVertices = new CustomVertex.PositionColored[NUM_LINES * 2];
        CustomVertex.PositionColored[] mb_polyVertices = new CustomVertex.PositionColored[NUM_TRIANGLES * 3];
        CustomVertex.PositionTextured[] mb_quadVertices = new CustomVertex.PositionTextured[NUM_TRIANGLES * 4];
        /// <summary>
        /// Filled by setup_IndexValues with a fixed two-triangle pattern per quad; the largest
        /// index, 3999, fits in Int16.
        /// </summary>
        Int16[] mb_indexvalues = new Int16[NUM_TRIANGLES * 6];

        public const int VBSIZE = NUM_TRIANGLES;

        Control renderTarget;
        PresentParameters presentParams;
        Device dev;
        /// <summary>
        /// Last result of TestDeviceStatus: 0 when the device is usable, 1 when it is lost or
        /// waiting to be reset.
        /// </summary>
        int bLost;
        int viewportWidth;
        int viewportHeight;
        RenderCallback renderCallback;

        Sprite backgroundSprite;
        DXFont font;
        DXFont font2;
        /// <summary>
        /// Frames left before fullDeviceReset runs. render decrements it, and any positive value
        /// stops drawing for that frame.
        /// </summary>
        int pendingResetCount;
        /// <summary>
        /// Descriptors kept after the first initFont call so doDeviceReset can rebuild the fonts
        /// after a reset has disposed them.
        /// </summary>
        FontDesc m_fontDesc1;
        FontDesc m_fontDesc2;

        Texture sourceTex;
        Texture destTex;

        /// <summary>
        /// Playback overlay state, parallel to the bmp, lockedRect, destTex and lockErrors used by
        /// the main overlay; pbLocation is where render draws it.
        /// </summary>
        int pbLockErrors;
        Texture pbSourceTex;
        Texture pbDestTex;
        System.Drawing.Bitmap pbBMP;
        public System.Drawing.Point pbLocation;
        DataRectangle pbLockedRect;

        /// <summary>
        /// True between beginSprites and endSprites; drawLine skips its y flip while it is set.
        /// </summary>
        bool m_inSprites;

        System.Drawing.Color backgroundColor = ARGBColors.Black;

        bool windowActive = true;

        public int ViewportWidth { get { return viewportWidth; } }
        public int ViewportHeight { get { return viewportHeight; } }

        public System.Drawing.Color BGColor { set { backgroundColor = value; } }

        public bool WindowActive { set { windowActive = value; } }

        /// <summary>
        /// Antialiasing mode picked by automatic selection (1 off, 2 on); it stays -1 when the
        /// caller forced a mode.
        /// </summary>
        public int calcedAAMode = -1;

        public bool drawOverLayTexture = true;
        System.Drawing.Rectangle overlayRect = new System.Drawing.Rectangle();

        IntPtr hDC = IntPtr.Zero;

        public bool drawPlaybackTexture = true;
        System.Drawing.Rectangle pbOverlayRect = new System.Drawing.Rectangle();

        public Sprite DXSprite { get { return backgroundSprite; } }

        /// <summary>
        /// File name each thread is loading right now, or empty. waitLoading and clearLoading use
        /// one slot for the thread named "Loader" and the other slot for every other thread.
        /// </summary>
        String currentlyLoadingMain = "";
        String currentlyLoadingLoader = "";
        // Makes the check and the claim in waitLoading one step for the main and loader threads.
        readonly object loadingLock = new object();

        /// <summary>
        /// Thick-line state: startThickLine sets the color and half the thickness, and
        /// addThickLinePoint fills the list until drawThickLines consumes it.
        /// </summary>
        Color myThickColor = ARGBColors.Black;
        float myThickThickness = 0.5f;
        List<PointF> myThickPointsList = new List<PointF>();

        /// <summary>
        /// Chooses point filtering (true) or linear filtering (false) when beginSprites sets the
        /// sampler state.
        /// </summary>
        bool m_spriteSamplerState_None = true;

        /// <summary>
        /// Degree and radian conversion factors. DEG2RAD is rounded, so angles carry a small error;
        /// 90 degrees becomes 1.570797 rather than 1.570796 radians.
        /// </summary>
        private const double RAD2DEG = 57.2957795;
        private const double DEG2RAD = 0.0174533;
        private const int CORNER_SEG_SIZE = 15; // This is the largest angle separated corner you can have

        public SpriteRenderList RenderList { get { return renderList; } }

        public Control RenderTarget { get { return renderTarget; } }

        public Device D3DDevice { get { return dev; } }

        /// <summary>
        /// Same as InitControl(RenderTarget, 0), which picks the antialiasing mode automatically.
        /// </summary>
        public String InitControl(Control RenderTarget)
        {
            return InitControl(RenderTarget, 0);
        }

        /// <summary>
        /// Creates the device on the given control, then sizes the viewport and this control to
        /// match. Returns null on success, or the exception message when device creation fails; in
        /// that case the viewport is left untouched.
        /// </summary>
        public String InitControl(Control RenderTarget, int AAMode)
        {
            //AAMode 0 = CheckSize
            //AAMode 1 = Off
            //AAMode 2 = On

            renderTarget = RenderTarget;

            try
            {
                CreateDevice(renderTarget, AAMode);
            }
            catch (System.Exception e)
            {
                return e.Message;
            }

            // The viewport takes the control's outer Width and Height, as the back buffer did in
            // CreateDevice.
            viewportWidth = RenderTarget.Width;
            viewportHeight = RenderTarget.Height;
            dev.Viewport = new Viewport(0, 0, viewportWidth, viewportHeight);

            this.ClientSize = RenderTarget.ClientSize;

            return null;
        }

        /// <summary>
        /// Only records the new size and schedules a reset; render draws nothing until that reset
        /// has run.
        /// </summary>
        public void resizeWindow()
        {
            // Zero sizes, as when minimized, are ignored. The device's viewport and the back buffer
            // both follow when the scheduled reset runs five frames later, since Direct3D refuses a
            // viewport larger than the back buffer.
            if (renderTarget.Width > 0 && renderTarget.Height > 0)
            {
                viewportWidth = renderTarget.Width;
                viewportHeight = renderTarget.Height;

                this.ClientSize = RenderTarget.ClientSize;

                pendingResetCount = 5;
            }
        }

        /// <summary>
        /// Rebuilds everything in the default pool after device loss or a resize. The sprite, fonts
        /// and four buffers must be released before Device.Reset can succeed, while textures in
        /// Pool.Managed survive and are left alone. The back buffer is resized to the control
        /// first, so a resize takes effect here.
        /// </summary>
        public void fullDeviceReset()
        {
            // Get rid of background sprite, if it exists.
            DisposeBackgroundSprite();

            // Get rid of fonts, if they exist.
            if (font != null)
            {
                font.dispose();
                font = null;
            }
            if (font2 != null)
            {
                font2.dispose();
                font2 = null;
            }

            // Get rid of all buffers
            m_vbLineBuffer.Dispose();
            m_vbPolyBuffer.Dispose();
            m_vbQuadBuffer.Dispose();
            m_vbIndexedQuadBuffer.Dispose();

            // Get rid of overlay objects
            if (sourceTex != null) { sourceTex.Dispose(); sourceTex = null; }
            if (pbSourceTex != null) { pbSourceTex.Dispose(); pbSourceTex = null; }

            presentParams.BackBufferWidth = renderTarget.Width;
            presentParams.BackBufferHeight = renderTarget.Height;
            
            try
            {
                // Reset the device.
                dev.Reset(presentParams);
                // Reset returns device state to defaults, so the viewport is set again here and
                // doDeviceReset below reapplies render states, the sprite and fonts.
                dev.Viewport = new Viewport(0, 0, viewportWidth, viewportHeight);

                // Recreate the buffers
                m_vbLineBuffer = new VertexBuffer(dev, (CustomVertex.PositionColored.SizeInBytes * NUM_LINES * 2), Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Default);
                m_vbPolyBuffer = new VertexBuffer(dev, (CustomVertex.PositionColored.SizeInBytes * NUM_TRIANGLES * 3), Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Default);
                m_vbQuadBuffer = new VertexBuffer(dev, (CustomVertex.PositionTextured.SizeInBytes * NUM_TRIANGLES * 4), Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.Default);
                m_vbIndexedQuadBuffer = new IndexBuffer(dev, (2 * 6 * NUM_TRIANGLES), Usage.WriteOnly, Pool.Default, true);
                // Fills only the CPU index array; drawSprites copies it into the recreated index
                // buffer on each flush.
                setup_IndexValues();

                // Call the post-reset function
                doDeviceReset();
            }
            catch (Exception)
            {
                // i.e. Couldn't reset now, try again in a little while
                pendingResetCount = 5;
                // A failed Reset leaves the buffers released. The restored pendingResetCount keeps
                // render from drawing until a later attempt recreates them.
                return;
            }
        }


        /// <summary>
        /// Pending counts for each batch; the flush that draws a batch resets its count to 0.
        /// </summary>
        int lineNo = 0;
        VertexBuffer m_vbLineBuffer = null;

        int polyNo = 0;
        VertexBuffer m_vbPolyBuffer = null;

        int spriteNo = 0;
        VertexBuffer m_vbQuadBuffer = null;
        IndexBuffer m_vbIndexedQuadBuffer = null;
        /// <summary>
        /// Texture id of the quads now in the quad batch. addSprite flushes when a different id
        /// arrives, and drawSprites binds this id's texture.
        /// </summary>
        int m_lastSpriteTextureID = 0;

        //Called once
        public void Initialize()
        {
            // Must follow InitControl, because the handlers below are attached to renderTarget.
            lineNo = 0; // No pending lines to draw
            polyNo = 0; // No pending polies to draw

            DXTimer.Init();

            this.Name = "GraphicsMgr";

            // Windows forms events for input handling
            renderTarget.MouseDown += new MouseEventHandler(this.Viewport3D_MouseDown);
            renderTarget.MouseUp += new MouseEventHandler(this.Viewport3D_MouseUp);
            renderTarget.MouseMove += new MouseEventHandler(this.Viewport3D_MouseMove);
            renderTarget.MouseEnter += new EventHandler(this.Viewport3D_MouseEnter);
            renderTarget.MouseLeave += new EventHandler(this.Viewport3D_MouseLeave);
            renderTarget.MouseWheel += new MouseEventHandler(this.Viewport3D_MouseWheel);
            renderTarget.PreviewKeyDown += new PreviewKeyDownEventHandler(this.Viewport3D_PreviewKeyPress);
            renderTarget.KeyPress += new KeyPressEventHandler(this.Viewport3D_KeyPress);
        }

        Direct3D direct3D;
        /// <summary>
        /// Builds a windowed hardware device on adapter 0 with a back buffer the size of the
        /// control in the desktop format, picks multisampling, then allocates the batch buffers and
        /// default states. SoftwareVertexProcessing runs vertex transforms on the CPU.
        /// Multithreaded makes Direct3D serialize calls from several threads, such as texture loads
        /// on the Loader thread. FpuPreserve stops Direct3D from lowering floating-point precision
        /// for the process's double math.
        /// </summary>
        void CreateDevice(Control RenderTarget, int AAMode)
        {
            //Create the D3D object that will create the device.
            direct3D = new Direct3D();

            //Store the graphics card adatpter number
            int adapterNo = direct3D.Adapters[0].Adapter;

            //Set default present parameters.
            presentParams = new PresentParameters();
            presentParams.Windowed = true;
            presentParams.DeviceWindowHandle = renderTarget.Handle;
            presentParams.BackBufferCount = 1;
            presentParams.BackBufferWidth = renderTarget.Width;
            presentParams.BackBufferHeight = renderTarget.Height;
            presentParams.BackBufferFormat = direct3D.Adapters[0].CurrentDisplayMode.Format;
            // Discard lets the driver throw away back buffer contents after Present, which
            // multisampling requires; render clears the target every frame anyway.
            presentParams.SwapEffect = SwapEffect.Discard;
            // Immediate presents without waiting for the vertical retrace.
            presentParams.PresentationInterval = PresentInterval.Immediate;
            // No depth buffer is created; all drawing is 2D, and the orthographic projection uses
            // a depth range of -1 to 1.
            presentParams.EnableAutoDepthStencil = false;

            calcedAAMode = -1;

            // Work out AA mode
            if (AAMode == 0)
            {
                // Auto selection
                AdapterDetails ad = direct3D.GetAdapterIdentifier(0);

                // Intel Graphics Cards do BAD Anti Aliasing (looks broken) BUT GOOD PERFORMANCE!
                if (ad.VendorId == 0x8086 || ad.Description.Contains("Intel"))
                {
                    // Intel Card
                    AAMode = 1;
                }
                else
                {
                    // NOT Intel Card
                    AAMode = 2;
                }

                // Records the automatic choice: 1 (off) for an adapter that matches the Intel
                // check by vendor id or description, 2 (on) for any other.
                calcedAAMode = AAMode;
            }

            // Mode 2 asks for four samples, else two. If neither is supported, Multisample keeps
            // its default and the device runs without antialiasing. Mode 1 skips this block
            // entirely.
            if (AAMode == 2)
            {
                //Try for 4x AA first
                if (direct3D.CheckDeviceMultisampleType(adapterNo, DeviceType.Hardware,
                    direct3D.Adapters[0].CurrentDisplayMode.Format, true, MultisampleType.FourSamples))
                {
                    presentParams.Multisample = MultisampleType.FourSamples;
                }
                //Otherwise try for 2x AA
                else if (direct3D.CheckDeviceMultisampleType(adapterNo, DeviceType.Hardware,
                    direct3D.Adapters[0].CurrentDisplayMode.Format, true, MultisampleType.TwoSamples))
                {
                    presentParams.Multisample = MultisampleType.TwoSamples;
                }
            }
            //Create the device and get at it
            dev = new Device(direct3D, adapterNo, DeviceType.Hardware, RenderTarget.Handle,
                CreateFlags.SoftwareVertexProcessing | CreateFlags.Multithreaded | CreateFlags.FpuPreserve,
                presentParams);

            //Create the buffers for vertex data submission: 1 for lines, 1 for polys, and 1 for sprites (plus its index buffer)
            //These buffers are called once and locked/refilled/unlocked to reduce cost
            m_vbLineBuffer = new VertexBuffer(dev, (CustomVertex.PositionColored.SizeInBytes * NUM_LINES * 2), Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Default);
            // Sizes in bytes are 16 × 1000 × 2 = 32000 for lines, 16 × 3000 = 48000 for triangles
            // and 20 × 4000 = 80000 for quads. Pool.Default is why fullDeviceReset must recreate
            // these buffers.
            m_vbPolyBuffer = new VertexBuffer(dev, (CustomVertex.PositionColored.SizeInBytes * NUM_TRIANGLES * 3), Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Default);
            m_vbQuadBuffer = new VertexBuffer(dev, (CustomVertex.PositionTextured.SizeInBytes * NUM_TRIANGLES * 4), Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.Default);
            // Six indices per quad at 2 bytes each gives 12000 bytes; the final true selects
            // 16-bit indices to match mb_indexvalues.
            m_vbIndexedQuadBuffer = new IndexBuffer(dev, (2 * 6 * NUM_TRIANGLES), Usage.WriteOnly, Pool.Default, true);

            // These index values DON'T change when the buffer is locked/refilled/unlocked, only the floats :)
            // Commit these index values now!
            setup_IndexValues();

            //Set engine default render states and fonts.
            doDeviceReset();
        }

        /// <summary>
        /// Stores each descriptor only the first time a non-null one arrives, then creates any font
        /// that is missing. Later calls with different descriptors change nothing while stored ones
        /// exist. Calling with nulls, as doDeviceReset does, just recreates fonts that a reset
        /// disposed.
        /// </summary>
        public void initFont(FontDesc fontDesc1, FontDesc fontDesc2)
        {
            if (m_fontDesc1 == null && fontDesc1 != null)
            {
                m_fontDesc1 = fontDesc1;
            }
            if (font == null && m_fontDesc1 != null)
            {
                font = new DXFont();
                font.initFont(dev, m_fontDesc1);
            }
            if (m_fontDesc2 == null && fontDesc2 != null)
            {
                m_fontDesc2 = fontDesc2;
            }
            if (font2 == null && m_fontDesc2 != null)
            {
                font2 = new DXFont();
                font2.initFont(dev, m_fontDesc2);
            }
        }

        /// <summary>
        /// Releases everything created here. dev is null afterwards, so no drawing call may follow
        /// without a new InitControl.
        /// </summary>
        public void closeDevice()
        {
            DisposeBackgroundSprite();

            if (font != null)
            {
                font.dispose();
                font = null;
            }
            if (font2 != null)
            {
                font2.dispose();
                font2 = null;
            }

            // Sprite, fonts, textures, buffers and overlay textures are released before the device
            // they were created on.
            unloadTextures();
            m_vbLineBuffer.Dispose();
            m_vbPolyBuffer.Dispose();
            m_vbQuadBuffer.Dispose();
            m_vbIndexedQuadBuffer.Dispose();
            if (sourceTex != null) { sourceTex.Dispose(); sourceTex = null; }
            if (destTex != null) { destTex.Dispose(); destTex = null; }
            if (pbSourceTex != null) { pbSourceTex.Dispose(); pbSourceTex = null; }
            if (pbDestTex != null) { pbDestTex.Dispose(); pbDestTex = null; }

            // The Direct3D object is released after the device that was created from it.
            dev.Dispose();
            direct3D.Dispose();
            m_vbLineBuffer = null;
            m_vbPolyBuffer = null;
            dev = null;
        }

        // Owner calls this when it gets D3DDevice reset callback.
        void doDeviceReset()
        {
            // Reapplies state that Reset cleared. Lighting is off so vertex colors are used
            // directly. Alpha blending computes source × alpha + destination × (1 − alpha); a 50%
            // red over white gives pink.
            createBackgroundSprite();

            dev.SetRenderState(RenderState.Ambient, ARGBColors.White.ToArgb());
            dev.SetRenderState(RenderState.Lighting, false);
            dev.SetRenderState(RenderState.AlphaBlendEnable, true);
            dev.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
            dev.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
            initFont(null, null);
        }

        /// <summary>
        /// Create the D3D background Sprite if not already there.
        /// </summary>
        void createBackgroundSprite()
        {
            // Only creates the sprite; disposal belongs to DisposeBackgroundSprite, which
            // fullDeviceReset and closeDevice call.
            if (backgroundSprite == null)
            {
                backgroundSprite = new Sprite(D3DDevice);
            }
        }

        /// <summary>
        /// Disposes of the background sprite and sets it to null.
        /// </summary>
        public void DisposeBackgroundSprite()
        {
            if (backgroundSprite != null)
            {
                backgroundSprite.Dispose();
                backgroundSprite = null;
            }
        }


        /// <summary>
        /// Loads texture up and returns the internal index number of it.
        /// </summary>
        public int loadTexture(String sFilename)
        {
            return loadTexture(sFilename, -1);
        }
        /// <summary>
        /// Returns the list index of the texture for sFilename, loading it only if no entry has the
        /// same file name. A .ddsx form of the name is preferred. A valid replacedTexture index
        /// puts the new entry into that slot and disposes the old texture, so ids already handed
        /// out point at the new image.
        /// </summary>
        public int loadTexture(String sFilename, int replacedTexture)
        {
            // Blocks while the other thread is loading the same name, then claims it; each return
            // below calls clearLoading to release the claim.
            waitLoading(sFilename);

            String newName = sFilename;
            // Every ".png" is removed before ".ddsx" is appended: "ui/button.png" becomes
            // "ui/button.ddsx", and "photo.jpg" becomes "photo.jpg.ddsx".
            sFilename = sFilename.Replace(".png", "");
            sFilename += ".ddsx";

            String testFilename = newName;
            String testFilename2 = sFilename;

            {
                // The lookup compares lowercase file names without folders, so two files with the
                // same name in different folders share one entry.
                testFilename = Path.GetFileName(testFilename);
                testFilename = testFilename.ToLowerInvariant();

                testFilename2 = Path.GetFileName(testFilename2);
                testFilename2 = testFilename2.ToLowerInvariant();
            }

            int i = 0;

            //Check to see if it's been loaded already
            Monitor.Enter(loadedTextures);
            // Any exception during the scan restarts it from index 0 while the lock is still held.
            bool retry = true;
            while (retry)
            {
                retry = false;
                i = 0;
                try
                {
                    foreach (TextureInfo ti in loadedTextures)
                    {
                        // Entries with no file name, such as bitmap textures, are skipped but
                        // still counted, which keeps i equal to the list index. Sprite sheet
                        // images have names and can match here too.
                        if (ti.imageFilename.Length > 0)
                        {
                            String temp = Path.GetFileName(ti.imageFilename);
                            temp = temp.ToLowerInvariant();

                            if (temp == testFilename || temp == testFilename2)
                            {
                                // The claim is cleared and the lock released before the existing
                                // id is returned.
                                clearLoading();
                                Monitor.Exit(loadedTextures);
                                return i;
                            }
                        }
                        i++;
                    }
                }
                catch (Exception)
                {
                    retry = true;
                }
            }
            Monitor.Exit(loadedTextures);

            TextureInfo newTexture = new TextureInfo();
            newTexture.isSprites = false;
            newTexture.spriteLoader = null;

            // The .ddsx form holds zlib-compressed image data, which readDDSX inflates into
            // memory.
            if (File.Exists(sFilename))
            {
                //Use ddsx file

                newTexture.imageFilename = sFilename;

                // Decompress from file into mem stream
                MemoryStream ms = readDDSX(sFilename);
                // Read texture properties from memory stream
                newTexture.imageinfo = ImageInformation.FromStream(ms);

                // Up to five attempts 500 ms apart, about 2.5 s in all. After the last failure a
                // message is shown and imageTexture stays null, yet the entry is still added below
                // and its id returned.
                int retryCount = 5;
                do
                {
                    try
                    {
                        // Create texture from memory stream
                        ms.Position = 0;
                        // The stream was already read once for ImageInformation, so it is rewound
                        // before each attempt.
                        newTexture.imageTexture = Texture.FromStream(D3DDevice, ms, Usage.None, Pool.Managed);
                        ms.Close();
                        retryCount = 0;
                    }
                    catch (Exception)
                    {
                        //If we had an error loading this can be caused by low memory... wait and try again...
                        System.Threading.Thread.Sleep(500);
                        retryCount--;
                        if (retryCount == 0)
                        {
                            MessageBox.Show(SK.Text("GFXMGR_Error_loading_Texture", "Error Loading Texture") + " : " + sFilename, SK.Text("GFXMGR_Texture_Load_Error", "Texture Load Error"));
                        }
                    }
                } while (retryCount > 0);
            }
            else
            {
                //File doesn't exist, use the original filename
                sFilename = newName;

                // Without a .ddsx file, the name as given is loaded directly, with no retry.
                newTexture.imageFilename = sFilename;

                // Read texture properties (width and height)
                newTexture.imageinfo = ImageInformation.FromFile(sFilename);

                //Try and load the texture
                newTexture.imageTexture = Texture.FromFile(D3DDevice, sFilename, Usage.None, Pool.Managed);
            }

            // Replacement works by index: the old texture is disposed and the slot overwritten.
            if (replacedTexture >= 0 && replacedTexture < loadedTextures.Count)
            {
                Monitor.Enter(loadedTextures);

                if (loadedTextures[replacedTexture].imageTexture != null)
                {
                    loadedTextures[replacedTexture].imageTexture.Dispose();
                }

                loadedTextures[replacedTexture] = newTexture;
                Monitor.Exit(loadedTextures);
                clearLoading();
                return replacedTexture;
            }

            //Add it to the list of loaded textures
            Monitor.Enter(loadedTextures);
            // New entries go at the end, and nothing here removes entries, so ids of earlier
            // entries never shift.
            loadedTextures.Add(newTexture);
            int id = loadedTextures.Count - 1;
            Monitor.Exit(loadedTextures);
            clearLoading();
            //Return the texture's id (index to internal array of textures)
            return id;
        }

        /// <summary>
        /// Loads texture from given bitmap and returns the internal index number of it.
        /// </summary>
        public int loadTextureFromBitmap(System.Drawing.Bitmap newBitmap)
        {
            return loadTextureFromBitmap(newBitmap, -1);
        }
        /// <summary>
        /// Encodes the bitmap as PNG into a MemoryStream kept on the entry, so reloadGFX can
        /// recreate the texture after unloadTextures. With an empty file name, name lookups never
        /// match it, so each call adds a fresh entry unless replacedTexture names a valid slot.
        /// </summary>
        public int loadTextureFromBitmap(System.Drawing.Bitmap newBitmap, int replacedTexture)
        {
            TextureInfo newTexture = new TextureInfo();
            //Try and load the texture

            newTexture.isSprites = false;
            newTexture.spriteLoader = null;
            newTexture.ms = new MemoryStream();

            newBitmap.Save(newTexture.ms, System.Drawing.Imaging.ImageFormat.Png);
            newTexture.ms.Position = 0;

            newTexture.imageFilename = "";

            // Read texture properties (width and height)
            newTexture.imageinfo = ImageInformation.FromStream(newTexture.ms);

            // Same five-try, 500 ms retry as loadTexture; the message shows "????" because there
            // is no file name.
            int retryCount = 5;
            do
            {
                try
                {
                    // Create texture from memory stream
                    newTexture.ms.Position = 0;
                    newTexture.imageTexture = Texture.FromStream(D3DDevice, newTexture.ms, Usage.None, Pool.Managed);
                    retryCount = 0;
                }
                catch (Exception)
                {
                    //If we had an error loading this can be caused by low memory... wait and try again...
                    System.Threading.Thread.Sleep(500);
                    retryCount--;
                    if (retryCount == 0)
                    {
                        MessageBox.Show(SK.Text("GFXMGR_Error_loading_Texture", "Error Loading Texture") + " : ????", SK.Text("GFXMGR_Texture_Load_Error", "Texture Load Error"));
                    }
                }
            } while (retryCount > 0);

            if (replacedTexture >= 0 && replacedTexture < loadedTextures.Count)
            {
                Monitor.Enter(loadedTextures);

                if (loadedTextures[replacedTexture].imageTexture != null)
                {
                    loadedTextures[replacedTexture].imageTexture.Dispose();
                }

                loadedTextures[replacedTexture] = newTexture;
                Monitor.Exit(loadedTextures);
                clearLoading();
                return replacedTexture;
            }

            Monitor.Enter(loadedTextures);
            loadedTextures.Add(newTexture);
            int id = loadedTextures.Count - 1;
            Monitor.Exit(loadedTextures);
            //Return the texture's id (index to internal array of textures)
            return id;
        }

        System.Drawing.Bitmap bmp;
        DataRectangle lockedRect;
        int lockErrors = 0;

        /// <summary>
        /// Prepares the text overlay: makes sure a 1024 × 1024 ARGB texture exists, locks its top
        /// level, clears a 1024-wide GDI+ bitmap and returns a Graphics on it. The texture stays
        /// locked until renderDXOverlayTexture copies the bitmap in and unlocks it, so the two
        /// calls must come in pairs.
        /// </summary>
        public System.Drawing.Graphics createDXOverlayTexture(System.Drawing.Size sourceSize)
        {
            if (destTex == null)
            {
                // Pool.Managed keeps this texture across device resets, so fullDeviceReset does
                // not release it.
                destTex = new Texture(D3DDevice, 1024, 1024, 0, Usage.None, Format.A8R8G8B8, Pool.Managed);
            }

            overlayRect = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), sourceSize);

            try
            {
                // Only level 0 is written. The texture was created with a full mip chain (0 levels
                // requested), and the lower levels are not updated here.
                lockedRect = destTex.LockRectangle(0, LockFlags.None);
            }
            catch (Exception)
            {
                // A failed lock drops the texture and recurses to create a new one. lockErrors
                // counts the attempts; the sixth failure returns null and resets the count.
                destTex.Dispose();
                destTex = null;
                lockErrors++;
                if (lockErrors > 5)
                {
                    lockErrors = 0;
                    return null;
                }

                return createDXOverlayTexture(sourceSize);
            }

            if (bmp == null)
            {
                // Created once, with the height from the first call's sourceSize, and reused
                // afterwards.
                bmp = new System.Drawing.Bitmap(1024, sourceSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            }

            unsafe
            {
                System.Drawing.Imaging.BitmapData bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, 1024, sourceSize.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                byte* scan = (byte*)bd.Scan0.ToPointer();

                // Zeroes 1024 × height × 4 bytes, making every pixel transparent black before the
                // caller draws.
                for (int i = 0; i < 1024 * sourceSize.Height * 4; i++)
                {
                    scan[i] = 0;
                }

                bmp.UnlockBits(bd);
            }

            System.Drawing.Graphics nG = System.Drawing.Graphics.FromImage(bmp);

            if (nG == null)
            {
                destTex = null;
                lockErrors++;
                if (lockErrors > 5)
                {
                    lockErrors = 0;
                    return null;
                }

                return createDXOverlayTexture(sourceSize);
            }
            nG.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            
            // A successful preparation resets the failure count.
            lockErrors = 0;
            return nG;
        }

        /// <summary>
        /// Copies the drawn bitmap into the locked texture row by row, disposes the caller's
        /// Graphics and unlocks the texture so render can draw it.
        /// </summary>
        public void renderDXOverlayTexture(System.Drawing.Graphics g)
        {
            unsafe
            {
                System.Drawing.Imaging.BitmapData bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                byte* dest;
                byte* src;

                dest = (byte*)lockedRect.Data.DataPointer.ToPointer();
                src = (byte*)bd.Scan0.ToPointer();

                //Copy to locked texture area
                for (int yi = 0; yi < overlayRect.Height; yi++)
                {
                    // Each row copies Width × 4 bytes, 1200 bytes for a 300-pixel overlay. Source
                    // and destination each use their own row step, because the texture pitch and
                    // the bitmap stride need not match.
                    for (int xi = 0; xi < overlayRect.Width * 4; xi++)
                    {
                        dest[(lockedRect.Pitch * yi) + xi] = src[(yi * bd.Stride) + xi];
                    }
                }


                g.Dispose();
                destTex.UnlockRectangle(0);

                bmp.UnlockBits(bd);
            }
        }

        /// <summary>
        /// Same preparation as createDXOverlayTexture, for the playback overlay with its own
        /// texture, bitmap and counters. pbLoc is stored only on success and decides where render
        /// draws the result.
        /// </summary>
        public System.Drawing.Graphics createDXPlaybackTexture(System.Drawing.Size sourceSize, System.Drawing.Point pbLoc)
        {
            if (pbDestTex == null)
            {
                pbDestTex = new Texture(D3DDevice, 1024, 1024, 0, Usage.None, Format.A8R8G8B8, Pool.Managed);
            }

            pbOverlayRect = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), sourceSize);

            try
            {
                pbLockedRect = pbDestTex.LockRectangle(0, LockFlags.None);
            }
            catch (Exception)
            {
                // On a lock failure the texture reference is dropped and the recursive call
                // creates a new one; the sixth failure returns null.
                pbDestTex = null;
                pbLockErrors++;
                if (pbLockErrors > 5)
                {
                    pbLockErrors = 0;
                    return null;
                }

                return createDXPlaybackTexture(sourceSize, pbLoc);
            }

            if (pbBMP == null)
            {
                pbBMP = new System.Drawing.Bitmap(1024, sourceSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            }

            unsafe
            {
                System.Drawing.Imaging.BitmapData bd = pbBMP.LockBits(new System.Drawing.Rectangle(0, 0, 1024, sourceSize.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                byte* scan = (byte*)bd.Scan0.ToPointer();

                for (int i = 0; i < 1024 * sourceSize.Height * 4; i++)
                {
                    scan[i] = 0;
                }

                pbBMP.UnlockBits(bd);
            }

            System.Drawing.Graphics nG = System.Drawing.Graphics.FromImage(pbBMP);

            if (nG == null)
            {
                pbDestTex = null;
                pbLockErrors++;
                if (pbLockErrors > 5)
                {
                    pbLockErrors = 0;
                    return null;
                }

                return createDXPlaybackTexture(sourceSize, pbLoc);
            }
            pbLocation = pbLoc;
            nG.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            pbLockErrors = 0;
            return nG;
        }

        /// <summary>
        /// Same copy and unlock as renderDXOverlayTexture, applied to the playback texture.
        /// </summary>
        public void renderDXPlaybackTexture(System.Drawing.Graphics g)
        {
            unsafe
            {
                System.Drawing.Imaging.BitmapData bd = pbBMP.LockBits(new System.Drawing.Rectangle(0, 0, pbBMP.Width, pbBMP.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                byte* dest;
                byte* src;

                dest = (byte*)pbLockedRect.Data.DataPointer.ToPointer();
                src = (byte*)bd.Scan0.ToPointer();

                //Copy to locked texture area
                for (int yi = 0; yi < pbOverlayRect.Height; yi++)
                {
                    for (int xi = 0; xi < pbOverlayRect.Width * 4; xi++)
                    {
                        dest[(pbLockedRect.Pitch * yi) + xi] = src[(yi * bd.Stride) + xi];
                    }
                }

                g.Dispose();
                pbDestTex.UnlockRectangle(0);

                pbBMP.UnlockBits(bd);
            }
        }


        /// <summary>
        /// Spins, pumping window messages, while either thread's slot holds checkName, then records
        /// checkName in the calling thread's slot. The lock is held for the whole wait, so a second
        /// waiter queues behind it. clearLoading takes no lock, which lets the other thread release
        /// the name and end the loop.
        /// </summary>
        private void waitLoading(String checkName)
        {
            Monitor.Enter(loadingLock);
            while ((currentlyLoadingMain == checkName) || (currentlyLoadingLoader == checkName))
            {
                System.Threading.Thread.Sleep(10);
                // DoEvents keeps the UI responsive while the main thread waits for the loader.
                Application.DoEvents();
            }

            // A thread counts as the loader only if its Name is exactly "Loader"; every other
            // thread shares the main slot.
            if (System.Threading.Thread.CurrentThread.Name == "Loader")
            {
                currentlyLoadingLoader = checkName;
            }
            else
            {
                currentlyLoadingMain = checkName;
            }
            Monitor.Exit(loadingLock);
        }

        /// <summary>
        /// Clears only the calling thread's slot, so it must run on the thread that called
        /// waitLoading.
        /// </summary>
        private void clearLoading()
        {
            if (System.Threading.Thread.CurrentThread.Name == "Loader")
            {
                currentlyLoadingLoader = "";
            }
            else
            {
                currentlyLoadingMain = "";
            }
        }

        /// <summary>
        /// Loads up a sprite and returns it's index number.
        /// </summary>
        public int loadSprites(String sUVFilename)
        {
            // Loads a sprite sheet: the UV file's loader names an image, which is loaded from the
            // "assets" folder under the application directory, preferring .ddsx as loadTexture
            // does. Returns the new list index, or the existing index when a sheet with the same
            // file name is already loaded. Returns -1 when the loader names no image.
            String sUVFilenameStripped = Path.GetFileName(sUVFilename);

            // The claim uses the name without its folder but in its original case, while the
            // lookup below compares lowercase names.
            waitLoading(sUVFilenameStripped);

            sUVFilenameStripped = sUVFilenameStripped.ToLowerInvariant();

            int i = 0;

            //Check to see if it's been loaded already
            Monitor.Enter(loadedTextures);
            bool retry = true;
            while (retry)
            {
                retry = false;
                i = 0;
                try
                {
                    foreach (TextureInfo ti in loadedTextures)
                    {
                        if (ti.spritesFile.Length > 0)
                        {
                            String temp = Path.GetFileName(ti.spritesFile);
                            temp = temp.ToLowerInvariant();

                            if (temp == sUVFilenameStripped)
                            {
                                clearLoading();
                                Monitor.Exit(loadedTextures);
                                return i;
                            }
                        }
                        i++;
                    }
                }
                catch (Exception)
                {
                    retry = true;
                }
            }
            Monitor.Exit(loadedTextures);

            TextureInfo newTexture = new TextureInfo();
            newTexture.isSprites = true;

            newTexture.spriteLoader = new UVSpriteLoader();
            newTexture.spritesFile = sUVFilename;
            // Returns the image name used by the sheet; an empty result leads to -1 below.
            String imageFilename = newTexture.spriteLoader.loadUVData(sUVFilename);

            if (imageFilename.Length > 0)
            {
                // DX Texture
                imageFilename = Path.Combine(Application.StartupPath, "assets", imageFilename);

                // A sheet image "sheet.png" becomes the startup folder's assets\sheet.png and is
                // first tried as assets\sheet.ddsx.
                String sFilename = imageFilename;
                
                sFilename = imageFilename;
                sFilename = sFilename.Replace(".png", "");
                sFilename += ".ddsx";

                if (File.Exists(sFilename))
                {
                    //Use ddsx file

                    newTexture.imageFilename = sFilename;

                    // Decompress from file into mem stream
                    MemoryStream ms = readDDSX(sFilename);
                    // Read texture properties from memory stream
                    newTexture.imageinfo = ImageInformation.FromStream(ms);

                    int retryCount = 5;
                    do
                    {
                        try
                        {
                            // Create texture from memory stream
                            ms.Position = 0;
                            newTexture.imageTexture = Texture.FromStream(D3DDevice, ms, Usage.None, Pool.Managed);
                            ms.Close();
                            retryCount = 0;
                        }
                        catch (Exception)
                        {
                            //If we had an error loading this can be caused by low memory... wait and try again...
                            System.Threading.Thread.Sleep(500);
                            retryCount--;
                            if (retryCount == 0)
                            {
                                MessageBox.Show(SK.Text("GFXMGR_Error_loading_Texture", "Error Loading Texture") + " : " + sFilename, SK.Text("GFXMGR_Texture_Load_Error", "Texture Load Error"));
                            }
                        }
                    } while (retryCount > 0);
                }
                else
                {
                    //File doesn't exist, use the original filename
                    sFilename = imageFilename;

                    newTexture.imageFilename = sFilename;

                    // Read texture properties (width and height)
                    newTexture.imageinfo = ImageInformation.FromFile(sFilename);

                    //Try and load the texture
                    newTexture.imageTexture = Texture.FromFile(D3DDevice, sFilename, Usage.None, Pool.Managed);
                }

                //Add it to the list of loaded textures
                Monitor.Enter(loadedTextures);
                loadedTextures.Add(newTexture);
                int id = loadedTextures.Count - 1;
                Monitor.Exit(loadedTextures);
                clearLoading();
                //Return the texture's id (index to internal array of textures)
                return id;
            }

            // With no image, the claim is released and no entry is added.
            clearLoading();
            return -1;
        }


        /// <summary>
        /// Recreates every texture in place after unloadTextures, so ids stay valid. .ddsx entries
        /// are inflated again, other named entries are loaded from disk, and bitmap entries are
        /// rebuilt from their saved PNG stream.
        /// </summary>
        public void reloadGFX()
        {
            foreach (TextureInfo ti in loadedTextures)
            {
                if (ti.imageTexture != null) { ti.imageTexture.Dispose(); }

                if (ti.imageFilename.Length > 0)
                {
                    // A name that contains ".ddsx" anywhere is treated as compressed.
                    if (ti.imageFilename.Contains(".ddsx"))
                    {
                        // Decompress from file into mem stream
                        MemoryStream ms = readDDSX(ti.imageFilename);

                        // Create texture from memory stream
                        ti.imageTexture = Texture.FromStream(D3DDevice, ms, Usage.None, Pool.Managed);
                        ms.Close();
                    }
                    else
                    {
                        ti.imageTexture = Texture.FromFile(D3DDevice, ti.imageFilename, Usage.None, Pool.Managed);
                    }
                }
                else if (ti.ms != null)
                {
                    // The saved stream has been read before, so it is rewound first.
                    ti.ms.Position = 0;
                    ti.imageTexture = Texture.FromStream(D3DDevice, ti.ms, Usage.None, Pool.Managed);
                }
            }
        }

        /// <summary>
        /// Disposes the GPU textures but keeps the entries, so ids stay valid; getTexture returns
        /// null for them until reloadGFX runs.
        /// </summary>
        public void unloadTextures()
        {
            foreach (TextureInfo ti in loadedTextures)
            {
                if (ti.imageTexture != null) 
                { 
                    ti.imageTexture.Dispose();
                    ti.imageTexture = null;
                }
            }
        }

        /// <summary>
        /// Returns the inflated contents rewound to position 0, ready for
        /// ImageInformation.FromStream and Texture.FromStream.
        /// </summary>
        private MemoryStream readDDSX(String filename)
        {
            MemoryStream ddsxStream = new MemoryStream();

            decompressFile(filename, ddsxStream);
            ddsxStream.Position = 0;

            return ddsxStream;
        }

        /// <summary>
        /// Inflates a zlib file into outStream. A ZOutputStream built without a compression level
        /// decompresses whatever is written to it, so copying the raw file into it leaves the
        /// decoded bytes in outStream.
        /// </summary>
        private void decompressFile(String inFile, MemoryStream outStream)
        {
            zlib.ZOutputStream outZStream = new zlib.ZOutputStream(outStream);
            FileStream inFileStream = new FileStream(inFile, FileMode.Open, FileAccess.Read);
            try
            {
                CopyStream(inFileStream, outZStream);
            }
            finally
            {
                // end finishes the inflater, the Flush calls around it push any remaining output
                // into outStream, and the file is closed even when copying fails.
                outZStream.Flush();
                outZStream.end();
                outZStream.Flush();
                inFileStream.Close();
            }
        }

        /// <summary>
        /// Copies in chunks of up to 100001 bytes until Read returns 0, then flushes the output.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[100001];
            int len;
            while ((len = input.Read(buffer, 0, 100001)) > 0)
            {
                output.Write(buffer, 0, len);
            }
            output.Flush();
        }




        /// <summary>
        /// Gets a texture out of our internal list of textures.
        /// </summary>
        public Texture getTexture(int textureID)
        {
            // Ids above 9999 pack a texture index and a tag as index × 10000 + tag, so 30017 means
            // texture 3; the tag is ignored here. Out-of-range ids return null.
            if (textureID > 9999)
            {
                textureID = textureID / 10000;
            }
            if (textureID >= loadedTextures.Count || textureID < 0)
            {
                return null; // Null indicates error usually.
            }

            TextureInfo ti = loadedTextures[textureID];
            return ti.imageTexture;
        }

        /// <summary>
        /// Decodes ids as getTexture does; a bad id yields a default ImageInformation rather than
        /// null.
        /// </summary>
        public ImageInformation getImageInfo(int textureID)
        {
            if (textureID > 9999)
            {
                textureID = textureID / 10000;
            }
            if (textureID >= loadedTextures.Count || textureID < 0)
            {
                return new ImageInformation();
            }

            TextureInfo ti = loadedTextures[textureID];
            return ti.imageinfo;
        }

        /// <summary>
        /// Decodes packed ids: 30017 gives the loader of texture 3 with TagID 17. Ids up to 9999
        /// give TagID 0.
        /// </summary>
        public UVSpriteLoader getSpriteLoader(int textureID, ref int TagID)
        {
            TagID = 0;

            if (textureID > 9999)
            {
                TagID = textureID % 10000;
                textureID = textureID / 10000;
            }

            if (textureID >= loadedTextures.Count || textureID < 0)
            {
                return null;
            }

            TextureInfo ti = loadedTextures[textureID];
            return ti.spriteLoader;
        }

        /// <summary>
        /// Takes a plain list index only. Packed ids above 9999 are not split here, so they fail
        /// the range check unless the list is that long.
        /// </summary>
        public UVSpriteLoader getSpriteLoader(int textureID)
        {
            if (textureID >= loadedTextures.Count || textureID < 0)
            {
                return null;
            }

            TextureInfo ti = loadedTextures[textureID];
            return ti.spriteLoader;
        }

        /// <summary>
        /// Calls the user callback and everything for rendering a frame and setting up 2D and 3D display.
        /// </summary>
        public void initRenderCallback(RenderCallback rcb)
        {
            this.renderCallback = rcb;
        }

        #region basic2dfuncs



        /// <summary>
        /// Queues one line, drawing the batch first when it already holds 1000 lines. Outside a
        /// sprite batch, y is flipped from top-down to the bottom-up projection: with a 600-pixel
        /// viewport, y = 100 is stored as 500. Queued lines reach the screen when renderLines runs,
        /// at the latest inside render.
        /// </summary>
        public void drawLine(Color col, float x_pos1, float y_pos1, float x_pos2, float y_pos2)
        {
            if (lineNo == NUM_LINES)
            {
                renderLines();
            }

            if (!m_inSprites)
            {
                y_pos1 = viewportHeight - y_pos1;
                y_pos2 = viewportHeight - y_pos2;
            }

            mb_lineVertices[lineNo * 2].Position.X = x_pos1;
            mb_lineVertices[lineNo * 2].Position.Y = y_pos1;
            mb_lineVertices[lineNo * 2 + 1].Position.X = x_pos2;
            mb_lineVertices[lineNo * 2 + 1].Position.Y = y_pos2;
            mb_lineVertices[lineNo * 2].Color = col.ToArgb();
            mb_lineVertices[lineNo * 2 + 1].Color = col.ToArgb();
            lineNo += 1;
        }

        /// <summary>
        /// Outlines a box with four queued lines; the bottom edge runs to x_pos2 + 1.
        /// </summary>
        public void drawBox(Color col, float x_pos1, float y_pos1, float x_pos2, float y_pos2)
        {
            drawLine(col, x_pos1, y_pos1, x_pos2, y_pos1);
            drawLine(col, x_pos1, y_pos1, x_pos1, y_pos2);
            drawLine(col, x_pos1, y_pos2, x_pos2 + 1, y_pos2);
            drawLine(col, x_pos2, y_pos1, x_pos2, y_pos2);
        }

        public void testLines()
        {
        }

        /// <summary>
        /// Set the radius for the half-disc at the start and end of a rounded thick line.
        /// </summary>
        public void setThickLineRadius(float radius)
        {
            // Radii below 1 are ignored. drawThickLines resets the radius to 0 after each
            // polyline, so it must be set again before every rounded polyline.
            if (radius >= 1.0f)
            {
                this.myThickRadius = radius;
            }
        }

        float myThickRadius;
        /// <summary>
        /// Cull mode saved by startThickLine and restored by drawThickLines.
        /// </summary>
        int thickLinePreCullMode;

        /// <summary>
        /// Removes all points from the thick line being stored.
        /// </summary>
        public void clearThickLines()
        {
            // Leaves the cull mode and radius untouched.
            myThickPointsList.Clear();
        }

        /// <summary>
        /// Begins a thick polyline. Points for the start of the thick polyline can be added by calling func addThickLinePoint(Point2 point).
        /// To end the thick polyline, call func drawThickLines(Colour color, float thickness)
        /// </summary>
        /// <param name="thickness">Thickness, in pixels, of the thick line.</param>
        public void startThickLine(Color color, float thickness)
        {
            // We need to turn back-face culling off
            thickLinePreCullMode = dev.GetRenderState(RenderState.CullMode);
            // Culling is turned off so every generated triangle is drawn, whatever its winding
            // order.
            dev.SetRenderState(RenderState.CullMode, Cull.None);

            myThickColor = color;
            // Stored halved because each edge is offset from the center line by this amount;
            // thickness 6 puts the edges 3 pixels to either side.
            myThickThickness = thickness / 2;
            // Resets the triangle count, discarding any triangles queued but not yet drawn.
            startPoly();
        }

        /// <summary>
        /// Adds a point to the list, so that part of the final polyline includes this point.
        /// This point is in 2D co-ords, so point(0, 0) is the bottom-left and point(viewport_Width, viewport_Height) is the top right.
        /// </summary>
        public void addThickLinePoint(float x1, float y1)
        {
            addThickLinePoint(new PointF(x1, y1));
        }

        /// <summary>
        /// Adds a point to the list, so that part of the final polyline includes this point.
        /// This point is in 2D co-ords, so point(0, 0) is the bottom-left and point(viewport_Width, viewport_Height) is the top right.
        /// </summary>
        public void addThickLinePoint(PointF point)
        {
            // Keeps redundant vertices out of the polyline: if the new point continues the
            // direction of the last two, the last point is moved instead of a new one being added.
            // Adding (0,0), (10,0) and then (20,0) leaves (0,0), (20,0).
            int numPoints = myThickPointsList.Count;
            if (numPoints < 2)
            {
                myThickPointsList.Add(point);
            }
            else
            {
                if (myCheckPointsInLine(myThickPointsList[numPoints - 2],
                    myThickPointsList[numPoints - 1],
                    point))
                {
                    myThickPointsList[numPoints - 1] = point;
                }
                else
                {
                    myThickPointsList.Add(point);
                }
            }
        }

        /// <summary>
        /// Treats p2 as the vertex and compares the direction from p2 to p1 with the direction from
        /// p2 to p3. Each is scaled to length 100 and truncated to integers, and the points count
        /// as in line when the two are exactly opposite or exactly equal. So both a straight
        /// continuation and a reversal back along the same ray return true, and directions that
        /// differ by less than about one part in 100 count as equal.
        /// </summary>
        private bool myCheckPointsInLine(PointF p1, PointF p2, PointF p3)
        {
            // Shortcuts for vertical and horizontal runs, which need no square roots.
            if ((p1.X - p2.X) == 0 && (p3.X - p2.X) == 0)
            {
                return true;
            }
            if ((p1.Y - p2.Y) == 0 && (p3.Y - p2.Y) == 0)
            {
                return true;
            }

            // With p1 (0,0), p2 (10,10) and p3 (20,20), ab ≈ 0.1414, A = (-70, -70) and B = (70,
            // 70); −B equals A, so the points are in line.
            float ab = FastSqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y)) / 100f;
            int Ax = (int)((p1.X - p2.X) / ab);
            int Ay = (int)((p1.Y - p2.Y) / ab);

            float bc = FastSqrt((p3.X - p2.X) * (p3.X - p2.X) + (p3.Y - p2.Y) * (p3.Y - p2.Y)) / 100f;
            int Bx = (int)((p3.X - p2.X) / bc);
            int By = (int)((p3.Y - p2.Y) / bc);

            // If in a line, vector AB = - vector CA
            int otherAx = -Bx;
            int otherAy = -By;
            if (Ax != otherAx || Ay != otherAy)
            {
                if (Ax != Bx || Ay != By)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Approximate square root. x is scaled by powers of 100 into the range 1 to 100 while
        /// scale tracks the matching power of 10; three Newton steps then refine a fixed starting
        /// guess. For x = 400, x becomes 4 with scale 10, the guess goes 1.741 → 2.019 → 2.0001 →
        /// 2.0, and the result is about 20. Zero and negative inputs return 0.
        /// </summary>
        public float FastSqrt(float x)
        {
            if (x <= 0)
            {
                return 0;
            }
            float scale = 1;
            while (x < 1.0f)
            {
                x *= (100.0f);
                scale *= (0.1f);
            }
            while (x > 100.0f)
            {
                x *= 0.01f;
                scale *= (10.0f);
            }
            float guess;
            if (x > 10.0f)
            {
                guess = 5.51f;
            }
            else
            {
                if (x == 1.0f)
                {
                    return x * scale;
                }
                guess = 1.741f;
            }
            guess = 0.5f * (guess + (x / guess));
            guess = 0.5f * (guess + (x / guess));
            guess = 0.5f * (guess + (x / guess));

            return (guess * scale);
        }

        /// <summary>
        /// Emits triangles for one segment p1→p2, 2 × myThickThickness wide, then the join at p2
        /// that turns toward p3. A segment whose two endpoints both lie more than 20 pixels beyond
        /// the same viewport edge is skipped entirely, join included. Passing p3 equal to p1 draws
        /// the segment with no join, which drawThickLines uses to end an open polyline.
        /// </summary>
        private void myAddThickLine(PointF p1, PointF p2, PointF p3)
        {
            // First, work out if this falls into the viewport at all, if not return now!
            if (p1.X < -20.0f && p2.X < -20.0f)
            {
                return;
            }
            if (p1.Y < -20.0f && p2.Y < -20.0f)
            {
                return;
            }
            if (p1.X > viewportWidth + 20 && p2.X > viewportWidth + 20)
            {
                return;
            }
            if (p1.Y > viewportHeight + 20 && p2.Y > viewportHeight + 20)
            {
                return;
            }

            float radius = myThickRadius;

            PointF center = p2;

            PointF currentLine = new PointF();
            currentLine.X = p1.X - p2.X;
            currentLine.Y = p1.Y - p2.Y;

            // currentLine is the unit vector from p2 back toward p1; nextLine below is the unit
            // vector from p2 toward p3.
            float sqrt = FastSqrt(currentLine.X * currentLine.X + currentLine.Y * currentLine.Y);
            currentLine.X /= sqrt;
            currentLine.Y /= sqrt;

            PointF nextLine = new PointF();
            nextLine.X = p3.X - center.X;
            nextLine.Y = p3.Y - center.Y;
            sqrt = FastSqrt(nextLine.X * nextLine.X + nextLine.Y * nextLine.Y);
            nextLine.X /= sqrt;
            nextLine.Y /= sqrt;

            // A positive radius pulls both ends of the segment in by radius, so a 100-pixel
            // segment with radius 5 keeps its middle 90 pixels; the join below covers the gap at
            // the corner.
            if (radius > 0.0f)
            {
                p1.X -= currentLine.X * radius;
                p1.Y -= currentLine.Y * radius;
                p2.X += currentLine.X * radius;
                p2.Y += currentLine.Y * radius;
            }

            // rotatePoint with -90 maps (x, y) to (−y, x), a perpendicular of the same length;
            // scaled by half the thickness, it offsets the two long edges.
            PointF normalA = rotatePoint(currentLine, -90);
            normalA.X = normalA.X * myThickThickness;
            normalA.Y = normalA.Y * myThickThickness;


            PointF normalB = new PointF();
            normalB.X = 0 - normalA.X;
            normalB.Y = 0 - normalA.Y;


            // a and b are the two edge points at the p1 end, and c and d those at the p2 end; the
            // two triangles fill the rectangle between them.
            PointF a = new PointF(p1.X + normalA.X, p1.Y + normalA.Y);
            PointF b = new PointF(p1.X + normalB.X, p1.Y + normalB.Y);
            PointF c = new PointF(p2.X + normalA.X, p2.Y + normalA.Y);
            PointF d = new PointF(p2.X + normalB.X, p2.Y + normalB.Y);


            addTriangle(myThickColor, c.X, c.Y, b.X, b.Y, a.X, a.Y); //c,b,a
            addTriangle(myThickColor, b.X, b.Y, c.X, c.Y, d.X, d.Y); //b,c,d

            if (p1 == p3)
            {
                // If the points are the same, do NOT render a join (which breaks with UVs!!)
                return;
            }

            // With a radius, the next segment's start is pulled in by the same amount, matching
            // the trimming that segment gets when it is drawn as p1→p2.
            if (radius > 0.0f)
            {
                center.X += nextLine.X * radius;
                center.Y += nextLine.Y * radius;
            }

            // The exact equality checks below detect a straight continuation (currentLine equal to
            // −nextLine) or a full reversal (currentLine equal to nextLine); neither gets a join.
            PointF prevBacking = new PointF();
            prevBacking.X = 0 - nextLine.X;
            prevBacking.Y = 0 - nextLine.Y;

            // Check to see how parallel the angle is!
            if (currentLine == prevBacking || currentLine == nextLine)
            {
                return;
            }

            // e and f are the edge points where the next segment begins, found the same way as a
            // to d.
            PointF normalC = rotatePoint(nextLine, -90);
            normalC.X = normalC.X * myThickThickness;
            normalC.Y = normalC.Y * myThickThickness;

            PointF normalD = new PointF();
            normalD.X = 0 - normalC.X;
            normalD.Y = 0 - normalC.Y;

            PointF e = new PointF(center.X + normalC.X, center.Y + normalC.Y);
            PointF f = new PointF(center.X + normalD.X, center.Y + normalD.Y);

            // Work out rotation amount
            double cornerAngle = (Math.Atan2(normalD.Y, normalD.X) - Math.Atan2(normalA.Y, normalA.X)) * RAD2DEG;

            // The difference between the two normal directions, in degrees, is wrapped into the
            // range −180 to 180 so its sign tells which side of the turn is outside; 350 becomes
            // −10.
            while (cornerAngle < -180)
            {
                cornerAngle += 360;
            }
            while (cornerAngle > 180)
            {
                cornerAngle -= 360;
            }


            // Negative angle: d is on the outside of the turn and c on the inside, and the fan
            // sweeps from d toward e.
            if (cornerAngle < 0) // Corner A on outside
            {
                PointF outsideCorner;
                PointF insideCorner;

                outsideCorner = d;
                insideCorner = c;

                // No big advantage to using approximation.
                int numSegs = (int)(-cornerAngle) / CORNER_SEG_SIZE;

                // numSegs is one per full 15 degrees, so 50 degrees gives 3. When d and e are less
                // than 6 pixels apart (squared distance below 36), no fan is built.
                float shortDistSquared = ((d.X - e.X) * (d.X - e.X) + (d.Y - e.Y) * (d.Y - e.Y));

                if (shortDistSquared < 36) // 6^2
                {
                    numSegs = 0;
                }

                if (numSegs > 0)
                {
                    // The fan pivots on the point where line c–d meets line e–f, and both corner
                    // points are rotated about it step by step.
                    PointF intersection = findIntersection(c, d, e, f);
                    // The step angle is cornerAngle / numSegs − 1, so −50 degrees over 3 segments
                    // gives about −17.67 per step, which is negated when passed to rotatePoint.
                    float stepRotation = (float)(cornerAngle / (numSegs) - 1);
                    PointF tempVECA = new PointF(outsideCorner.X - intersection.X, outsideCorner.Y - intersection.Y);
                    PointF tempVECB = new PointF(insideCorner.X - intersection.X, insideCorner.Y - intersection.Y);

                    // Each step adds two triangles covering the strip between the previous corner
                    // pair and the rotated pair, then moves the pair forward.
                    for (int i = 0; i < numSegs; i++)
                    {
                        tempVECA = rotatePoint(tempVECA, 0 - stepRotation);
                        tempVECB = rotatePoint(tempVECB, 0 - stepRotation);
                        PointF tempCornerA = new PointF(intersection.X + tempVECA.X, intersection.Y + tempVECA.Y);
                        PointF tempCornerB = new PointF(intersection.X + tempVECB.X, intersection.Y + tempVECB.Y);

                        // Add in triangles for curved outside

                        addTriangle(myThickColor, insideCorner.X, insideCorner.Y, outsideCorner.X, outsideCorner.Y, tempCornerA.X, tempCornerA.Y);
                        addTriangle(myThickColor, tempCornerA.X, tempCornerA.Y, tempCornerB.X, tempCornerB.Y, insideCorner.X, insideCorner.Y);

                        outsideCorner = tempCornerA;
                        insideCorner = tempCornerB;
                    }
                    // Add in final join to next line
                    addTriangle(myThickColor, insideCorner.X, insideCorner.Y, outsideCorner.X, outsideCorner.Y, e.X, e.Y);
                    // Two closing triangles reach from the last rotated pair to e and f.
                    addTriangle(myThickColor, insideCorner.X, insideCorner.Y, e.X, e.Y, f.X, f.Y);


                }
                else // Small numSegs. i.e. Not big enough to render a join
                {
                    // Add in final join to next line
                    // But only 2 triangles, not loads!
                    if (radius == 0.0f)
                    {
                        // With no fan and a zero radius, only the triangle between c, d and e is
                        // filled; with a radius, the second triangle also covers the gap left by
                        // trimming.
                        addTriangle(myThickColor, insideCorner.X, insideCorner.Y, outsideCorner.X, outsideCorner.Y, e.X, e.Y);
                    }
                    else
                    {
                        addTriangle(myThickColor, insideCorner.X, insideCorner.Y, outsideCorner.X, outsideCorner.Y, e.X, e.Y);
                        addTriangle(myThickColor, insideCorner.X, insideCorner.Y, e.X, e.Y, f.X, f.Y);
                    }
                }
            }
            else
            {
                // Positive angle: c is outside and d inside, and the fan ends on f instead of e.
                PointF outsideCorner = c;
                PointF insideCorner = d;
                int numSegs = (int)(cornerAngle) / CORNER_SEG_SIZE;

                // Same 15-degree segment count and 6-pixel minimum, measured here between c and f.
                float shortDistSquared = ((c.X - f.X) * (c.X - f.X) + (c.Y - f.Y) * (c.Y - f.Y));

                if (shortDistSquared < 36) // 6^2
                {
                    numSegs = 0;
                }

                if (numSegs > 0)
                {
                    PointF intersection = findIntersection(c, d, e, f);
                    float stepRotation = (float)(cornerAngle / (numSegs) - 1);
                    PointF tempVECA = new PointF(outsideCorner.X - intersection.X, outsideCorner.Y - intersection.Y);
                    PointF tempVECB = new PointF(insideCorner.X - intersection.X, insideCorner.Y - intersection.Y);

                    for (int i = 0; i < numSegs; i++)
                    {
                        tempVECA = rotatePoint(tempVECA, 0 - stepRotation);
                        tempVECB = rotatePoint(tempVECB, 0 - stepRotation);
                        PointF tempCornerA = new PointF(intersection.X + tempVECA.X, intersection.Y + tempVECA.Y);
                        PointF tempCornerB = new PointF(intersection.X + tempVECB.X, intersection.Y + tempVECB.Y);

                        // Add in triangles for curved outside

                        addTriangle(myThickColor, insideCorner.X, insideCorner.Y, outsideCorner.X, outsideCorner.Y, tempCornerA.X, tempCornerA.Y);
                        addTriangle(myThickColor, tempCornerA.X, tempCornerA.Y, tempCornerB.X, tempCornerB.Y, insideCorner.X, insideCorner.Y);

                        outsideCorner = tempCornerA;
                        insideCorner = tempCornerB;
                    }
                    // Add in final join to next line
                    addTriangle(myThickColor, insideCorner.X, insideCorner.Y, outsideCorner.X, outsideCorner.Y, f.X, f.Y);
                    addTriangle(myThickColor, insideCorner.X, insideCorner.Y, f.X, f.Y, e.X, e.Y);
                }
                else
                {
                    // Add in final join to next line
                    if (radius == 0.0f)
                    {
                        addTriangle(myThickColor, insideCorner.X, insideCorner.Y, outsideCorner.X, outsideCorner.Y, f.X, f.Y);
                    }
                    else
                    {
                        addTriangle(myThickColor, insideCorner.X, insideCorner.Y, outsideCorner.X, outsideCorner.Y, f.X, f.Y);
                        addTriangle(myThickColor, insideCorner.X, insideCorner.Y, f.X, f.Y, e.X, e.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Draws all the points contained in the point list as a thick polyline. Calling this function clears the point list.
        /// </summary>
        public void drawThickLines(bool loop)
        {
            // Create loop point if loop is on
            if (myThickPointsList.Count >= 3)
            {
                // A closed polyline is cleaned up first. A repeated closing point is dropped, and
                // a last point in line with its neighbours across the seam is removed. Then, while
                // the first point is in line with its neighbours, it is replaced by the last
                // point, which is removed.
                if (loop)
                {
                    // Remove last point if it is exactly the same as first point
                    if (myThickPointsList[myThickPointsList.Count - 1] == myThickPointsList[0])
                    {
                        myThickPointsList[0] = myThickPointsList[myThickPointsList.Count - 1];
                        myThickPointsList.RemoveAt(myThickPointsList.Count - 1);
                    }

                    if (myCheckPointsInLine(myThickPointsList[myThickPointsList.Count - 2],
                        myThickPointsList[myThickPointsList.Count - 1],
                        myThickPointsList[0]))
                    {
                        // Removes last element
                        myThickPointsList.RemoveAt(myThickPointsList.Count - 1);
                    }
                    while (myCheckPointsInLine(myThickPointsList[myThickPointsList.Count - 1],
                        myThickPointsList[0],
                        myThickPointsList[1]))
                    {
                        myThickPointsList[0] = myThickPointsList[myThickPointsList.Count - 1];
                        myThickPointsList.RemoveAt(myThickPointsList.Count - 1);
                    }
                }
                // Triangles are used when the half thickness exceeds 1 (thickness above 2) or a
                // radius of at least 1 is set. Otherwise one-pixel lines are queued, and render
                // later flushes them through renderLines.
                if (myThickThickness > 1 || myThickRadius >= 1.0f)
                {
                    // Creates triangles +joins
                    for (int i = 0; i < myThickPointsList.Count - 2; i++)
                    {
                        // Each consecutive triple draws segment i→i+1 with its join toward i+2;
                        // four points give segments 0→1 and 1→2 here.
                        myAddThickLine(myThickPointsList[i],
                            myThickPointsList[i + 1],
                            myThickPointsList[i + 2]);
                    }
                    // A loop adds the last segment with its join toward point 0, then the closing
                    // segment back to point 0 with its join toward point 1.
                    if (loop)
                    {
                        myAddThickLine(myThickPointsList[myThickPointsList.Count - 2],
                            myThickPointsList[myThickPointsList.Count - 1],
                            myThickPointsList[0]);
                        myAddThickLine(myThickPointsList[myThickPointsList.Count - 1],
                            myThickPointsList[0],
                            myThickPointsList[1]);
                    }
                    else
                    {
                        // An open polyline ends with its last segment, which passes its own start
                        // as the third point so no join is drawn.
                        myAddThickLine(myThickPointsList[myThickPointsList.Count - 2],
                            myThickPointsList[myThickPointsList.Count - 1],
                            myThickPointsList[myThickPointsList.Count - 2]);
                    }
                }
                else
                {
                    // Creates normal lines
                    for (int i = 0; i < myThickPointsList.Count - 1; i++)
                    {
                        drawLine(myThickColor,
                            myThickPointsList[i].X,
                            myThickPointsList[i].Y,
                            myThickPointsList[i + 1].X,
                            myThickPointsList[i + 1].Y);
                    }

                    if (loop)
                    {
                        drawLine(myThickColor,
                            myThickPointsList[myThickPointsList.Count - 1].X,
                            myThickPointsList[myThickPointsList.Count - 1].Y,
                            myThickPointsList[0].X,
                            myThickPointsList[0].Y);
                    }
                }
            }
            else // Line length is still 2
            {
                // Exactly two points draw one segment with no join. Zero or one point draws
                // nothing, though the flush and state restore below still run.
                if (myThickPointsList.Count == 2)
                {
                    myAddThickLine(myThickPointsList[0],
                        myThickPointsList[1],
                        myThickPointsList[0]);
                }
            }
            // Triangles are drawn at once, unlike lines; the point list and radius are then reset
            // for the next polyline.
            drawBufferedPolygons();
            myThickPointsList.Clear();
            myThickRadius = 0.0f;

            // Revert back-face culling check.
            dev.SetRenderState(RenderState.CullMode, thickLinePreCullMode);
        }

        /// <summary>
        /// Used by the thick-line corner fans to find their pivot point.
        /// </summary>
        PointF findIntersection(PointF p1, PointF p2, PointF p3, PointF p4)
        {
            float determinant;
            float ABMult;
            float CDMult;

            float x;
            float y;

            float projectVectorAX;
            float projectVectorAY;

            float diffAX;
            float diffAY;

            PointF ans;
            ans = new PointF();

            projectVectorAX = p2.X - p1.X;
            projectVectorAY = p2.Y - p1.Y;
            float projectVectorCX = p4.X - p3.X;
            float projectVectorCY = p4.Y - p3.Y;

            diffAX = p1.X - p3.X;
            diffAY = p1.Y - p3.Y;

            // Intersection of line p1–p2 with line p3–p4 from 2D cross products; ABMult is the
            // parameter along p1–p2. Parallel lines make determinant zero and the result non-finite.
            determinant = projectVectorCY * projectVectorAX - projectVectorCX * projectVectorAY;
            ABMult = (projectVectorCX * diffAY - projectVectorCY * diffAX) / determinant;
            CDMult = (projectVectorAX * diffAY - projectVectorAY * diffAX) / determinant;
            x = p1.X + ABMult * projectVectorAX;
            y = p1.Y + ABMult * projectVectorAY;

            ans.X = x;
            ans.Y = y;
            return ans;
        }



        #endregion

        #region Rendering

        /// <summary>
        /// Called from main form to render a new frame of graphics.
        /// </summary>
        public bool render(bool renderContent)
        {
            //Check status of device
            bLost = TestDeviceStatus();
            // Every call returns true. While the device is lost or a reset is pending, nothing is
            // drawn: a count of 5 skips four frames, runs fullDeviceReset on the fifth call, and
            // that frame is still skipped. Otherwise the frame is cleared, projected, filled by
            // the callback and presented.
            if (bLost != 0 || pendingResetCount > 0)
            {
                if (pendingResetCount > 0)
                {
                    pendingResetCount--;
                    if (pendingResetCount > 0)
                    {
                        return true;
                    }
                    // fullDeviceReset sets the count back to 5 if Reset fails, which starts
                    // another wait.
                    fullDeviceReset();
                }

                if (bLost != 0)
                {
                    return true;
                }
            }
            else
            {
                //Clear() the back buffer to the background colour
                D3DDevice.Clear(ClearFlags.Target, backgroundColor.ToArgb(), 1.0f, 0);
                //Begin the scene
                D3DDevice.BeginScene();

                // Set up 3D Camera
                {
                    // World and view are identity, so vertex positions are used as pixel
                    // positions.
                    dev.SetTransform(TransformState.World, Matrix.Identity);

                    // Maps x from 0 to width and y from 0 to height onto the screen, with y
                    // growing upward; this is why drawLine and addTriangle flip incoming y values.
                    dev.SetTransform(TransformState.Projection, Matrix.OrthoOffCenterLH(0.0f, viewportWidth, 0.0f, viewportHeight, -1.0f, 1.0f));
                    dev.SetTransform(TransformState.View, Matrix.Identity);
                }

                // Render rest of graphics!
                if (renderContent)
                {
                    if (renderCallback != null)
                    {
                        renderCallback();
                    }
    
                    // Only the line batch is flushed here. Triangles and quads queued by the
                    // callback need drawBufferedPolygons or drawSprites from within it.
                    renderLines();

                    // Each overlay is drawn only when it is enabled and its texture has been
                    // created.
                    bool drawDXOverlayTexture = (drawOverLayTexture && destTex != null);
                    bool drawDXPlaybackTexture = (drawPlaybackTexture && pbDestTex != null);

                    if (drawDXOverlayTexture || drawDXPlaybackTexture)
                    {
                        beginSprites();

                        // Draw overlay texture
                        if (drawDXOverlayTexture)
                        {
                            // Draws the overlay unscaled at the top left, using only the
                            // source-sized region of the 1024 × 1024 texture.
                            Draw2D(destTex, overlayRect, overlayRect.Size, new PointF(0, 0), ARGBColors.White);
                        }

                        if (drawDXPlaybackTexture)
                        {
                            Draw2D(pbDestTex, pbOverlayRect, pbOverlayRect.Size,
                                new PointF(pbLocation.X, pbLocation.Y),
                                ARGBColors.White);
                        }
                        endSprites();
                    }
                }

                //End the scene
                D3DDevice.EndScene();

                //Present() the back buffer
                try
                {
                    D3DDevice.Present();
                }
                catch (Exception)
                {
                    // Failed to present, that's okay for now.
                }

            }
            return true;
        }


        /// <summary>
        /// Copies the whole line array into the vertex buffer, then draws lineNo lines from its
        /// start with no texture bound.
        /// </summary>
        public void renderLines()
        {
            if (lineNo > 0)
            {
                DataStream ds = m_vbLineBuffer.Lock(0, 0, LockFlags.None);
                ds.WriteRange<CustomVertex.PositionColored>(mb_lineVertices);
                m_vbLineBuffer.Unlock();

                D3DDevice.SetTexture(0, null);
                D3DDevice.SetStreamSource(0, m_vbLineBuffer, 0, CustomVertex.PositionColored.SizeInBytes);
                D3DDevice.VertexFormat = CustomVertex.PositionColored.Format;
                D3DDevice.DrawPrimitives(PrimitiveType.LineList, 0, lineNo);
                lineNo = 0;
            }
        }

        /// <summary>
        /// Call before rendering (2D) sprites with drawSprites() or Draw2D().
        /// </summary>
        public void beginSprites()
        {
            // Starts a Direct3D sprite batch once; nested calls do nothing. Multisampling is
            // switched off for the batch. The sampler is set after Begin, to point filtering
            // without mipmaps or to linear filtering, as chosen by setSpriteSamplerStateNone.
            if (!m_inSprites)
            {
                dev.SetRenderState(RenderState.MultisampleAntialias, false);

                m_inSprites = true;
                
                DXSprite.Begin(SpriteFlags.AlphaBlend);

                if (m_spriteSamplerState_None)
                {
                    dev.SetSamplerState(0, SamplerState.MipFilter, TextureFilter.None);
                    dev.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.Point);
                    dev.SetSamplerState(0, SamplerState.MagFilter, TextureFilter.Point);
                    dev.SetSamplerState(0, SamplerState.MaxAnisotropy, int.MaxValue);
                    dev.SetSamplerState(0, SamplerState.MipMapLodBias, 0);
                }
                else
                {
                    dev.SetSamplerState(0, SamplerState.MipFilter, TextureFilter.Linear);
                    dev.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.Linear);
                    dev.SetSamplerState(0, SamplerState.MagFilter, TextureFilter.Linear);
                    dev.SetSamplerState(0, SamplerState.MaxAnisotropy, int.MaxValue);
                    dev.SetSamplerState(0, SamplerState.MaxMipLevel, int.MaxValue);
                    dev.SetSamplerState(0, SamplerState.MipMapLodBias, 0);
                    dev.SetSamplerState(0, SamplerState.MaxMipLevel, 0);
                }
            }
        }

        /// <summary>
        /// A change made while a batch is open ends and restarts the batch so the new filter takes
        /// effect.
        /// </summary>
        public void setSpriteSamplerStateNone(bool none)
        {
            if (m_spriteSamplerState_None != none)
            {
                m_spriteSamplerState_None = none;

                if (m_inSprites)
                {
                    endSprites();
                    beginSprites();
                }
            }
        }

        /// <summary>
        /// Call when all sprites have been rendered with drawSprites() or Draw2D().
        /// </summary>
        public void endSprites()
        {
            if (m_inSprites)
            {
                m_inSprites = false;
                DXSprite.End();
                // Restores the multisampling that beginSprites switched off.
                dev.SetRenderState(RenderState.MultisampleAntialias, true);
            }
        }

        /// <summary>
        /// Quad q uses vertices 4q to 4q+3 as triangles (4q, 4q+1, 4q+2) and (4q, 4q+2, 4q+3); quad
        /// 2 gets 8, 9, 10, 8, 10, 11.
        /// </summary>
        public void setup_IndexValues()
        {
            //Since we are using Quads, we need 6 values per quad to index (2 triangles)
            //Index values will look like this
            //width*6, width*6+1, width*6+2, width*6, width*6+2, width*6+3

            Int16 index_loop = 0;
            Int16 vertex_loop = 0;

            while (index_loop < NUM_TRIANGLES)
            {
                mb_indexvalues[(index_loop * 6) + 0] = vertex_loop;
                mb_indexvalues[(index_loop * 6) + 1] = (Int16)(1 + vertex_loop);
                mb_indexvalues[(index_loop * 6) + 2] = (Int16)(2 + vertex_loop);
                mb_indexvalues[(index_loop * 6) + 3] = vertex_loop;
                mb_indexvalues[(index_loop * 6) + 4] = (Int16)(2 + vertex_loop);
                mb_indexvalues[(index_loop * 6) + 5] = (Int16)(3 + vertex_loop);

                index_loop++;
                vertex_loop = (Int16)(vertex_loop + 4);
            }
        }






        /// <summary>
        /// Add Sprites to the internal list of sprites to be drawn next. Textures are sorted to reduce state changes. 
        /// To draw the list of internal sprites call drawSprites().
        /// </summary>
        public void addSprite(int textID, System.Drawing.Rectangle sourceRect, System.Drawing.SizeF size, System.Drawing.PointF dest)
        {
            // Call the sprites if the texture has altered or this will surpass the buffer next sprite number
            if (spriteNo != 0 && m_lastSpriteTextureID != textID)
            {
                // A texture change flushes the batch so each draw call binds a single texture.
                drawSprites();
            }
            else if (spriteNo >= NUM_TRIANGLES)
            {
                // A full batch of 1000 quads is flushed before the next quad is added.
                drawSprites();
            }

            // Get information about sprite texture.
            ImageInformation ii = getImageInfo(textID);
            // The texture size turns pixel rectangles into coordinates from 0 to 1.
            double width = ii.Width;
            double height = ii.Height;

            m_lastSpriteTextureID = textID;

            // A 256-pixel-wide texture with a source rectangle from x 64 to 96 gives u from 0.25
            // to 0.375.
            float sourceTL = (float)(sourceRect.Left / width);
            float sourceTR = (float)(sourceRect.Right / width);
            float sourceTT;
            float sourceTB;

            sourceTT = (float)(sourceRect.Top / height);
            sourceTB = (float)(sourceRect.Bottom / height);

            // Corners go in the order (x, y), (x, y + h), (x + w, y + h), (x + w, y), matching the
            // index pattern. y is not flipped here, unlike in drawLine and addTriangle.
            mb_quadVertices[spriteNo * 4].Position.X = dest.X;
            mb_quadVertices[spriteNo * 4].Position.Y = dest.Y;

            mb_quadVertices[spriteNo * 4 + 1].Position.X = dest.X;
            mb_quadVertices[spriteNo * 4 + 1].Position.Y = dest.Y + size.Height;

            mb_quadVertices[spriteNo * 4 + 2].Position.X = dest.X + size.Width;
            mb_quadVertices[spriteNo * 4 + 2].Position.Y = dest.Y + size.Height;

            mb_quadVertices[spriteNo * 4 + 3].Position.X = dest.X + size.Width;
            mb_quadVertices[spriteNo * 4 + 3].Position.Y = dest.Y;

            mb_quadVertices[spriteNo * 4].Tu = sourceTL;
            mb_quadVertices[spriteNo * 4].Tv = sourceTT;

            mb_quadVertices[spriteNo * 4 + 1].Tu = sourceTL;
            mb_quadVertices[spriteNo * 4 + 1].Tv = sourceTB;

            mb_quadVertices[spriteNo * 4 + 2].Tu = sourceTR;
            mb_quadVertices[spriteNo * 4 + 2].Tv = sourceTB;

            mb_quadVertices[spriteNo * 4 + 3].Tu = sourceTR;
            mb_quadVertices[spriteNo * 4 + 3].Tv = sourceTT;

            spriteNo++;
        }



        /// <summary>
        /// Once sprites are added with addSprite(), call this function to draw them. This should only be called once per frame.
        /// </summary>
        public void drawSprites()
        {
            // Uploads all quad vertices and indices, binds the texture of the last quad id and
            // draws spriteNo × 2 triangles over spriteNo × 4 vertices. addSprite calls it whenever
            // the batch must break.
            if (spriteNo > 0)
            {
                DataStream ds = m_vbQuadBuffer.Lock(0, 0, LockFlags.None);
                ds.WriteRange<CustomVertex.PositionTextured>(mb_quadVertices);
                m_vbQuadBuffer.Unlock();

                ds = m_vbIndexedQuadBuffer.Lock(0, 0, LockFlags.None);
                ds.WriteRange<Int16>(mb_indexvalues);
                m_vbIndexedQuadBuffer.Unlock();

                dev.SetTexture(0, getTexture(m_lastSpriteTextureID));
                dev.SetStreamSource(0, m_vbQuadBuffer, 0, CustomVertex.PositionTextured.SizeInBytes);
                dev.VertexFormat = CustomVertex.PositionTextured.Format;
                dev.Indices = m_vbIndexedQuadBuffer;
                dev.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, spriteNo * 4, 0, spriteNo * 2);
                spriteNo = 0;
            }
        }

        //Draws rotated textures - Rescales from original size to new size as specified
        public void Draw2D(Texture tex, System.Drawing.Rectangle srcRect, SizeF size, PointF rotationalCenter, float rotateAngle, PointF renderPos, System.Drawing.Color color)
        {
            // Draws part of a texture through the open sprite batch, so calls belong between
            // beginSprites and endSprites. rotateAngle is passed to Matrix.RotationZ and so is in
            // radians.
            Vector3 position = new Vector3(renderPos.X, renderPos.Y, 0f);
            Vector3 rotationCenter = new Vector3(0 - rotationalCenter.X, 0 - rotationalCenter.Y, 0);

            // Weird scaling thing, this means that changeable texture size doesn't require own image.
            float scaleX = size.Width / srcRect.Width;
            float scaleY = size.Height / srcRect.Height;

            // Row-vector order: move the rotation center to the origin, rotate, scale by size /
            // srcRect, then move to renderPos. A 64-pixel source drawn at size 128 scales by 2.
            DXSprite.Transform = Matrix.Translation(rotationCenter) * Matrix.RotationZ(rotateAngle) * Matrix.Scaling(scaleX, scaleY, 0) * Matrix.Translation(position);
            DXSprite.Draw(tex, srcRect, new SlimDX.Color4(color));
            // Reset so later sprite draws are not affected.
            DXSprite.Transform = Matrix.Identity;
        }

        //Draws textures - Rescales from original size to new size as specified
        public void Draw2D(Texture tex, System.Drawing.Rectangle srcRect, System.Drawing.SizeF size, System.Drawing.PointF renderPos, System.Drawing.Color color)
        {
            // Unrotated form: scale by size / srcRect, then move to renderPos.
            Vector3 position = new Vector3(renderPos.X, renderPos.Y, 0f);
            Vector3 rotationCenter = new Vector3(0, 0, 0);

            // Weird scaling thing, this means that changeable texture size doesn't require own image.
            float scaleX = size.Width / srcRect.Width;
            float scaleY = size.Height / srcRect.Height;

            DXSprite.Transform = Matrix.Scaling(scaleX, scaleY, 0) * Matrix.Translation(position);
            DXSprite.Draw(tex, srcRect, new SlimDX.Color4(color));
            DXSprite.Transform = Matrix.Identity;
        }

        #endregion

        #region polys

        /// <summary>
        /// Drops any queued triangles without drawing them.
        /// </summary>
        public void startPoly()
        {
            polyNo = 0;
        }

        public void addTriangle(System.Drawing.Color col, float x1, float y1, float x2, float y2, float x3, float y3)
        {
            addTriangle(col, x1, y1, x2, y2, x3, y3, 0);
        }
        /// <summary>
        /// Queues a flat-colored triangle, flushing first when 1000 are pending. Each y is flipped
        /// to the bottom-up projection, so y = 0 becomes viewportHeight.
        /// </summary>
        public void addTriangle(System.Drawing.Color col, float x1, float y1, float x2, float y2, float x3, float y3, int yOffset)
        {
            if (polyNo == NUM_TRIANGLES)
            {
                drawBufferedPolygons();
            }


            try
            {
                mb_polyVertices[(polyNo * 3)].Position.X = x1;
                mb_polyVertices[(polyNo * 3)].Position.Y = (viewportHeight - y1);
                mb_polyVertices[(polyNo * 3) + 1].Position.X = x2;
                mb_polyVertices[(polyNo * 3) + 1].Position.Y = (viewportHeight - y2);
                mb_polyVertices[(polyNo * 3) + 2].Position.X = x3;
                mb_polyVertices[(polyNo * 3) + 2].Position.Y = (viewportHeight - y3);

                mb_polyVertices[(polyNo * 3)].Color = col.ToArgb();
                mb_polyVertices[(polyNo * 3) + 1].Color = col.ToArgb();
                mb_polyVertices[(polyNo * 3) + 2].Color = col.ToArgb();

                polyNo = polyNo + 1;
            }
            catch (System.Exception)
            {
            }
        }

        public void addTriangle(System.Drawing.Color col1, System.Drawing.Color col2, System.Drawing.Color col3, float x1, float y1, float x2, float y2, float x3, float y3)
        {
            addTriangle(col1, col2, col3, x1, y1, x2, y2, x3, y3, 0);
        }
        /// <summary>
        /// Same as the flat version but with one color per corner, which Direct3D blends across the
        /// face.
        /// </summary>
        public void addTriangle(System.Drawing.Color col1, System.Drawing.Color col2, System.Drawing.Color col3, float x1, float y1, float x2, float y2, float x3, float y3, int yoffset)
        {
            if (polyNo == NUM_TRIANGLES)
            {
                drawBufferedPolygons();
            }
            try
            {
                mb_polyVertices[(polyNo * 3)].Position.X = x1;
                mb_polyVertices[(polyNo * 3)].Position.Y = (viewportHeight - y1);
                mb_polyVertices[(polyNo * 3) + 1].Position.X = x2;
                mb_polyVertices[(polyNo * 3) + 1].Position.Y = (viewportHeight - y2);
                mb_polyVertices[(polyNo * 3) + 2].Position.X = x3;
                mb_polyVertices[(polyNo * 3) + 2].Position.Y = (viewportHeight - y3);

                mb_polyVertices[(polyNo * 3)].Color = col1.ToArgb();
                mb_polyVertices[(polyNo * 3) + 1].Color = col2.ToArgb();
                mb_polyVertices[(polyNo * 3) + 2].Color = col3.ToArgb();

                polyNo = polyNo + 1;
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Copies the whole triangle array, draws polyNo untextured triangles and empties the
        /// batch.
        /// </summary>
        public void drawBufferedPolygons()
        {
            if (polyNo > 0)
            {
                DataStream ds = m_vbPolyBuffer.Lock(0, 0, LockFlags.None);
                ds.WriteRange<CustomVertex.PositionColored>(mb_polyVertices);
                m_vbPolyBuffer.Unlock();

                D3DDevice.SetTexture(0, null);
                D3DDevice.SetStreamSource(0, m_vbPolyBuffer, 0, CustomVertex.PositionColored.SizeInBytes);
                D3DDevice.VertexFormat = CustomVertex.PositionColored.Format;
                D3DDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, polyNo);
                polyNo = 0;
            }
        }

        #endregion


        /// <summary>
        /// fontID 0 and 1 select the two fonts; any other id, or a font not yet created, gives an
        /// empty rectangle.
        /// </summary>
        public System.Drawing.Rectangle getTextSize(String text, int fontID)
        {
            if (fontID == 0 && font != null)
            {
                return font.getTextSize(text);
            }
            if (fontID == 1 && font2 != null)
            {
                return font2.getTextSize(text);
            }

            // Error.
            return new System.Drawing.Rectangle();
        }

        public void drawText(String text, float x, float y, System.Drawing.Color col, bool centered, int fontID, bool bordered, bool preAdjustedForRetina)
        {
            // While caching is on, calls are recorded instead of drawn, to be replayed by
            // drawCachedText.
            if (cachingText)
            {
                CachedTextData ctd = new CachedTextData();
                ctd.text = text;
                ctd.x = x;
                ctd.y = y;
                ctd.col = col;
                ctd.centered = centered;
                ctd.bordered = bordered;
                ctd.font = fontID;
                ctd.preAdjustedForRetina = preAdjustedForRetina;

                cachedText.Add(ctd);
                return;
            }

            // Without caching, the text goes straight to the chosen font; a missing font or
            // unknown id draws nothing.
            if (fontID == 0 && font != null)
            {
                font.drawText(text, x, y, col, centered);
            }
            if (fontID == 1 && font2 != null)
            {
                font2.drawText(text, x, y, col, centered);
            }
        }

        List<CachedTextData> cachedText = new List<CachedTextData>();

        bool cachingText = false;
        public void clearTextCache()
        {
            cachedText.Clear();
        }
        public void startTextCaching()
        {
            cachingText = true;
        }
        /// <summary>
        /// Turns caching off before replaying so the replayed calls draw instead of recording
        /// again. The list is kept; clearTextCache empties it.
        /// </summary>
        public void drawCachedText()
        {
            cachingText = false;
            foreach (CachedTextData ctd in cachedText)
            {
                drawText(ctd.text, ctd.x, ctd.y, ctd.col, ctd.centered, ctd.font, ctd.bordered, ctd.preAdjustedForRetina);
            }
        }

        /// <summary>
        /// One recorded drawText call.
        /// </summary>
        class CachedTextData
        {
            public String text = "";
            public float x;
            public float y;
            public System.Drawing.Color col = ARGBColors.White;
            public bool centered;
            public bool bordered;
            public bool preAdjustedForRetina;
            public int font;
        }


        #region publicUtils

        /// <summary>
        /// Reads the control's current outer size, unlike ViewportWidth, which holds the size last
        /// recorded by InitControl or resizeWindow.
        /// </summary>
        public int viewWidth()
        {
            return renderTarget.Width;
        }

        public int viewHeight()
        {
            return renderTarget.Height;
        }
        #endregion

        #region Private

        /// <summary>
        /// Checks to see if the device can be reset or has already been reset.
        /// </summary>
        int TestDeviceStatus()
        {
            // Maps the device state to 0 (usable) or 1 (not usable). DeviceNotReset also starts
            // the five-frame countdown if none is running. A lost device that cannot be reset yet
            // only returns 1 and is checked again next frame.
            Result rc = dev.TestCooperativeLevel();
            if (rc == ResultCode.Success)
            {
                return 0;
            }
            else if (rc == ResultCode.DeviceNotReset)
            {
                if (pendingResetCount == 0)
                {
                    pendingResetCount = 5;
                }
                return 1;
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// Called when device is actually reset so we can reinitialize the device
        /// </summary>
        void OnDeviceReset(object sender, EventArgs e)
        {
            doDeviceReset();
        }
        /// <summary>
        /// Called when the device is about to be lost, before it is actually reset.
        /// We can set some variables so we don't try and reset the device a thousand 
        /// times before the device is actually reset.
        /// </summary>
        void OnDeviceLost(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Sets the latched click flag and the held flag for the pressed button, marks the window
        /// active and takes keyboard focus so key events reach the control.
        /// </summary>
        public void Viewport3D_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            { leftmousedown = true; leftClick = true; }
            if (e.Button == MouseButtons.Right)
            { rightClick = true; rightmousedown = true; }
            if (e.Button == MouseButtons.Middle)
            { middleClick = true; middlemousedown = true; }
            windowActive = true;
            mouseInControl = true;
            if (windowActive)
            {
                renderTarget.Focus();
            }
        }

        public void Viewport3D_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta > 0)
            {
                mouseForward = true;
            }
            else if (e.Delta < 0)
            {
                mouseBackward = true;
            }
        }

        /// <summary>
        /// Releasing any button clears all three held flags.
        /// </summary>
        public void Viewport3D_MouseUp(object sender, MouseEventArgs e)
        {
            leftmousedown = false;
            rightmousedown = false;
            middlemousedown = false;
        }
        public void Viewport3D_MouseMove(object sender, MouseEventArgs e)
        {
            // Direction is measured against the previous event's position with a 4-pixel dead zone
            // and reversed signs: moving right from x 100 to 106 gives −1, and to 103 gives 0.
            if (e.X > currentMouseX + 4)
            {
                mouseXDirc = -1;
            }
            else if (e.X < currentMouseX - 4)
            {
                mouseXDirc = 1;
            }
            else
            {
                mouseXDirc = 0;
            }

            if (e.Y > currentMouseY + 4)
            {
                mouseYDirc = -1;
            }
            else if (e.Y < currentMouseY - 4)
            {
                mouseYDirc = 1;
            }
            else
            {
                mouseYDirc = 0;
            }
            currentMouseX = e.X;
            currentMouseY = e.Y;
        }
        public void Viewport3D_KeyPress(object sender, KeyPressEventArgs e)
        {
            currentKey = e.KeyChar;
        }
        private void Viewport3D_PreviewKeyPress(object sender, PreviewKeyDownEventArgs e)
        {
            // Keeps the last key code and modifier state; they persist until clearInput.
            keyCode = e.KeyValue;
            keyShifted = e.Shift;
            keyControlled = e.Control;
        }
        public void Viewport3D_MouseEnter(object sender, EventArgs e)
        {
            mouseInControl = true;
            if (windowActive)
            {
                renderTarget.Focus();
            }
        }

        public void Viewport3D_MouseLeave(object sender, EventArgs e)
        {
            mouseInControl = false;
        }

        /// <summary>
        /// Resets only the per-event latches; held buttons, position and direction are kept.
        /// </summary>
        public void clearInput()
        {
            leftClick = false;
            rightClick = false;
            middleClick = false;

            mouseForward = false;
            mouseBackward = false;

            currentKey = '\0';
            keyCode = 0;
            keyShifted = false;
            keyControlled = false;
        }

        #endregion

        #region Input

        /// <summary>
        /// Click, wheel and key fields stay set until clearInput; the mousedown fields follow the
        /// button state.
        /// </summary>
        public bool mousedown;

        public int currentMouseX;
        public int currentMouseY;

        public bool leftClick = false;
        public bool rightClick = false;
        public bool middleClick = false;
        public bool mouseInControl = false;

        public int mouseXDirc;
        public int mouseYDirc;

        public bool leftmousedown;
        public bool rightmousedown;
        public bool middlemousedown;

        public bool mouseForward;
        public bool mouseBackward;

        public char currentKey;

        public int keyCode;
        public bool keyShifted;
        public bool keyControlled;

        #endregion

        /// <summary>
        /// Rotates a vector about the origin by the negated angle, so positive degrees turn
        /// clockwise in a y-up frame; (1, 0) rotated by 90 becomes about (0, −1).
        /// </summary>
        public System.Drawing.PointF rotatePoint(System.Drawing.PointF point, int degrees)
        {

            double rads = degrees;
            // Convert to radians
            rads *= DEG2RAD;
            // Clockwise (negative anti-clockwise)
            rads = 0.0 - rads;

            double cosRads = Math.Cos(rads);
            double sinRads = Math.Sin(rads);

            double newX = point.X;
            double newY = point.Y;
            double prevX = newX;
            double prevY = newY;

            newX = prevX * cosRads - prevY * sinRads;
            newY = prevX * sinRads + prevY * cosRads;

            return new System.Drawing.PointF((float)newX, (float)newY);
        }

        /// <summary>
        /// Float-angle version of the integer rotation, used by the corner fans for fractional
        /// steps.
        /// </summary>
        public System.Drawing.PointF rotatePoint(System.Drawing.PointF point, float degrees)
        {

            double rads = degrees;
            // Convert to radians
            rads *= DEG2RAD;
            // Clockwise (negative anti-clockwise)
            rads = 0.0 - rads;

            double cosRads = Math.Cos(rads);
            double sinRads = Math.Sin(rads);

            double newX = point.X;
            double newY = point.Y;
            double prevX = newX;
            double prevY = newY;

            newX = prevX * cosRads - prevY * sinRads;
            newY = prevX * sinRads + prevY * cosRads;

            return new System.Drawing.PointF((float)newX, (float)newY);
        }

        /// <summary>
        /// true sets multiply blending, so the result is destination color × source color; false
        /// restores the alpha blending set by doDeviceReset. BlendOperation is left as Add in both
        /// cases.
        /// </summary>
        public void testBlending(bool state)
        {
            if (state)
            { // Multiply source colour by destination colour
                dev.SetRenderState(RenderState.DestinationBlend, Blend.Zero);
                dev.SetRenderState(RenderState.SourceBlend, Blend.DestinationColor);
                dev.SetRenderState(RenderState.BlendOperation, BlendOperation.Add);
            }
            else
            {
                dev.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
                dev.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
            }
        }

        /// <summary>
        /// Signature of the per-frame drawing callback that render invokes.
        /// </summary>
        public delegate void RenderCallback();
    }
}
