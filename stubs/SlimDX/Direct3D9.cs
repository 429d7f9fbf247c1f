// Plain stand-in for SlimDX.Direct3D9 (the Direct3D 9 renderer is not rebuilt here): only the
// members the DXGraphics files call. The device draws and presents nothing, only noting each draw
// in a plain list (GetStreamSource gives back the buffer drawn from), and always answers Success,
// though it refuses a viewport past the back buffer as Direct3D does; buffers and textures hand
// out real memory of their size when locked; images and textures report the real size of the
// image they are made from.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace SlimDX.Direct3D9
{
    public class Direct3D
    {
        public AdapterInformation[] Adapters
        {
            // Always one adapter here, whereas SlimDX lists every adapter the system reports.
            get { return new AdapterInformation[] { new AdapterInformation() }; }
        }

        public AdapterDetails GetAdapterIdentifier(int adapter)
        {
            return new AdapterDetails();
        }

        public bool CheckDeviceMultisampleType(int adapter, DeviceType deviceType, Format format, bool windowed, MultisampleType multisampleType)
        {
            // Always true here; Direct3D answers from what the driver supports.
            return true;
        }

        public void Dispose() { }
    }

    public class AdapterInformation
    {
        public int Adapter { get { return 0; } }
        public DisplayMode CurrentDisplayMode { get { return new DisplayMode(); } }
    }

    public struct DisplayMode
    {
        public Format Format { get { return Format.X8R8G8B8; } }
    }

    public class AdapterDetails
    {
        public int VendorId { get { return 0; } }
        public string Description { get { return "Direct3D 9 stand-in"; } }
    }

    public class PresentParameters
    {
        public bool Windowed { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public int BackBufferCount { get; set; }
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public Format BackBufferFormat { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public PresentInterval PresentationInterval { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public MultisampleType Multisample { get; set; }
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;

        public Viewport(int x, int y, int width, int height)
        {
            X = x; Y = y; Width = width; Height = height;
        }
    }

    public class Device : IDisposable
    {
        private readonly Dictionary<RenderState, int> renderStates = new Dictionary<RenderState, int>();
        private VertexBuffer streamSource;
        private int streamStride;

        /// <summary>Not in SlimDX: a plain record of the draws received, one line each, for tests to read.</summary>
        public readonly List<string> Drawn = new List<string>();

        private Viewport viewport;
        private int backBufferWidth, backBufferHeight;

        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, PresentParameters presentParameters)
        {
            // No device is created, and the adapter, window and flags are ignored; only the
            // back-buffer size is kept, for the viewport check.
            Reset(presentParameters);
        }

        /// <summary>As in Direct3D, a viewport reaching past the back buffer is refused.</summary>
        public Viewport Viewport
        {
            get { return viewport; }
            set
            {
                if (value.X + value.Width > backBufferWidth || value.Y + value.Height > backBufferHeight)
                {
                    throw new InvalidOperationException("D3DERR_INVALIDCALL: viewport larger than the back buffer");
                }
                viewport = value;
            }
        }
        public VertexFormat VertexFormat { get; set; }
        public IndexBuffer Indices { get; set; }

        /// <summary>
        /// Always Success here, where Direct3D reports a lost device when one occurs.
        /// </summary>
        public Result TestCooperativeLevel() { return ResultCode.Success; }
        public Result Reset(PresentParameters presentParameters)
        {
            backBufferWidth = presentParameters.BackBufferWidth;
            backBufferHeight = presentParameters.BackBufferHeight;
            return ResultCode.Success;
        }

        public void SetRenderState<T>(RenderState state, T value) where T : struct
        {
            renderStates[state] = Convert.ToInt32(value);
        }

        /// <summary>
        /// A state never set reads 0 here, whereas Direct3D starts each render state at its own
        /// default, lighting on for one.
        /// </summary>
        public int GetRenderState(RenderState state)
        {
            int value;
            renderStates.TryGetValue(state, out value);
            return value;
        }

        /// <summary>
        /// Sampler states, transforms and textures are dropped here, not applied.
        /// </summary>
        public void SetSamplerState<T>(int sampler, SamplerState type, T value) where T : struct { }
        public void SetTransform(TransformState state, Matrix value) { }
        public void SetTexture(int sampler, Texture texture) { }
        public void SetStreamSource(int stream, VertexBuffer vertexBuffer, int offsetInBytes, int stride) { streamSource = vertexBuffer; streamStride = stride; }

        /// <summary>
        /// The stream number is ignored, and the offset is always 0, not the one given to
        /// SetStreamSource.
        /// </summary>
        public void GetStreamSource(int stream, out VertexBuffer vertexBuffer, out int offsetInBytes, out int stride)
        {
            vertexBuffer = streamSource; offsetInBytes = 0; stride = streamStride;
        }

        public void Clear(ClearFlags flags, int color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public Result Present() { return ResultCode.Success; }
        public void DrawPrimitives(PrimitiveType primitiveType, int startIndex, int primitiveCount) { Drawn.Add(primitiveType + " " + primitiveCount); }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertexIndex, int minimumVertexIndex, int numberOfVertices, int startIndex, int primitiveCount) { Drawn.Add("Indexed " + primitiveCount); }
        public void Dispose() { }
    }

    /// <summary>Holds the unmanaged memory that a lock hands out; Dispose frees it.</summary>
    public class Resource : IDisposable
    {
        private IntPtr memory = IntPtr.Zero;
        private readonly int size;

        protected Resource(int sizeInBytes)
        {
            size = sizeInBytes;
        }

        protected DataStream LockMemory(int offset, int lockSize)
        {
            if (memory == IntPtr.Zero)
            {
                memory = Marshal.AllocHGlobal(size);
            }
            return new DataStream(memory + offset, lockSize == 0 ? size - offset : lockSize);
        }

        public void Dispose()
        {
            if (memory != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(memory);
                memory = IntPtr.Zero;
            }
        }
    }

    public class VertexBuffer : Resource
    {
        public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool) : base(sizeInBytes)
        {
        }

        public DataStream Lock(int offset, int size, LockFlags flags) { return LockMemory(offset, size); }
        public void Unlock() { }
    }

    public class IndexBuffer : Resource
    {
        public IndexBuffer(Device device, int sizeInBytes, Usage usage, Pool pool, bool sixteenBit) : base(sizeInBytes)
        {
        }

        public DataStream Lock(int offset, int size, LockFlags flags) { return LockMemory(offset, size); }
        public void Unlock() { }
    }

    public struct SurfaceDescription
    {
        public int Width, Height;
    }

    /// <summary>A 32-bit texture: a lock hands out Width * Height * 4 bytes at a pitch of Width * 4.</summary>
    public class Texture : Resource
    {
        private readonly SurfaceDescription description;

        /// <summary>
        /// The level count, usage and format are ignored: every texture here has one level of 4
        /// bytes per pixel.
        /// </summary>
        public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool) : base(width * height * 4)
        {
            description.Width = width;
            description.Height = height;
        }

        public static Texture FromFile(Device device, string fileName, Usage usage, Pool pool)
        {
            ImageInformation info = ImageInformation.FromFile(fileName);
            // Only the image size is read; the pixels are never loaded into the texture, unlike
            // SlimDX.
            return new Texture(device, info.Width, info.Height, 1, usage, Format.A8R8G8B8, pool);
        }

        public static Texture FromStream(Device device, Stream stream, Usage usage, Pool pool)
        {
            ImageInformation info = ImageInformation.FromStream(stream);
            return new Texture(device, info.Width, info.Height, 1, usage, Format.A8R8G8B8, pool);
        }

        public SurfaceDescription GetLevelDescription(int level) { return description; }

        public DataRectangle LockRectangle(int level, LockFlags flags)
        {
            // The pitch is always Width * 4 here, while Direct3D may give a wider, padded pitch.
            return new DataRectangle(description.Width * 4, LockMemory(0, 0));
        }

        public void UnlockRectangle(int level) { }
    }

    public struct ImageInformation
    {
        public int Width, Height;

        public static ImageInformation FromFile(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                return FromStream(stream);
            }
        }

        /// <summary>Reads the size from a DDS header, or from any image System.Drawing reads.</summary>
        public static ImageInformation FromStream(Stream stream)
        {
            ImageInformation info = new ImageInformation();
            BinaryReader reader = new BinaryReader(stream);
            long start = stream.Position;
            if (reader.ReadInt32() == 0x20534444) // "DDS "
            {
                reader.ReadInt64();
                info.Height = reader.ReadInt32();
                info.Width = reader.ReadInt32();
                return info;
            }
            stream.Position = start;
            // Only DDS and images System.Drawing decodes are read here, so formats D3DX loads,
            // such as TGA, throw.
            using (Image image = Image.FromStream(stream))
            {
                info.Width = image.Width;
                info.Height = image.Height;
            }
            return info;
        }
    }

    public class Sprite : IDisposable
    {
        private readonly Device device;

        public Sprite(Device device) { this.device = device; }

        public Matrix Transform { get; set; }

        public void Begin(SpriteFlags flags) { }
        public void End() { }

        public void Draw(Texture texture, Rectangle sourceRect, Color4 color)
        {
            Rectangle r = sourceRect;
            device.Drawn.Add(FormattableString.Invariant($"Sprite {r.X},{r.Y},{r.Width},{r.Height} at {Transform.M41},{Transform.M42}"));
        }

        public void Dispose() { }
    }

    public struct FontDescription
    {
        public string FaceName;
        public FontQuality Quality;
        public int Height;
        public FontWeight Weight;
        public Precision OutputPrecision;
    }

    /// <summary>Draws nothing; measures text with a System.Drawing font of the same face, pixel height and weight.</summary>
    public class Font : IDisposable
    {
        private static readonly Graphics measure = Graphics.FromImage(new Bitmap(1, 1));
        private System.Drawing.Font font;
        private readonly Device device;

        public Font(Device device, int height, int width, FontWeight weight, int mipLevels, bool isItalic, CharacterSet characterSet, Precision precision, FontQuality quality, PitchAndFamily pitchAndFamily, string faceName)
        {
            this.device = device;
            // Width, mip levels, italics, character set, precision, quality and pitch are ignored,
            // and a weight is either bold (Bold and up) or regular.
            font = new System.Drawing.Font(faceName, height, weight >= FontWeight.Bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
        }

        public void PreloadCharacters(int first, int last) { }

        public Rectangle MeasureString(Sprite sprite, string text, DrawTextFormat format)
        {
            SizeF size;
            lock (measure)
            {
                size = measure.MeasureString(text, font);
            }
            return new Rectangle(0, 0, (int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
        }

        public int DrawString(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
        {
            // Only a record line is added; the format and color are ignored, and the height
            // returned is the GDI+ measured one.
            device.Drawn.Add("Text " + text + " at " + rect.X + "," + rect.Y);
            return MeasureString(sprite, text, format).Height;
        }

        public void Dispose()
        {
            font.Dispose();
        }
    }

    public enum DeviceType { Hardware = 1 }
    [Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20, Multithreaded = 0x4, FpuPreserve = 0x2 }
    public enum Format { X8R8G8B8 = 22, A8R8G8B8 = 21 }
    public enum MultisampleType { None = 0, TwoSamples = 2, FourSamples = 4 }
    public enum SwapEffect { Discard = 1 }
    public enum PresentInterval { Immediate = unchecked((int)0x80000000) }
    public enum Usage { None = 0, WriteOnly = 8 }
    public enum Pool { Default = 0, Managed = 1 }
    [Flags] public enum VertexFormat { Position = 0x2, PositionRhw = 0x4, Diffuse = 0x40, Texture1 = 0x100 }
    public enum LockFlags { None = 0 }
    public enum SpriteFlags { AlphaBlend = 0x10 }
    public enum RenderState { CullMode = 22, AlphaBlendEnable = 27, Lighting = 137, Ambient = 139, SourceBlend = 19, DestinationBlend = 20, MultisampleAntialias = 161, BlendOperation = 171 }
    public enum Blend { Zero = 1, SourceAlpha = 5, InverseSourceAlpha = 6, DestinationColor = 9 }
    public enum Cull { None = 1 }
    public enum BlendOperation { Add = 1 }
    public enum SamplerState { MagFilter = 5, MinFilter = 6, MipFilter = 7, MipMapLodBias = 8, MaxMipLevel = 9, MaxAnisotropy = 10 }
    public enum TextureFilter { None = 0, Point = 1, Linear = 2 }
    public enum ClearFlags { Target = 1 }
    public enum TransformState { View = 2, Projection = 3, World = 256 }
    public enum PrimitiveType { LineList = 2, TriangleList = 4 }
    public enum FontWeight { Light = 300, Normal = 400, Medium = 500, Semibold = 600, Bold = 700 }
    public enum FontQuality { ClearTypeNatural = 6 }
    public enum Precision { TrueType = 4 }
    public enum CharacterSet { Default = 1 }
    public enum PitchAndFamily { DontCare = 0 }
    [Flags] public enum DrawTextFormat { Left = 0, Center = 0x1, WordBreak = 0x10, ExpandTabs = 0x40, NoClip = 0x100 }
}
