/*
 * Checks the shared asset loader. Images registered against a resource pack stay 1x1 placeholders
 * until onStartup loads them. After that, their sizes, trimmed bounds, sprite cuts, button states
 * and memory records follow the pack. The constructor resets the singleton and builds the
 * temporary pack that every test reads, and Dispose resets it again, because the loader and the
 * static language setting outlive each test.
 */
using System;
using System.Drawing;
using System.IO;
using DXGraphics;
using Xunit;

/// <summary>
/// Tests in one xUnit collection run one after another, which these need because they all change
/// the same singleton and static state.
/// </summary>
[Collection("DXGraphics")]
public class AssetLoaderTests : IDisposable
{
    readonly TempAssets assets = new TempAssets();
    readonly AssetLoader loader = AssetLoader.instance;
    readonly string pack;

    public AssetLoaderTests()
    {
        loader.initializeLoader();
        // Both records are cleared because tests assert their exact contents, such as an empty
        // mem_usage after loading only a fill.
        loader.mem_usage.Clear();
        loader.assetRequests.Clear();
        BaseImage.currentLangSetting = "en";
        // The red pixels at (2,3) and (5,5) bound a 4x3 area starting at (2,3), which is the
        // destination asserted for the shrunk icon.
        Bitmap icon = TempAssets.Filled(10, 8, Color.Transparent);
        icon.SetPixel(2, 3, Color.Red);
        icon.SetPixel(5, 5, Color.Red);
        // Entries are named without an extension and requested as name.png. The ok_ states are 5,
        // 6 and 7 wide, so each button state can be told apart by its width.
        pack = assets.Pack("icons.resources",
            "title", TempAssets.Filled(4, 3, Color.Green), "icon", icon, "en_flag", TempAssets.Filled(2, 2, Color.Red),
            "ok_normal", TempAssets.Filled(5, 1, Color.Red), "ok_over", TempAssets.Filled(6, 1, Color.Red), "ok_in", TempAssets.Filled(7, 1, Color.Red),
            "sheet", TempAssets.Sheet(), "sheet_uv", TempAssets.SheetUV("sheet.png"), "card", TempAssets.Filled(9, 9, Color.Red));
    }

    public void Dispose()
    {
        loader.initializeLoader();
        assets.Dispose();
    }

    [Fact]
    public void RegisteredImagesLoadFromTheirPackAtStartup()
    {
        BaseImage title = new BaseImage(pack, "title.png");
        BaseImage icon = new BaseImage(pack, "icon.png", BaseImage.loadType.SHRUNK);
        BaseImage[] sprites = BaseImage.createFromUV(pack, "sheet.png", 2);
        BaseImage[] button = BaseImage.createButton(pack, "ok_" + BaseImage.BUTTON_STATE + ".png");
        Assert.Equal(new Size(1, 1), title.Size);

        loader.onStartup();

        Assert.Equal(new Size(4, 3), title.Size);
        ShrunkImage shrunk = icon;
        Assert.Equal(new Rectangle(2, 3, 4, 3), shrunk.Dest);
        Assert.Equal(new[] { new Size(3, 4), new Size(5, 2) }, new[] { sprites[0].Size, sprites[1].Size });
        Assert.Equal(new[] { 5, 6, 7 }, new[] { button[0].Width, button[1].Width, button[2].Width });
        // mem_usage is keyed by pack plus asset name and counts pixels: the 4x3 title gives 12,
        // and the sheet's second sprite, 5x2, gives 10 under the _uv_1 suffix.
        Assert.Equal(12, loader.mem_usage[pack + "title.png"]);
        Assert.Equal(10, loader.mem_usage[pack + "sheet.png_uv_1"]);
    }

