/*
 * Checks that UVSpriteLoader reads sprite areas from XML, from a binary .uvx beside the named
 * file, or from a loaded .uvx pack, and that UVImageLoader cuts a sheet into bitmaps. Each test
 * writes its inputs into a TempAssets folder that is disposed at the end, then reads rectangles,
 * tags and masks back. The pack set by loadUVX is static, so it is closed in finally, and the
 * DXGraphics collection keeps these tests from running in parallel with each other.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using DXGraphics;
using Xunit;

[Collection("DXGraphics")]
public class UVSpriteLoaderTests
{
    /// <summary>
    /// Tagged areas give their own index in tagList (walk 0, run 2), while the empty and null tags
    /// give 0.
    /// </summary>
    static readonly TextureAreaData[] Areas =
    {
        TempAssets.Area("walk", 0, 0, 4, 4), TempAssets.Area("", 4, 0, 4, 4), TempAssets.Area("run", 8, 0, 2, 3), TempAssets.Area(null, 10, 0, 6, 5),
    };

    [Fact]
    public void XmlUVFileGivesTexturePathTagsAndSpriteRectangles()
    {
        using (TempAssets assets = new TempAssets())
        {
            File.WriteAllBytes(assets.PathOf("units.uv"), TempAssets.UVXml("units.png", Areas));
            UVSpriteLoader loader = new UVSpriteLoader();

            Assert.Equal("units.png", loader.loadUVData(assets.PathOf("units.uv")));
            Assert.Equal(4, loader.GetNumSprites());
            Assert.Equal(new[] { 0, 0, 2, 0 }, loader.tagList);

            Rectangle rect; PointF corner; SizeF realSize;
            // Tag 2 plus offset 1 reaches the fourth area; it is untrimmed, so its corner is empty
            // and its real size equals its rectangle.
            loader.GetSpriteXYdata(2, 1, out rect, out corner, out realSize);
            Assert.Equal(new Rectangle(10, 0, 6, 5), rect);
            Assert.Equal(PointF.Empty, corner);
            Assert.Equal(new SizeF(6, 5), realSize);

            // Past the last sprite the first one is given.
            loader.GetSpriteXYdata(2, 2, out rect, out corner, out realSize);
            Assert.Equal(new Rectangle(0, 0, 4, 4), rect);
            // XML input brings no masks.
            Assert.Null(loader.getMask(1, 0));
        }
    }

    [Fact]
    public void UvxBesideTheNamedFileIsPreferredAndBringsItsMasks()
    {
        using (TempAssets assets = new TempAssets())
        {
            File.WriteAllBytes(assets.PathOf("units.uv"), TempAssets.UVXml("xml.png", Areas));
            File.WriteAllBytes(assets.PathOf("units.uvx"), Uvx("uvx.png"));
            WriteMasks(assets.PathOf("units.msk"));
            UVSpriteLoader loader = new UVSpriteLoader();

            // Both files share the name units, so getting uvx.png back rather than xml.png shows
            // the .uvx was read.
            Assert.Equal("uvx.png", loader.loadUVData(assets.PathOf("units.uv")));
            AssertTrimmedCellAndMask(loader);
        }
    }

    [Fact]
    public void AFileNamedAsUvxIsReadAsBinaryWhenItIsNotXml()
    {
        using (TempAssets assets = new TempAssets())
        {
            File.WriteAllBytes(assets.PathOf("units.uvx"), Uvx("uvx.png"));
            WriteMasks(assets.PathOf("units.msk"));
            UVSpriteLoader loader = new UVSpriteLoader();

            Assert.Equal("uvx.png", loader.loadUVData(assets.PathOf("units.uvx")));
            AssertTrimmedCellAndMask(loader);
        }
    }

    [Fact]
    public void UvxPackIsSearchedFirstByNameWithMasksFromDisk()
    {
        using (TempAssets assets = new TempAssets())
        {
            File.WriteAllBytes(assets.PathOf("units.uvx"), Uvx("disk.png"));
            WriteMasks(assets.PathOf("units.msk"));
            // The pack's units entry names pack.png and the disk file names disk.png, so the
            // result shows the pack is searched first.
            UVSpriteLoader.loadUVX(assets.Pack("uvx.resources", "units", Uvx("pack.png")));
            try
            {
                UVSpriteLoader loader = new UVSpriteLoader();
                Assert.Equal("pack.png", loader.loadUVData(assets.PathOf("units.uv")));
                AssertTrimmedCellAndMask(loader);
            }
            finally
            {
                // Later tests read from disk only once the static pack is closed.
                UVSpriteLoader.closeUVX();
            }
        }
    }

    /// <summary>Two sprites, the second tagged and trimmed from a 9x9 cell.</summary>
    static byte[] Uvx(string texturePath)
    {
        UVXSaveData data = new UVXSaveData { TexturePath = texturePath };
        data.UVAreaList.Add(TempAssets.Area("walk", 0, 0, 4, 4));
        TextureAreaData trimmed = TempAssets.Area("run", 4, 0, 5, 3);
        // The 5x3 area is cut from a 9x9 cell at corner (2, 1), which AssertTrimmedCellAndMask
        // expects back.
        trimmed.xCorner = 2; trimmed.yCorner = 1; trimmed.oldWidth = 9; trimmed.oldHeight = 9;
        data.UVAreaList.Add(trimmed);
        MemoryStream ms = new MemoryStream();
        new BinaryFormatter().Serialize(ms, data);
        return ms.ToArray();
    }

    /// <summary>Two masks of one byte per row; in the second only pixel (1, 1) is set.</summary>
    static void WriteMasks(string file)
    {
        using (BinaryWriter w = new BinaryWriter(File.Create(file)))
        {
            // The mask count comes first, then for each mask two ints, the second being its row
            // count, then its row bytes.
            w.Write(2);
            w.Write(1); w.Write(1); w.Write((byte)0xFF);
            // Row 1 holds 0x02, which has only bit 1 set, so the set pixel reads back as (1, 1).
            w.Write(1); w.Write(2); w.Write((byte)0); w.Write((byte)0x02);
        }
    }

    static void AssertTrimmedCellAndMask(UVSpriteLoader loader)
    {
        Rectangle rect; PointF corner; SizeF realSize;
        loader.GetSpriteXYdata(2, 0, out rect, out corner, out realSize);
        Assert.Equal(new Rectangle(4, 0, 5, 3), rect);
        Assert.Equal(new PointF(2, 1), corner);
        Assert.Equal(new SizeF(9, 9), realSize);

        // (1, 0) and (0, 1) show that neither the row alone nor the column alone is set.
        UVSpriteLoader.MaskImage mask = loader.getMask(2, 0);
        Assert.True(mask.test(1, 1));
        Assert.False(mask.test(1, 0));
        Assert.False(mask.test(0, 1));
    }
}

[Collection("DXGraphics")]
public class UVImageLoaderTests
{
    [Fact]
    public void LoadImagesFromUVCutsTheSheetNamedBesideTheUVFile()
    {
        using (TempAssets assets = new TempAssets())
        {
            TempAssets.Sheet().Save(assets.PathOf("sheet.png"));
            File.WriteAllBytes(assets.PathOf("sheet.uv"), TempAssets.SheetUV("sheet.png"));

            Image[] cut = UVImageLoader.loadImagesFromUV(assets.PathOf("sheet.uv"));

            // (2, 3) is the bottom-right pixel of the first cut, which is 3x4.
            Assert.Equal(new[] { new Size(3, 4), new Size(5, 2) }, new[] { cut[0].Size, cut[1].Size });
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)cut[0]).GetPixel(2, 3).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)cut[1]).GetPixel(0, 0).ToArgb());
        }
    }

    [Fact]
    public void OriginalLoaderTagsPointAtTaggedSpritesAndWrapPastTheEnd()
    {
        // This loader takes the XML bytes, not a file path.
        UVSpriteLoaderOriginal loader = new UVSpriteLoaderOriginal();
        loader.loadUVData(TempAssets.UVXml("s.png", TempAssets.Area(null, 0, 0, 1, 1), TempAssets.Area("a", 1, 0, 2, 2), TempAssets.Area("b", 3, 0, 3, 3)));

        Rectangle rect;
        // Tag 1 with offset 5 runs past the three areas, so the first area is given.
        loader.GetSpriteXYdata(2, 0, out rect);
        Assert.Equal(new Rectangle(3, 0, 3, 3), rect);
        loader.GetSpriteXYdata(1, 5, out rect);
        Assert.Equal(new Rectangle(0, 0, 1, 1), rect);
        Assert.Equal(3, loader.GetNumSprites());
    }
}
