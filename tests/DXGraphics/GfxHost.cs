using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DXGraphics;
using SlimDX.Direct3D9;
using Xunit;

/// <summary>
/// A shown Form hosting a GraphicsMgr as a game sets it up (InitControl, Initialize, initFont), with
/// the form's protected event raisers opened so tests can send input through the form's events.
/// </summary>
public sealed class GfxHost : Form
{
    public readonly GraphicsMgr Gfx = new GraphicsMgr();
    public readonly TempAssets Assets = new TempAssets();

    public GfxHost()
    {
        ClientSize = new Size(400, 300);
        Show();
        Assert.Null(Gfx.InitControl(this));
        Gfx.Initialize();
        Gfx.initFont(new FontDesc { Family = "DejaVu Sans", Height = 14 }, null);
    }

    /// <summary>What the stand-in device was asked to draw so far.</summary>
    public List<string> Drawn { get { return Gfx.D3DDevice.Drawn; } }

    /// <summary>X and Y, rounded, of the first count vertices of the last vertex buffer drawn from.</summary>
    public Point[] LastVertices(int count)
    {
        VertexBuffer vb; int offset, stride;
        Gfx.D3DDevice.GetStreamSource(0, out vb, out offset, out stride);
        IntPtr data = vb.Lock(0, 0, LockFlags.None).DataPointer;
        float[] xy = new float[2];
        return Enumerable.Range(0, count).Select(i =>
        {
            Marshal.Copy(data + i * stride, xy, 0, 2);
            return Point.Round(new PointF(xy[0], xy[1]));
        }).ToArray();
    }

    /// <summary>
    /// A 320x16 sheet of 16 cells: cell i is (i * 20, 0) sized (i + 1) x 10, and cell 8 is tagged, so
    /// tag 1 counts from it. Returns the texture id from loadSprites.
    /// </summary>
    public int LoadSheet()
    {
        TempAssets.Filled(320, 16, Color.Green).Save(Assets.PathOf("units.png"));
        TextureAreaData[] cells = Enumerable.Range(0, 16).Select(i => TempAssets.Area(i == 8 ? "run" : "", i * 20, 0, i + 1, 10)).ToArray();
        File.WriteAllBytes(Assets.PathOf("units.uv"), TempAssets.UVXml(Assets.PathOf("units.png"), cells));
        return Gfx.loadSprites(Assets.PathOf("units.uv"));
    }

    public SpriteWrapper Sprite(int textureID, int cell)
    {
        SpriteWrapper sprite = new SpriteWrapper();
        sprite.Initialize(Gfx, textureID, cell);
        return sprite;
    }

    /// <summary>Writes data as a zlib stream (header, deflate, Adler-32), as .ddsx files are.</summary>
    public static void WriteZlib(string file, byte[] data)
    {
        using (FileStream fs = File.Create(file))
        {
            fs.WriteByte(0x78); fs.WriteByte(0x9C);
            using (DeflateStream deflate = new DeflateStream(fs, CompressionMode.Compress, true))
            {
                deflate.Write(data, 0, data.Length);
            }
            uint a = 1, b = 0;
            foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
            fs.Write(Enumerable.Reverse(BitConverter.GetBytes((b << 16) | a)).ToArray(), 0, 4);
        }
    }

    /// <summary>A DDS file's 128-byte header for the given size, with no pixels.</summary>
    public static byte[] DdsHeader(int width, int height)
    {
        byte[] dds = new byte[128];
        BitConverter.GetBytes(0x20534444).CopyTo(dds, 0);
        BitConverter.GetBytes(124).CopyTo(dds, 4);
        BitConverter.GetBytes(height).CopyTo(dds, 12);
        BitConverter.GetBytes(width).CopyTo(dds, 16);
        return dds;
    }

    public void RaiseMouseDown(MouseButtons button) { OnMouseDown(new MouseEventArgs(button, 1, 0, 0, 0)); }
    public void RaiseMouseUp(MouseButtons button) { OnMouseUp(new MouseEventArgs(button, 1, 0, 0, 0)); }
    public void RaiseMouseMove(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0)); }
    public void RaiseMouseWheel(int delta) { OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta)); }
    public void RaiseMouseLeave() { OnMouseLeave(EventArgs.Empty); }
    public void RaisePreviewKeyDown(Keys keys) { OnPreviewKeyDown(new PreviewKeyDownEventArgs(keys)); }
    public void RaiseKeyPress(char key) { OnKeyPress(new KeyPressEventArgs(key)); }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (Gfx.D3DDevice != null)
            {
                Gfx.closeDevice();
            }
            Gfx.Dispose();
            Assets.Dispose();
        }
        base.Dispose(disposing);
    }
}
