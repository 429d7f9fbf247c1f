/*
 * Tests SpriteWrapper on a sixteen-cell sheet: animation over time, facing, scale modes, the
 * layered render list with Y-sorted children, attached text, on-screen clamping and tile cropping.
 * The asserted rectangles show that cell n sits at x 20n and is n+1 pixels wide and 10 high. A
 * last class checks DXTimer and SnowParticle.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using DXGraphics;
using SlimDX;
using Xunit;

[Collection("DXGraphics")]
public class SpriteWrapperTests : IDisposable
{
    readonly GfxHost host = new GfxHost();
    readonly GraphicsMgr gfx;
    readonly int sheet;

    public SpriteWrapperTests()
    {
        gfx = host.Gfx;
        gfx.loadTextureFromBitmap(TempAssets.Filled(1, 1, Color.Black)); // so the sheet's id can be packed with a tag
        sheet = host.LoadSheet();
    }

    public void Dispose()
    {
        host.Dispose();
    }

    static int Cell(SpriteWrapper sprite)
    {
        // Cells are 20 pixels apart, so the source x gives the cell index.
        return sprite.SourceRectangle.X / 20;
    }

    [Fact]
    public void AnimationStepsThroughCellsOverTimeWithStrideFacingAndAnimArray()
    {
        SpriteWrapper walker = host.Sprite(sheet, 0);
        walker.initDirectionality(2, 0);
        walker.Facing = 1;
        walker.initAnim(2, 3, 4, 300);
        SpriteWrapper runner = host.Sprite(sheet * 10000 + 1, 0);
        runner.initAnim(new short[] { 5, 1, 3 }, 300);
        SpriteWrapper once = host.Sprite(sheet, 0);
        once.initAnim(0, 1, 1, 300);

        walker.Update();
        runner.Update();
        // walker starts at 2 + 0 * 4 + facing 1 = 3, and runner at entry 5 of its array.
        Assert.Equal(new[] { 3, 13 }, new[] { Cell(walker), Cell(runner) });
        Assert.False(once.isAnimFinished());

        Thread.Sleep(450);
        walker.Update();
        runner.Update();

        // Step 1: walker 2 + 1 * 4 + facing 1; runner the tagged cell 8 plus entry 1.
        Assert.Equal(new[] { 7, 9 }, new[] { Cell(walker), Cell(runner) });
        // The size follows the new cell: cell 7 is 8 wide.
        Assert.Equal(new SizeF(8, 10), walker.Size);
        Assert.True(once.isAnimFinished());
        Assert.False(walker.isAnimFinished());
    }

    [Fact]
    public void FacingOffsetsTheCellWithinTheStrideEitherWayRound()
    {
        SpriteWrapper s = host.Sprite(sheet, 0);
        // The long interval keeps each fresh animation on its first step.
        Func<int, int, int> cellAt = (baseFrame, stride) => { s.initAnim(baseFrame, 4, stride, 100000); s.Update(); return Cell(s); };

        s.initDirectionality(8, 1, true);
        s.Facing = 2;
        Assert.Equal(7, cellAt(0, 8));
        s.initDirectionality(8, 1);
        s.Facing = 2;
        // Without reversal the cell is base 0 + offset 1 + facing 2 = 3.
        Assert.Equal(3, cellAt(0, 8));
        // 14 + 1 + 2 = 17 is past the last cell, 15.
        Assert.Equal(0, cellAt(14, 8));  // past the sheet's end
        s.Facing = 5;
        Assert.Equal(1, cellAt(0, 2));   // a facing beyond the stride is reset
        s.setFacing(new PointF(0, 0), new PointF(10, 0));
        s.Update();
        // Pointing right is facing 2 of 8, so the cell is again 0 + 1 + 2.
        Assert.Equal(3, Cell(s));

        s.SpriteNo = 4;
        s.Update();
        Assert.False(s.isAnimated);
        // Setting SpriteNo stops the animation and shows that cell directly.
        Assert.Equal(4, Cell(s));
    }

    [Fact]
    public void GetFacingSplitsTheCompassIntoClockwiseSectorsFromUp()
    {
        PointF o = new PointF(50, 50);
        PointF[] targets = { new PointF(50, 0), new PointF(100, 0), new PointF(100, 50), new PointF(50, 100), new PointF(0, 50), new PointF(0, 0) };

        // Up, with y decreasing, is sector 0, and sectors count clockwise: right is 2, down 4,
        // left 6.
        Assert.Equal(new[] { 0, 1, 2, 4, 6, 7 }, targets.Select(t => SpriteWrapper.getFacing(o, t, 8)));
        Assert.Equal(0, SpriteWrapper.getFacing(o, o, 8));
        Assert.Equal(0, SpriteWrapper.getFacing(o, new PointF(100, 50), 1));
        // Without a count, getFacing returns the angle in degrees.
        Assert.Equal(135f, SpriteWrapper.getFacing(o, new PointF(100, 100)), 3);
    }

    [Fact]
    public void ScaleModesFollowTheCellKeepASetSizeOrMultiplyTheCellAndCentre()
    {
        SpriteWrapper s = host.Sprite(sheet, 3);
        Assert.Equal(new SizeF(4, 10), s.Size);
        s.Center = new PointF(2, 5);
        s.Scale = 2;
        s.PosX = 100;
        s.PosY = 100;
        s.Update();
        s.Draw();
        Assert.Equal(new SizeF(8, 20), s.Size);
        // The centre is scaled too: 100 - 2*2 = 96 and 100 - 5*2 = 90.
        Assert.Equal(new[] { "Sprite 60,0,4,10 at 96,90" }, host.Drawn);

        s.initAnim(5, 1, 1, 100000);
        s.Update();
        // Scale follows the cell: cell 5 is 6x10, doubled to 12x20.
        Assert.Equal(new SizeF(12, 20), s.Size);
        s.Size = new SizeF(30, 30);
        s.changeBaseFrame(6);
        s.Update();
        // An explicit Size holds across changes of the base frame.
        Assert.Equal(new SizeF(30, 30), s.Size);
        s.defaultScaling();
        // defaultScaling returns to cell 6 unscaled.
        Assert.Equal(new SizeF(7, 10), s.Size);
    }

    [Fact]
    public void TheRenderListDrawsLayersInOrderAndChildrenByY()
    {
        SpriteWrapper panel = host.Sprite(sheet, 0);
        panel.Layer = 1;
        panel.PosX = 100;
        panel.PosY = 50;
        SpriteWrapper top = host.Sprite(sheet, 5);
        top.Layer = 3;
        foreach (int[] cellAndY in new[] { new[] { 1, 30 }, new[] { 2, 10 }, new[] { 3, 20 }, new[] { 4, 0 } })
        {
            SpriteWrapper child = host.Sprite(sheet, cellAndY[0]);
            child.PosY = cellAndY[1];
            child.Visible = cellAndY[0] != 4;
            panel.AddChild(child);
        }
        gfx.initRenderCallback(() =>
        {
            top.AddToRenderList();
            panel.Update();
            panel.preYSortChildren();
            panel.AddToRenderList();
            gfx.beginSprites();
            gfx.RenderList.drawLayers();
            gfx.endSprites();
        });

        gfx.render(true);
        gfx.RenderList.drawLayers();

        // The panel on layer 1 draws first, then its visible children by y (10, 20, 30) offset
        // from the panel. top on layer 3 draws last, though it was queued first. The second
        // drawLayers adds nothing, so drawing empties the list.
        Assert.Equal(new[] { "Sprite 0,0,1,10 at 100,50", "Sprite 40,0,3,10 at 100,60", "Sprite 60,0,4,10 at 100,70", "Sprite 20,0,2,10 at 100,80", "Sprite 100,0,6,10 at 0,0" }, host.Drawn);
    }

    [Fact]
    public void ChildrenDrawnWithTheirParentAreNotQueuedOnTheirOwnLayer()
    {
        SpriteWrapper panel = host.Sprite(sheet, 0);
        panel.Layer = 1;
        panel.AddChild(host.Sprite(sheet, 1));
        SpriteWrapper other = host.Sprite(sheet, 2);
        other.Layer = 1;
        foreach (bool together in new[] { true, false })
        {
            panel.DrawChildrenWithParent = together;
            panel.Update();
            panel.AddToRenderList();
            other.AddToRenderList();
            gfx.RenderList.drawLayers();
        }

        // Field 1 of each record is the source x. Drawn with the parent, the child directly
        // follows the panel; otherwise it comes after other.
        Assert.Equal(new[] { 0, 20, 40, 0, 40, 20 }, host.Drawn.Select(d => int.Parse(d.Split(' ', ',')[1])));
    }

    [Fact]
    public void KeepVisibleTextIsClampedInsideTheRootSprite()
    {
        SpriteWrapper panel = host.Sprite(sheet, 15);
        panel.Size = new SizeF(120, 40);
        panel.PosX = 200;
        panel.PosY = 100;
        SpriteWrapper label = host.Sprite(sheet, 0);
        label.PosX = 100;
        label.PosY = 30;
        panel.AddChild(label);
        label.attachText("Hello", new Point(0, 0), Color.Yellow, false, true);
        panel.Update();
        Rectangle text = gfx.getTextSize("Hello", 0);

        label.Draw();
        label.moveText(-150, -60);
        label.Draw();
        label.changeTextAlpha(-255);
        label.Draw();

        string sprite = "Sprite 0,0,1,10 at 300,130";
        // The label sits at 300,130. Its text is drawn twice, one pixel apart. It is clamped so
        // its edges stay inside the panel (right 320, bottom 140), then moved back up to the
        // panel's corner at 200,100. At zero alpha it is not drawn.
        Assert.Equal(new[] { sprite, "Text Hello at " + (321 - text.Width) + "," + (141 - text.Height), "Text Hello at " + (320 - text.Width) + "," + (140 - text.Height),
            sprite, "Text Hello at 201,101", "Text Hello at 200,100", sprite }, host.Drawn);
    }

    [Fact]
    public void RootSpritesAreKeptOnScreenBoundedOrCentred()
    {
        int w = gfx.ViewportWidth, h = gfx.ViewportHeight;
        SpriteWrapper s = host.Sprite(sheet, 0);
        s.Size = new SizeF(50, 40);
        Func<Action, PointF> moved = act => { act(); s.fixup2DPos(); return new PointF(s.PosX, s.PosY); };

        s.PosX = -10;
        s.PosY = h;
        // keepBounded pulls (-10,h) to (0, h - 40).
        Assert.Equal(new PointF(0, h - 40), moved(s.keepBounded));
        // Centring gives ((w/2 - 50)/2, (h/2 - 40)/2).
        Assert.Equal(new PointF((w / 2 - 50) / 2f, (h / 2 - 40) / 2f), moved(() => s.centreSmallerSprite(2)));
        s.PosX = 5000;
        s.PosY = -500;
        // keepVisible leaves at least one pixel on screen: the width minus 1, and -40 + 1.
        Assert.Equal(new PointF(gfx.Width - 1, -39), moved(s.keepVisible));
        s.Size = new SizeF(w + 100, h + 100);
        s.PosX = 10;
        s.PosY = -500;
        // A sprite larger than the viewport is clamped so it still covers it: x up to 0, y down to
        // h - (h + 100).
        Assert.Equal(new PointF(0, -100), moved(s.keepBounded));
    }

    [Fact]
    public void WorldMapAndSmallTilesCropTheirCell()
    {
        SpriteWrapper map = host.Sprite(sheet, 15);
        SpriteWrapper small = host.Sprite(sheet, 15);
        SpriteWrapper mid = host.Sprite(sheet, 15);
        SpriteWrapper large = host.Sprite(sheet, 15);

        map.specialWorldMap();
        small.specialTileScaleAdjust(16, 16);
        mid.specialTileScaleAdjust(20, 20);
        large.specialTileScaleAdjust(30, 30);

        Assert.Equal(new Rectangle(304, 4, 8, 2), map.SourceRectangle);
        // Cell 15 is 300,0,16,10. The world map crops 4 pixels from each side. Tiles of 16 crop 2
        // and tiles of 20 crop 1, and both are drawn at 1.05 times their size; a 30 tile keeps the
        // whole cell.
        Assert.Equal(new[] { new Rectangle(302, 2, 12, 6), new Rectangle(301, 1, 14, 8), new Rectangle(300, 0, 16, 10) }, new[] { small, mid, large }.Select(t => t.SourceRectangle));
        Assert.Equal(new[] { new SizeF(16 * 1.05f, 16 * 1.05f), new SizeF(20 * 1.05f, 20 * 1.05f), new SizeF(30, 30) }, new[] { small, mid, large }.Select(t => t.Size));
    }
}

[Collection("DXGraphics")]
public class TimerAndSnowTests
{
    [Fact]
    public void DXTimerMeasuresFromTheLastReading()
    {
        DXTimer.Init();
        decimal start = DXTimer.GetCurrentMillisecondsDec();
        Thread.Sleep(60);

        double first = DXTimer.GetElapsedMilliseconds();
        double second = DXTimer.GetElapsedSeconds();

        Assert.InRange(first, 55, 5000);
        // Each reading restarts the measurement, so the reading right after comes out near zero.
        Assert.InRange(second, 0, 0.05);
        Assert.InRange((double)(DXTimer.GetCurrentMillisecondsLong() - start), 55, 5000);
    }

    [Fact]
    public void SnowSwaysAroundItsDriftingStartAndFallsAtLeastAtTheMinimumRate()
    {
        SnowParticle flake = SnowParticle.Create(new Vector3(10, 0, 0), 5, 0.25, Math.PI / 2, 1f);
        SnowParticle slow = SnowParticle.Create(new Vector3(10, 0, 0), 5, 0.25, 0, 0.5f);

        flake.update(50000, 2);
        slow.update(100001, 2);

        Assert.Equal(new[] { 17f, 0.6f, 11f, 1f }, new[] { flake.Position.X, flake.Position.Y, slow.Position.X, slow.Position.Y }.Select(v => (float)Math.Round(v, 4)));
        flake.update(50000, 0);
        // A second update with 0 moves the flake back to X 12, while Y still grows by 1.
        Assert.Equal(12f, flake.Position.X, 4);
        Assert.Equal(1.6f, flake.Position.Y, 4);
    }
}
