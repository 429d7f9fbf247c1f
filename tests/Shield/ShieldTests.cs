/*
 * Checks how Shield turns its byte form into SVG text through getString and into bitmaps through
 * Render, and how ShieldPalette maps colour text back to ids. The bytes are built with Cat,
 * Charge, I16 and Plain. A shield can also be built from SVG text, and bytes too short to parse
 * render a black dummy shield.
 */
using System.Drawing;
using System.Text.RegularExpressions;
using Stronghold.ShieldClient;
using Xunit;
using static ShieldData;

[Collection("Shield")]
public class ShieldTests
{
    [Fact]
    public void ElementIdsAreNamedFromTheDataFileAndUnknownOnesAreBlank()
    {
        // These element ids give perpale, fess and canton groups, while id 99 has no name and
        // gives a blank group.
        string svg = new Shield(Cat(0, 0, 0, 0, 2, 2, 1, 0, 0, 0, 0, 0)).getString();
        Assert.Contains("<g id=\"perpale_", svg);
        Assert.Contains("<g id=\"fess_", svg);
        Assert.Contains("<g id=\"canton_", svg);

        Assert.Contains("<g id=\"blank_", new Shield(Cat(0, 0, 0, 0, 99, 0, 0, 0, 0, 0, 0, 0)).getString());
    }

    [Fact]
    public void ChargesAreScaledPlacedAndLeftOutAtZeroScale()
    {
        byte[] bytes = Cat(0, 0, 0, 0, 1, 0, 0, 2, 0,
            Charge(1, 10, 20, -1, 15, 9),
            Charge(2, 30, 40, 0, 0, 14),
            1, 0, 0, 0);

        string svg = new Shield(bytes).getString();

        // The first charge sits at (10, 20) and its 15 becomes scale 1.5; the second has scale 0,
        // so no lozenge appears.
        Assert.Contains("matrix(1,0,0,1,10,20) scale(1.5 1.5) rotate(0 398 439)", svg);
        Assert.Contains("fill=\"rgb(255,12,0)\"", svg);
        Assert.DoesNotContain("lozenge", svg);
    }

    [Fact]
    public void ExtendedFormReadsEachChargesRotation()
    {
        // The 255, where the previous test has 0, selects the extended form, in which two I16
        // values follow each charge.
        byte[] bytes = Cat(0, 0, 0, 0, 1, 0, 0, 2, 255,
            Charge(1, 0, 0, -1, 5, 9), I16(0), I16(45),
            Charge(2, 0, 0, -1, 5, 14), I16(-1), I16(-125),
            1, 0, 0, 0);

        string svg = new Shield(bytes).getString();

        Assert.Contains("scale(0.5 0.5) rotate(45 398 439)", svg);
        // The pair (-1, -125) comes out as a rotation of -12.5, and colour 14 comes out as
        // rgb(0,51,153).
        Assert.Contains("scale(0.5 0.5) rotate(-12.5 398 439)", svg);
        Assert.Contains("fill=\"rgb(0,51,153)\"", svg);
    }

    [Fact]
    public void ColoursFillTheShapesInDocumentOrder()
    {
        string both = new Shield(Cat(0, 0, 0, 0, 2, 0, 0, 0, 0, 2, 9, 14, 0, 0)).getString();
        string one = new Shield(Cat(0, 0, 0, 0, 2, 0, 0, 0, 0, 1, 14, 0, 0)).getString();

        Assert.Matches("rgb\\(255,12,0\\).*rgb\\(0,51,153\\)", both);
        // With one colour listed, only the first shape gets it, and the next rect keeps #000000.
        Assert.Matches("rgb\\(0,51,153\\)\" /><rect[^>]*fill=\"#000000\"", one);
    }

    [Fact]
    public void TrailingByteRecoloursTheBaseOnlyWhenInThePalette()
    {
        // Entry 9 recolours the base path to #ff0c00; 37 lies outside the palette, so the base
        // stays #000000.
        Assert.Contains("<path d=\"M20,20 H380 V240 Q380,420 200,420 Q20,420 20,240 Z\" fill=\"#ff0c00\"/>", new Shield(Plain(0, 0, 9)).getString());
        Assert.Contains("Z\" fill=\"#000000\"/>", new Shield(Plain(0, 0, 37)).getString());
    }

    [Fact]
    public void RenderKeysOutTheAreaOutsideTheShield()
    {
        // (50, 50) falls inside the shield and (1, 1) falls outside it, where the bitmap is left
        // transparent.
        Bitmap bitmap = new Shield(Plain(1, 9)).Render(100, 110, 400, 440);

        Assert.Equal(Color.FromArgb(255, 255, 12, 0), bitmap.GetPixel(50, 50));
        Assert.Equal(0, bitmap.GetPixel(1, 1).A);

        Bitmap whole = new Shield(Plain(1, 9)).Render(100, 110);

        Assert.Equal(new Size(100, 110), whole.Size);
        Assert.Equal(Color.FromArgb(255, 255, 12, 0), whole.GetPixel(50, 55));
        // The bottom corners fall outside the rounded base, so they are transparent.
        Assert.Equal(new byte[] { 0, 0 }, new[] { whole.GetPixel(4, 105).A, whole.GetPixel(95, 105).A });
    }

    [Fact]
    public void ShieldFromSvgTextRendersThroughTheScaleOverload()
    {
        Bitmap bitmap = new Shield(new Shield(Plain(1, 9)).getString()).Render(1f, 1f, 1f, 1f);

        Assert.Equal(new Size(400, 440), bitmap.Size);
        Assert.Equal(Color.FromArgb(255, 255, 12, 0), bitmap.GetPixel(200, 220));
    }

    [Fact]
    public void BadShieldRendersTheDummyShield()
    {
        Bitmap bitmap = new Shield(new byte[] { 0, 0, 0, 0, 1, 0 }).Render(100, 110, 400, 440);

        Assert.Equal(Color.FromArgb(255, 0, 0, 0), bitmap.GetPixel(50, 50));
        Assert.Equal(0, bitmap.GetPixel(1, 1).A);
    }

    [Fact]
    public void PaletteFindsHexOrRgbFormsAndDefaultsToTheFirst()
    {
        // Matching is on exact text: lowercase #ff0c00 finds 9, #FF0C00 finds nothing and falls
        // back to 0, and #403F4C finds 36.
        Assert.Equal(9, ShieldPalette.getPaletteIdFromString("#ff0c00"));
        Assert.Equal(9, ShieldPalette.getPaletteIdFromString("rgb(255,12,0)"));
        Assert.Equal(36, ShieldPalette.getPaletteIdFromString("#403F4C"));
        Assert.Equal(0, ShieldPalette.getPaletteIdFromString("#FF0C00"));
        Assert.Equal(0, ShieldPalette.getPaletteIdFromString("purple"));
    }
}
