/*
 * Checks that ResourceLoader reads images, UV data and sounds from a .resources pack by a
 * normalised name. It also checks that ShrunkImage trims transparent borders to the content's
 * bounding box. Every test builds its own pack or bitmap, and every loader is closed.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DXGraphics;
using Xunit;

[Collection("DXGraphics")]
public class ResourceLoaderTests
{
    [Fact]
    public void LoadImageMatchesTheNormalisedNameAndGivesA32BitCopy()
    {
        using (TempAssets assets = new TempAssets())
        {
            Bitmap rgb = new Bitmap(3, 2, PixelFormat.Format24bppRgb);
            // "My-Big Icon!.PNG" matches my_big_icon_: the name is lower-cased, the extension
            // dropped, and the dash, the space and the ! each become an underscore.
            ResourceLoader loader = new ResourceLoader(assets.Pack("p.resources", "my_big_icon_", rgb));

            Image image = loader.LoadImage("My-Big Icon!.PNG");

            Assert.Equal(new Size(3, 2), image.Size);
            // A 24-bit entry comes back as a 32-bit ARGB copy.
            Assert.Equal(PixelFormat.Format32bppArgb, image.PixelFormat);
            // An unknown name gives null instead of throwing.
            Assert.Null(loader.LoadImage("other.png"));
            loader.Close();
        }
    }

    [Fact]
    public void UVAndSoundEntriesComeBackAsTheirBytes()
    {
        using (TempAssets assets = new TempAssets())
        {
            ResourceLoader loader = new ResourceLoader(assets.Pack("p.resources",
                "walk", new byte[] { 1, 2 }, "click", new MemoryStream(new byte[] { 3, 4, 5 }), "theme", new byte[] { 6 }));

            // Names match regardless of case and regardless of the .wav or .mp3 extension.
            Assert.Equal(new byte[] { 1, 2 }, loader.LoadUVX("Walk").ToArray());
            Assert.Equal(new byte[] { 3, 4, 5 }, ReadAll(loader.LoadSFX("Click.wav")));
            Assert.Equal(new byte[] { 6 }, ReadAll(loader.LoadSFXMP3("theme.mp3")));
            Assert.Null(loader.LoadUVX("run"));
            Assert.Null(loader.LoadSFX("run.wav"));
            loader.Close();
        }
    }

    [Fact]
    public void ShrunkAndUVCutImagesComeFromThePack()
    {
        using (TempAssets assets = new TempAssets())
        {
            Bitmap icon = TempAssets.Filled(10, 8, Color.Transparent);
            icon.SetPixel(2, 3, Color.Red);
            icon.SetPixel(5, 5, Color.Red);
            ResourceLoader loader = new ResourceLoader(assets.Pack("p.resources",
                "icon", icon, "sheet", TempAssets.Sheet(), "sheet_uv", TempAssets.SheetUV("sheet.png")));

            // Start and Stop bracket every shrink in these tests.
            ShrunkImage.Start(154, 500);
            ShrunkImage shrunk = loader.LoadShrunkImage("icon.png");
            ShrunkImage.Stop();
            // "Sheet.png" finds the sheet together with its sheet_uv entry.
            Image[] cut = loader.LoadImagesFromUV("Sheet.png");

            Assert.Equal(new Rectangle(2, 3, 4, 3), shrunk.Dest);
            Assert.Equal(2, cut.Length);
            Assert.Equal(new Size(5, 2), cut[1].Size);
            Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)cut[1]).GetPixel(0, 0).ToArgb());
            // icon has no _uv entry, so no cuts are returned.
            Assert.Null(loader.LoadImagesFromUV("icon.png"));
            loader.Close();
        }
    }

    /// <summary>
    /// Copies the rest of a stream into a byte array.
    /// </summary>
    static byte[] ReadAll(Stream s)
    {
        MemoryStream copy = new MemoryStream();
        s.CopyTo(copy);
        return copy.ToArray();
    }
}

[Collection("DXGraphics")]
public class ShrunkImageTests
{
    [Fact]
    public void FromFileTrimsTransparentBordersAndKeepsTheContent()
    {
        using (TempAssets assets = new TempAssets())
        {
            Bitmap icon = TempAssets.Filled(10, 8, Color.Transparent);
            // The pixels at (3,1) and (6,4) bound x 3 to 6 and y 1 to 4, a 4x4 box with its top
            // corner at (3,1).
            icon.SetPixel(3, 1, Color.Lime);
            icon.SetPixel(6, 4, Color.Red);
            icon.Save(assets.PathOf("icon.png"), ImageFormat.Png);

            ShrunkImage.Start(154, 500);
            ShrunkImage shrunk = ShrunkImage.FromFile(assets.PathOf("icon.png"));
            ShrunkImage.Stop();

            Assert.Equal(new Point(3, 1), shrunk.topCorner);
            Assert.Equal(new Size(4, 4), shrunk.image.Size);
            Assert.Equal(Color.Lime.ToArgb(), ((Bitmap)shrunk.image).GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)shrunk.image).GetPixel(3, 3).ToArgb());
        }
    }

    [Fact]
    public void A24BitFileIsOpaqueAndKeptWholeAndABlankImageShrinksToOnePixel()
    {
        using (TempAssets assets = new TempAssets())
        {
            Bitmap rgb = new Bitmap(5, 3, PixelFormat.Format24bppRgb);
            rgb.SetPixel(2, 1, Color.Red);
            // A 24-bit bitmap has no alpha, so every pixel counts as content and nothing is
            // trimmed.
            rgb.Save(assets.PathOf("rgb.bmp"), ImageFormat.Bmp);

            ShrunkImage.Start(154, 500);
            ShrunkImage whole = ShrunkImage.FromFile(assets.PathOf("rgb.bmp"));
            ShrunkImage blank = ShrunkImage.FromImage(TempAssets.Filled(6, 4, Color.Transparent));
            ShrunkImage.Stop();

            Assert.Equal(new Rectangle(0, 0, 5, 3), whole.Dest);
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)whole.image).GetPixel(2, 1).ToArgb());
            // A fully transparent image still shrinks to one pixel and not to zero.
            Assert.Equal(new Size(1, 1), blank.image.Size);
        }
    }

    [Fact]
    public void AnOpaqueTopLeftMarkerPixelDoesNotStopTheTrim()
    {
        Bitmap icon = TempAssets.Filled(6, 6, Color.Transparent);
        icon.SetPixel(0, 0, Color.Red);
        icon.SetPixel(4, 2, Color.Red);

        ShrunkImage.Start(154, 500);
        ShrunkImage shrunk = ShrunkImage.FromImage(icon);
        ShrunkImage.Stop();

        // The pixel at (0,0) is ignored, so only (4,2) bounds the content.
        Assert.Equal(new Rectangle(4, 2, 1, 1), shrunk.Dest);
        Assert.Equal(new Rectangle(0, 0, 1, 1), shrunk.Source);
    }
}
