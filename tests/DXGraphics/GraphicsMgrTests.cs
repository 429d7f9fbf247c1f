/*
 * Drives GraphicsMgr through a GfxHost form that records each draw call as a string in host.Drawn,
 * so tests can assert the order and size of every batch. The tests cover rendering, resizing and
 * device resets, and texture ids from files, bitmaps and ddsx data, including ids packed with a
 * tag. They also cover line, triangle and sprite batching, thick polylines, text caching, input
 * flags raised by form events, and two math helpers. Each test gets a fresh host and disposes it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DXGraphics;
using Xunit;

[Collection("DXGraphics")]
public class GraphicsMgrTests : IDisposable
{
    readonly GfxHost host = new GfxHost();
    readonly GraphicsMgr gfx;

    public GraphicsMgrTests()
    {
        gfx = host.Gfx;
    }

    public void Dispose()
    {
        host.Dispose();
    }

    [Fact]
    public void AFormHostsTheDeviceAndEachRenderCallsTheCallbackThenFlushesItsLines()
    {
        Assert.Equal(host.Width, gfx.ViewportWidth);
        Assert.Equal(host.Height, gfx.D3DDevice.Viewport.Height);
        // Font 0 exists from the start, since it measures text before any initFont.
        Assert.NotEqual(0, gfx.getTextSize("Hello", 0).Width);
        int texture = gfx.loadTextureFromBitmap(TempAssets.Filled(2, 2, Color.Red));
        int calls = 0;
        // Drawn must still be empty inside the callback, so the line is only flushed after the
        // callback returns.
        gfx.initRenderCallback(() => { calls++; gfx.drawLine(Color.Red, 0, 0, 10, 10); Assert.Empty(host.Drawn); });

        Assert.True(gfx.render(true));
        Assert.True(gfx.render(false));

        // render(false) skips the callback, so only the first render counts.
        Assert.Equal(1, calls);
        Assert.Equal(new[] { "LineList 1" }, host.Drawn);
        gfx.closeDevice();
        Assert.Null(gfx.D3DDevice);
        // Closing the device also drops every texture.
        Assert.Null(gfx.getTexture(texture));
    }

    [Fact]
    public void AfterGrowingTheDeviceViewportFollowsWithTheResetAndDrawingWaitsForItOnTheFifthFrame()
    {
        int calls = 0;
        gfx.initRenderCallback(() => calls++);
        host.ClientSize = new Size(500, 350);

        gfx.resizeWindow();

        // The viewport width follows the new client size at once, while the device viewport only
        // catches up during the following frames.
        Assert.Equal(host.Width, gfx.ViewportWidth);
        for (int frame = 1; frame <= 5; frame++)
        {
            gfx.render(true);
        }
        Assert.Equal(host.Height, gfx.D3DDevice.Viewport.Height);
        // Five frames pass with no callback, and the sixth render calls it once.
        Assert.Equal(0, calls);
        gfx.render(true);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void FullDeviceResetBringsBackTheSpriteAndTheFirstFont()
    {
        Rectangle before = gfx.getTextSize("Hello", 0);
        gfx.initFont(new FontDesc { Family = "DejaVu Sans", Height = 40 }, null);

        gfx.fullDeviceReset();

        Assert.Equal(before, gfx.getTextSize("Hello", 0));
        // After the reset only the first font is recreated, so the font added by initFont measures
        // as an empty rectangle.
        Assert.Equal(new Rectangle(), gfx.getTextSize("Hello", 1));
        gfx.beginSprites();
        gfx.Draw2D(null, new Rectangle(0, 0, 4, 4), new SizeF(8, 8), new PointF(3, 5), Color.White);
        gfx.endSprites();
        // Sprite records give the source rectangle and the draw position; the scale does not
        // appear.
        Assert.Equal(new[] { "Sprite 0,0,4,4 at 3,5" }, host.Drawn);
    }

    [Fact]
    public void OverlayPaintedWithGdiIsDrawnOverTheFrameAfterTheCallbackLines()
    {
        gfx.initRenderCallback(() => gfx.drawLine(Color.Red, 0, 0, 10, 10));
        Graphics g = gfx.createDXOverlayTexture(new Size(64, 32));
        g.Clear(Color.Blue);
        gfx.renderDXOverlayTexture(g);

        gfx.render(true);

        // The overlay comes after the callback's lines, at full size and at the origin.
        Assert.Equal(new[] { "LineList 1", "Sprite 0,0,64,32 at 0,0" }, host.Drawn);
    }

    [Fact]
    public void TexturesLoadFromPngOrFromTheirCompressedDdsx()
    {
        TempAssets.Filled(6, 4, Color.Red).Save(host.Assets.PathOf("tree.png"));
        TempAssets.Filled(5, 5, Color.Red).Save(host.Assets.PathOf("rock.png"));
        GfxHost.WriteZlib(host.Assets.PathOf("rock.ddsx"), GfxHost.DdsHeader(32, 16));

        int tree = gfx.loadTexture(host.Assets.PathOf("tree.png"));
        int rock = gfx.loadTexture(host.Assets.PathOf("rock.png"));

        Assert.Equal(new Size(6, 4), InfoSize(tree));
        // rock.png also has a rock.ddsx beside it, and the 32x16 size shows the ddsx is read
        // instead of the 5x5 png.
        Assert.Equal(new Size(32, 16), InfoSize(rock));
        Assert.Equal(32, gfx.getTexture(rock).GetLevelDescription(0).Width);
        // Lookups go by file name alone and ignore case, so another folder and an upper-case name
        // return the same id.
        Assert.Equal(tree, gfx.loadTexture(Path.Combine("elsewhere", "TREE.png")));
    }

    [Fact]
    public void BitmapTexturesReplaceTheirIndexAndAllTexturesReloadFromTheirSources()
    {
        TempAssets.Filled(6, 4, Color.Red).Save(host.Assets.PathOf("tree.png"));
        GfxHost.WriteZlib(host.Assets.PathOf("rock.ddsx"), GfxHost.DdsHeader(32, 16));
        int bitmap = gfx.loadTextureFromBitmap(TempAssets.Filled(3, 3, Color.Red));
        int tree = gfx.loadTexture(host.Assets.PathOf("tree.png"));
        // Only rock.ddsx exists here, yet loading rock.png still succeeds.
        int rock = gfx.loadTexture(host.Assets.PathOf("rock.png"));

        Assert.Equal(bitmap, gfx.loadTextureFromBitmap(TempAssets.Filled(7, 2, Color.Red), bitmap));
        // Passing an existing id replaces that texture in place, while the unknown id 99 gets the
        // next free id instead.
        Assert.Equal(rock + 1, gfx.loadTextureFromBitmap(TempAssets.Filled(1, 1, Color.Red), 99));
        gfx.unloadTextures();
        Assert.Null(gfx.getTexture(tree));
        gfx.reloadGFX();

        // After unloading, reloadGFX rebuilds every texture from its source, including the
        // replacement bitmap that is 7 wide.
        Assert.Equal(new[] { 7, 6, 32, 1 }, new[] { bitmap, tree, rock, rock + 1 }.Select(id => gfx.getTexture(id).GetLevelDescription(0).Width));
        Assert.Equal(new Size(7, 2), InfoSize(bitmap));
    }

    [Fact]
    public void LoadSpritesReadsTheUVFileAndItsSheetOnce()
    {
        int sheet = host.LoadSheet();

        Assert.Equal(16, gfx.getSpriteLoader(sheet).GetNumSprites());
        Assert.Equal(new Size(320, 16), InfoSize(sheet));
        // A second load of the same UV file returns the id it already has.
        Assert.Equal(sheet, gfx.loadSprites(host.Assets.PathOf("units.uv")));
    }

    [Fact]
    public void PackedIdsCarryATagInTheirLowDigits()
    {
        gfx.loadTextureFromBitmap(TempAssets.Filled(3, 3, Color.Red));
        int sheet = host.LoadSheet();
        int tag = -1;

        // A packed id is id * 10000 + tag. The tag comes back through ref, and the sprite loader
        // is the same one as for the plain id.
        Assert.Same(gfx.getSpriteLoader(sheet), gfx.getSpriteLoader(sheet * 10000 + 1, ref tag));
        Assert.Equal(1, tag);
        Assert.Same(gfx.getTexture(sheet), gfx.getTexture(sheet * 10000 + 1));
        Assert.Equal(new Size(320, 16), InfoSize(sheet * 10000 + 1));
        // Id 0 gives no loader and a tag of 0.
        Assert.Null(gfx.getSpriteLoader(0, ref tag));
        Assert.Equal(0, tag);
        Assert.Null(gfx.getTexture(9));
        // Unknown ids give a null texture or an empty size.
        Assert.Equal(Size.Empty, InfoSize(-1));
    }

    /// <summary>
    /// Reads the width and height reported by getImageInfo for an id, which may be packed.
    /// </summary>
    Size InfoSize(int id)
    {
        return new Size(gfx.getImageInfo(id).Width, gfx.getImageInfo(id).Height);
    }

    [Fact]
    public void LineTriangleAndSpriteBatchesFlushWhenFullOrOnATextureChange()
    {
        int a = gfx.loadTextureFromBitmap(TempAssets.Filled(8, 8, Color.Red));
        int b = gfx.loadTextureFromBitmap(TempAssets.Filled(8, 8, Color.Red));
        // 1001 rounds fill each batch at 1000 items. Each sprite counts as two indexed primitives,
        // so 1000 sprites show as Indexed 2000.
        for (int i = 0; i <= 1000; i++)
        {
            gfx.drawLine(Color.Red, 0, 0, 1, 1);
            gfx.addTriangle(Color.Red, 0, 0, 1, 1, 0, 1);
            gfx.addSprite(a, new Rectangle(0, 0, 2, 2), new SizeF(2, 2), PointF.Empty);
        }
        // Switching to texture b flushes the one sprite left on texture a before b is queued.
        gfx.addSprite(b, new Rectangle(0, 0, 2, 2), new SizeF(2, 2), PointF.Empty);
        gfx.renderLines();
        gfx.drawBufferedPolygons();
        gfx.drawSprites();

        Assert.Equal(new[] { "LineList 1000", "TriangleList 1000", "Indexed 2000", "Indexed 2", "LineList 1", "TriangleList 1", "Indexed 2" }, host.Drawn);
        gfx.addTriangle(Color.Red, 0, 0, 1, 1, 0, 1);
        gfx.startPoly();
        // startPoly discards the buffered triangle, so nothing new is drawn.
        gfx.drawBufferedPolygons();
        Assert.Equal(7, host.Drawn.Count);
    }

    [Fact]
    public void ThickPolylineMergesStraightRunsAndRoundsItsCorner()
    {
        int h = gfx.ViewportHeight;
        gfx.startThickLine(Color.Red, 10);
        foreach (PointF p in new[] { new PointF(0, 100), new PointF(50, 100), new PointF(100, 100), new PointF(100, 150) })
        {
            gfx.addThickLinePoint(p);
        }

        gfx.drawThickLines(false);

        // Two segments of two triangles, and the corner: FastSqrt leaves it just under 90 degrees, so
        // five rounding steps of two triangles and two closing triangles.
        Assert.Equal(new[] { "TriangleList 16" }, host.Drawn);
        // The last triangle spans x 0 to 100 with no vertex at 50, which shows the collinear
        // points merged. Y is drawn as h minus y, and the ±5 is half of the width 10.
        Assert.Equal(new[] { new Point(100, h - 95), new Point(0, h - 105), new Point(0, h - 95) }, host.LastVertices(3));
    }

    [Theory]
    [InlineData(0, "TriangleList 5")]  // a shallow turn is bridged by one wedge
    [InlineData(3, "TriangleList 6")]  // with a radius the wedge needs two
    public void ShallowTurnsAreBridgedWithoutRounding(float radius, string drawn)
    {
        gfx.setThickLineRadius(radius);
        gfx.startThickLine(Color.Red, 10);
        gfx.addThickLinePoint(0, 100);
        gfx.addThickLinePoint(100, 100);
        gfx.addThickLinePoint(200, 110);

        gfx.drawThickLines(false);

        // The turn to (200,110) is about 5.7 degrees: two segments of two triangles each, plus the
        // wedge.
        Assert.Equal(new[] { drawn }, host.Drawn);
    }

    [Fact]
    public void ThickLineRulesForLoopsThinLinesShortListsAndCulling()
    {
        // The cull mode is read first, to prove that drawing thick lines restores it.
        int cull = gfx.D3DDevice.GetRenderState(SlimDX.Direct3D9.RenderState.CullMode);
        // A square drawn as a plain loop, then with its closing point repeating the first and its seam
        // mid-edge: both give the same four segments with four rounded corners.
        foreach (float[] xy in new[] { new float[] { 0, 0, 100, 0, 100, 100, 0, 100 }, new float[] { 50, 0, 100, 0, 100, 100, 0, 100, 0, 0, 50, 0 } })
        {
            gfx.startThickLine(Color.Red, 10);
            for (int i = 0; i < xy.Length; i += 2)
            {
                gfx.addThickLinePoint(xy[i], xy[i + 1]);
            }
            gfx.drawThickLines(true);
        }
        gfx.startThickLine(Color.Red, 2);
        gfx.addThickLinePoint(0, 0); gfx.addThickLinePoint(10, 0); gfx.addThickLinePoint(10, 10);
        gfx.drawThickLines(true);
        gfx.startThickLine(Color.Red, 10);
        gfx.addThickLinePoint(0, 0); gfx.addThickLinePoint(10, 0);
        gfx.drawThickLines(false);
        gfx.startThickLine(Color.Red, 10);
        gfx.addThickLinePoint(0, 0);
        gfx.drawThickLines(false);
        gfx.renderLines();

        // The width-2 loop goes to the line batch as three segments, including the closing one,
        // and shows only at renderLines. Two points give one segment of two triangles, and a
        // single point draws nothing.
        Assert.Equal(new[] { "TriangleList 58", "TriangleList 58", "TriangleList 2", "LineList 3" }, host.Drawn);
        Assert.Equal(cull, gfx.D3DDevice.GetRenderState(SlimDX.Direct3D9.RenderState.CullMode));
    }

    [Fact]
    public void CachedTextIsDrawnWhenReplayedUntilTheCacheIsCleared()
    {
        gfx.startTextCaching();
        gfx.drawText("later", 10, 20, Color.White, false, 0, false, false);
        // While caching, drawText only stores the text.
        Assert.Empty(host.Drawn);

        gfx.drawCachedText();
        // Replaying ends caching, so this text draws immediately, and the text for font 1 draws
        // nothing.
        gfx.drawText("now", 1, 2, Color.White, false, 0, false, false);
        gfx.drawText("none", 1, 2, Color.White, false, 1, false, false);
        gfx.drawCachedText();
        gfx.clearTextCache();
        gfx.drawCachedText();

        // The cache survives a replay and is emptied only by clearTextCache.
        Assert.Equal(new[] { "Text later at 10,20", "Text now at 1,2", "Text later at 10,20" }, host.Drawn);
    }

    [Fact]
    public void MouseAndKeyEventsOnTheFormSetTheInputFlagsUntilCleared()
    {
        host.RaiseMouseDown(MouseButtons.Left);
        host.RaiseMouseUp(MouseButtons.Left);
        host.RaiseMouseDown(MouseButtons.Right);
        host.RaiseMouseMove(100, 100);
        host.RaiseMouseMove(106, 97);
        host.RaiseMouseWheel(120);
        host.RaisePreviewKeyDown(Keys.A | Keys.Shift);
        host.RaiseKeyPress('a');

        // A down then up gives a click with the button released, while the right button stays
        // down.
        Assert.True(gfx.leftClick && !gfx.leftmousedown && gfx.rightClick && gfx.rightmousedown && gfx.mouseInControl);
        Assert.Equal(new[] { 106, 97, -1, 0 }, new[] { gfx.currentMouseX, gfx.currentMouseY, gfx.mouseXDirc, gfx.mouseYDirc });
        Assert.True(gfx.mouseForward && !gfx.mouseBackward);
        // keyCode drops the modifier bits, so Shift+A gives A, that is 65.
        Assert.Equal((int)Keys.A, gfx.keyCode);
        Assert.True(gfx.keyShifted && !gfx.keyControlled);
        Assert.Equal('a', gfx.currentKey);
        host.RaisePreviewKeyDown(Keys.C | Keys.Control);
        Assert.Equal(67, gfx.keyCode);
        // Each key down replaces both modifier flags, so Ctrl+C clears the shift flag.
        Assert.True(gfx.keyControlled && !gfx.keyShifted);

        gfx.clearInput();
        host.RaiseMouseLeave();

        Assert.False(gfx.leftClick || gfx.rightClick || gfx.mouseForward || gfx.keyShifted || gfx.keyControlled || gfx.mouseInControl);
        // clearInput resets clicks, wheel, modifiers and keys, but keeps the held right button;
        // MouseLeave clears mouseInControl.
        Assert.True(gfx.rightmousedown);
        Assert.Equal(0, gfx.keyCode);
        Assert.Equal('\0', gfx.currentKey);
    }

    [Theory]
    [InlineData(2500f, 50f)]
    [InlineData(0.04f, 0.2f)]
    [InlineData(1f, 1f)]
    [InlineData(-4f, 0f)]
    public void FastSqrtIsCloseToTheSquareRoot(float x, float root)
    {
        // Results must be within 0.1%, and for -4 the range collapses to exactly 0.
        Assert.InRange(gfx.FastSqrt(x), root * 0.999f, root * 1.001f);
    }

    [Fact]
    public void RotatePointTurnsClockwiseByDegrees()
    {
        PointF quarter = gfx.rotatePoint(new PointF(1, 0), 90);
        PointF back = gfx.rotatePoint(new PointF(3, 4), -90f);

        // (1,0) at 90 gives (0,-1), and (3,4) at -90 gives (-4,3): x' = x cos a + y sin a and y' =
        // -x sin a + y cos a.
        Assert.Equal(0, quarter.X, 4);
        Assert.Equal(-1, quarter.Y, 4);
        Assert.Equal(-4, back.X, 4);
        Assert.Equal(3, back.Y, 4);
    }
}
