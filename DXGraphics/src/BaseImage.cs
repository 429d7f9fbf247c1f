/*
 * Acts as a handle to one image, named by pack path and asset URI, or to a plain colour fill. Each
 * constructor except the colour one registers the handle with the shared AssetLoader, which queues
 * or loads it according to ltype. Pixels are never held here: converting to Image or ShrunkImage,
 * or reading the size, fetches from the loader each time.
 */
using System.Drawing;

namespace DXGraphics
{
    public class BaseImage
    {
        /// <summary>
        /// NORMAL, SHRUNK and LOCALIZED are queued for startup, CARD loads at once, DEFERRED marks
        /// UV sprites filled when a sheet is cut, and FILL is a colour with no asset.
        /// </summary>
        public enum loadType {
            NORMAL,
            DEFERRED,
            SHRUNK,
            CARD,
            LOCALIZED,
            FILL
        };

        public string path;
        public string m_assetURI;

        private static string _currentLangSetting = "en";
        private Color fillColor;

        public static int numFills = 0;

        public long memusage;

        public loadType ltype;

        public const string LANG_IDENTIFIER = "%LANG%";
        public const string BUTTON_STATE = "%STATE%";

        public static string currentLangSetting
        {
            get
            {
                return _currentLangSetting;
            }

            // Maps the legacy "zhhk" to "tc" and "zh" to "sc", and stores any other value as
            // given.
            set
            {
                // We are supporting zhhk and zh for backwards compatibility, so looking out for that
                if (value == "zhhk") {
                    _currentLangSetting = "tc";
                } else if (value == "zh") {
                    _currentLangSetting = "sc";
                } else {
                    _currentLangSetting = value;
                }
            }
        }

        /// <summary>
        /// Resolved on the first read of assetURI and kept, so later language changes do not affect
        /// this instance.
        /// </summary>
        private string lang;

        public string assetURI
        {
            get
            {
                //determine lang
                if (lang == null)
                {
                    // An unsupported setting falls back to "en".
                    if (LanguageSettings.validate(currentLangSetting))
                    {
                        lang = currentLangSetting;
                    }
                    else
                    {
                        lang = "en";
                    }
                }
                // For example, "win/%LANG%/title.png" with lang "sc" gives "win/sc/title.png".
                // Queued images are first read at startup, while cards are read during
                // construction.
                return m_assetURI.Replace(LANG_IDENTIFIER, lang);
            }
        }

        // colour fill constructor
        public BaseImage(Color c)
        {
            path = "FILL"; //reserved string for special case coloured rectangle
            // For example, opaque red gives "255,0,0,255". This constructor does not register with
            // the loader.
            m_assetURI = c.R + "," + c.G + "," + c.B + "," + c.A;
            fillColor = c;
            ltype = loadType.FILL;
        }

        public BaseImage(string path, string assetURI)
        {
            this.path = path;
            this.m_assetURI = assetURI;
            ltype = loadType.NORMAL;
            // Registers after the fields are set, because initializeAsset reads path, assetURI and
            // ltype.
            AssetLoader.instance.initializeAsset(this);
        }
        public BaseImage(string path, string assetURI, loadType loadtype)
        {
            this.path = path;
            this.m_assetURI = assetURI;
            this.ltype = loadtype;
            AssetLoader.instance.initializeAsset(this);
        }

        public static BaseImage[] createFromUV(string path, string assetURI, int spriteCount)
        {
            return AssetLoader.instance.initializeAssetsFromUVs(path, assetURI, spriteCount);
        }

        public static BaseImage[] createButton(string path, string assetURI)
        {
            return AssetLoader.instance.initializeButtonAssets(path, assetURI);
        }

        /// <summary>
        /// An image that is not loaded converts to the loader's 1x1 placeholder rather than to
        /// null.
        /// </summary>
        public static implicit operator Image(BaseImage b)
        {
            if (b == null) { return null; }
            if (AssetLoader.instance == null)
            {
                throw new System.Exception("asset loader instance was null");
            }
            return AssetLoader.instance.fetchAsset(b.path, b.assetURI);
        }

        public static implicit operator ShrunkImage(BaseImage b)
        {
            if (b == null) { return null; }
            if (AssetLoader.instance == null)
            {
                throw new System.Exception("asset loader instance was null");
            }
            return AssetLoader.instance.fetchShrunkAsset(b.path, b.assetURI);
        }

        /// <summary>
        /// FILL reports 1, and an asset that is not loaded also reports 1 through the placeholder.
        /// Any exception from the fetch gives 0.
        /// </summary>
        public int Width
        {
            get
            {
                if (ltype == loadType.FILL)
                {
                    return 1;
                }
                try
                {
                    return AssetLoader.instance.fetchAsset(path, assetURI).Width;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public int Height
        {
            get
            {
                if (ltype == loadType.FILL)
                {
                    return 1;
                }
                try
                {
                    return AssetLoader.instance.fetchAsset(path, assetURI).Height;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public Size Size
        {
            get
            {
                if (ltype == loadType.FILL)
                {
                    return new Size(1, 1);
                }
                try
                {
                    return AssetLoader.instance.fetchAsset(path, assetURI).Size;
                }
                catch
                {
                    return new Size(0, 0);
                }
            }
        }

    }
}