    [Fact]
    public void LanguageSettingPicksTheLocalizedNameWithEnglishForAnUnknownOne()
    {
        BaseImage.currentLangSetting = "zh";
        Assert.Equal("sc", BaseImage.currentLangSetting);
        // zh reads back as sc, and a deferred image already shows the substituted name before any
        // startup.
        Assert.Equal("sc_flag.png", new BaseImage(pack, "%LANG%_flag.png", BaseImage.loadType.DEFERRED).assetURI);

        BaseImage.currentLangSetting = "xx";
        // An unknown code makes the localized image fall back to the English name, which is the
        // only flag in the pack.
        BaseImage flag = new BaseImage(pack, "%LANG%_flag.png", BaseImage.loadType.LOCALIZED);
        loader.onStartup();

        Assert.Equal("en_flag.png", flag.assetURI);
        Assert.Equal(new Size(2, 2), flag.Size);
    }

    [Fact]
    public void FillIsNeverLoadedAndMeasuresOnePixel()
    {
        BaseImage fill = new BaseImage(Color.FromArgb(128, 255, 0, 0));
        loader.onStartup();

        // A fill's assetURI lists red, green, blue and then alpha.
        Assert.Equal("255,0,0,128", fill.assetURI);
        Assert.Equal(new Size(1, 1), fill.Size);
        Assert.Empty(loader.mem_usage);
    }

    [Fact]
    public void MissingAssetThrowsAtStartupAndFetchesAsAPlaceholder()
    {
        BaseImage missing = new BaseImage(pack, "nothere.png");

        // Startup throws a plain Exception naming the pack and the asset, yet the placeholder
        // still converts to a 1x1 Image.
        Exception e = Assert.Throws<Exception>(() => loader.onStartup());

        Assert.Equal("Missing asset: " + pack + "nothere.png", e.Message);
        Assert.Equal(new Size(1, 1), ((Image)missing).Size);
    }

    [Fact]
    public void SpriteCountOtherThanTheSheetsThrowsAtStartup()
    {
        BaseImage.createFromUV(pack, "sheet.png", 3);

        Exception e = Assert.Throws<Exception>(() => loader.onStartup());

        Assert.Equal("Found 2 sprites in sheet.png. Expected 3", e.Message);
    }

    [Fact]
    public void CardLoadsAtOnceAlsoAfterStartupFromTheSamePack()
    {
        new BaseImage(pack, "title.png");
        loader.onStartup();

        BaseImage card = new BaseImage(pack, "card.png", BaseImage.loadType.CARD);

        Assert.Equal(new Size(9, 9), card.Size);
    }

    [Fact]
    public void ImageRegisteredUnderALibraryPackPathLoadsFromThatLayout()
    {
        // The working directory is process-wide, so it is restored in finally.
        string folder = Environment.CurrentDirectory;
        Directory.CreateDirectory(assets.PathOf(Path.Combine("AssetIcons", "Cards")));
        assets.Pack(Path.Combine("AssetIcons", "Cards", "Cards.resources"), "king", TempAssets.Filled(12, 18, Color.Red));
        Environment.CurrentDirectory = assets.Dir;
        try
        {
            BaseImage king = new BaseImage(AssetPaths.AssetIconsCards, "king.png", BaseImage.loadType.CARD);

            Assert.Equal(new Size(12, 18), king.Size);
        }
        finally
        {
            Environment.CurrentDirectory = folder;
        }
    }

    [Fact]
    public void UsageRecordsKeepTheFirstSizeAndGroupRequestsByView()
    {
        loader.recordTextureUse("grass", 256, 128);
        loader.recordViewChange("map");
        loader.recordTextureUse("grass", 16, 16);
        loader.recordAssetLoadToXML("icons", "tree.png");

        // The first size wins: 256 x 128 = 32768, and the later 16x16 use of grass leaves it
        // unchanged.
        Assert.Equal(32768, loader.mem_usage["texturegrass"]);
        // Requests made before any view change fall under loaded_at_start and later ones under the
        // current view, so map holds two: the grass use and the tree.
        Assert.Equal(new[] { "loaded_at_start", "map" }, loader.assetRequests.Keys);
        AssetRequestRecord tree = loader.assetRequests["map"]["iconstree.png"];
        Assert.Equal("icons", tree.path);
        Assert.Equal("tree.png", tree.assetURI);
        Assert.Equal(2, loader.assetRequests["map"].Count);
    }
}
