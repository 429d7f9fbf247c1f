/*
 * Keeps one shared cache of images read from .resources packs, keyed by pack path joined with
 * asset URI, and records which assets each view asked for and how many pixels each one holds.
 * Every non-fill BaseImage registers itself with the lazily created singleton when it is
 * constructed. Card images load at once, while normal, shrunk and localized ones wait in a queue.
 * UV sprite sheets are noted with the number of sprites they must contain. onStartup loads the
 * queue, builds shrunk copies, then cuts the sheets. Lookups that miss get a placeholder instead
 * of an error.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;

using SlimDX;
using SlimDX.Direct3D9;

namespace DXGraphics
{
    /// <summary>
    /// Relative pack paths, given as the path argument when BaseImages are built.
    /// </summary>
    public class AssetPaths
    {
        public static String AssetIconsMisc = "AssetIcons\\misc\\misc.resources";
        public static String AssetIconsResearch = "AssetIcons\\Research\\Research.resources";
        public static String AssetIconsResearch2 = "AssetIcons\\Resources\\Research2\\Research2.resources";
        public static String AssetIconsBuildings = "AssetIcons\\Resources\\Buildings\\Buildings.resources";
        public static String AssetIconsResources = "AssetIcons\\Resources\\Resources2.resources";
        public static String AssetIconsTabs = "AssetIcons\\Resources\\Tabs\\Tabs.resources";
        public static String AssetIconsPopularity = "AssetIcons\\Resources\\Popularity\\Popularity.resources";
        public static String AssetIconsResearchIllustrations = "AssetIcons\\ill\\ill.resources";
        public static String AssetIconsCommodities = "AssetIcons\\Com\\Com.resources";
        public static String AssetIconsCommon = "AssetIcons\\Common\\Common.resources";
        public static String AssetIconsStockExchange = "AssetIcons\\SE\\SE.resources";
        public static String AssetIconsAchievements = "AssetIcons\\Achievements\\Achievements.resources";
        public static String AssetIconsRankAnim = "AssetIcons\\RankAnims\\RankAnims.resources";
        public static String AssetIconsCastle = "AssetIcons\\Castle\\Castle.resources";
        public static String AssetIconsBarracks = "AssetIcons\\Barracks\\barracks.resources";
        public static String AssetIconsLogout = "AssetIcons\\logout\\logout.resources";
        public static String AssetIconsMail = "AssetIcons\\Mail\\Mail.resources";
        public static String AssetIconsQuests = "AssetIcons\\Quests\\Quests.resources";
        public static String AssetIconsCapital = "AssetIcons\\Capital\\Capital.resources";
        public static String AssetIconsHonour = "AssetIcons\\Honour\\Honour.resources";
        public static String AssetIconsScouting = "AssetIcons\\scouting\\scouting.resources";
        public static String AssetIconsParishWall = "AssetIcons\\ParishWall\\ParishWall.resources";
        public static String AssetIconsMonks = "AssetIcons\\Monks\\Monks.resources";
        public static String AssetIconsMail2 = "AssetIcons\\Mail2\\Mail2.resources";
        public static String AssetIconsStats = "AssetIcons\\Stats\\Stats.resources";
        public static String AssetIconsReports = "AssetIcons\\Reports\\Reports.resources";
        public static String AssetIconsUser = "AssetIcons\\User\\User.resources";
        public static String AssetIconsTutorial = "AssetIcons\\Tutorial\\Tutorial.resources";
        public static String AssetIconsGlory = "AssetIcons\\Glory\\Glory.resources";
        public static String AssetIconsFreeCards = "AssetIcons\\FreeCards\\FreeCards.resources";
        public static String AssetIconsVillageType = "AssetIcons\\VillageType\\VillageType.resources";
        public static String AssetIconsAvatar = "AssetIcons\\Avatars\\Avatars.resources";
        public static String AssetIconsMapPanel = "AssetIcons\\MRHP\\MRHP.resources";

        public static String AssetIconsCards = "AssetIcons\\Cards\\Cards.resources";
        public static String AssetIconsBigCards = "AssetIcons\\Cards\\big\\base\\BigCards.resources";
        public static String AssetIconsCardGrade = "AssetIcons\\Cards\\big\\grade\\grade.resources";
        public static String AssetIconsCardFrame = "AssetIcons\\Cards\\big\\frame\\frame.resources";
        public static String AssetIconsCardOffers = "AssetIcons\\Cards\\offer\\offer.resources";
        public static String AssetIconsCardSlots = "AssetIcons\\Cards\\Slots\\Slots.resources";
        public static String AssetIconsCardPanel = "AssetIcons\\Cards\\Panel\\Panel.resources";
        public static String AssetIconsMainResources = "AssetIcons\\MainResources\\MainResources.resources";
    }

    /// <summary>
    /// Manages the loading of assets into memory and their recreation after
    /// a device lost.
    /// </summary>
    public abstract class AssetLoader
    {
        #region declarations

        /// <summary>
        /// Set on the first read of instance and kept for the life of the process.
        /// </summary>
        private static AssetLoader m_instance;

        public static float totalprogress;
        /// <summary>
        /// Static, yet replaced by each AssetLoader constructor, so a new loader starts with an
        /// empty map.
        /// </summary>
        public static Dictionary<string, float> preloaderprogress;

        public static int totalBundles;
        public static int loadedBundles;

 
        #endregion
        #region interface

        /// <summary>
        /// The first read builds a WinFormsAssetLoader and initializes it. Every later read returns
        /// that same object, so all BaseImages share one cache.
        /// </summary>
        public static AssetLoader instance
        {
            get
            {
                if (m_instance == null)
                {
                    //make a new instance and initialize the loader
                    m_instance = new WinFormsAssetLoader();
                    m_instance.initializeLoader();
                }
                return m_instance;
            }
        }
        /// <summary>
        /// The view that recordAssetLoadToXML files requests under. Requests made before any
        /// recordViewChange call go under "loaded_at_start".
        /// </summary>
        public String currentView = "loaded_at_start";
        // requested views - for xml profiling
        public Dictionary<String,Dictionary<String,AssetRequestRecord>> assetRequests;
        /// <summary>
        /// Pixel counts (width times height) keyed by "texture" plus the name for recordTextureUse,
        /// and by path plus asset URI for loaded images. Only the first count for a key is kept.
        /// </summary>
        public Dictionary<string, long> mem_usage;

        public abstract void updateLoad();

        public AssetLoader() 
        {
            preloaderprogress = new Dictionary<string, float>();


            // required for xml profiling
            assetRequests = new Dictionary<string,Dictionary<string,AssetRequestRecord>>();
            mem_usage = new Dictionary<string,long>();
        
            initializeLoader();
        }

        /// <summary>
        /// Logs the texture under path "texture" for the current view and stores its pixel count
        /// once. For example, 64 by 32 gives 2048 under "texture" plus the name.
        /// </summary>
        public void recordTextureUse(string texturename, int width, int height)
            {
                recordAssetLoadToXML("texture", texturename);
                if (!mem_usage.ContainsKey("texture" + texturename))
                {
                    mem_usage.Add("texture" + texturename,width*height);
                }
            }


        /// <summary>
        /// Builds a two-level map from view to request key to record. The request key is path and
        /// URI joined together. A repeat of the same asset within one view is ignored, but the same
        /// asset asked for in two views gets a record in each.
        /// </summary>
        public void recordAssetLoadToXML(string path, string assetURI) {
            if (!assetRequests.ContainsKey(currentView))
            {
                Dictionary<String, AssetRequestRecord> newentry = new Dictionary<string, AssetRequestRecord>();
                AssetRequestRecord newrecord = new AssetRequestRecord();
                newrecord.assetURI = assetURI;
                newrecord.path = path;
                newentry.Add(path + assetURI, newrecord);
                assetRequests.Add(currentView, newentry);

            }
            else
            {
                if( ! assetRequests[currentView].ContainsKey(path + assetURI))
                {
                    AssetRequestRecord newrecord = new AssetRequestRecord();
                    newrecord.assetURI = assetURI;
                    newrecord.path = path;
                    assetRequests[currentView].Add(path + assetURI, newrecord);
                }
            }
        }

        /// <summary>
        /// Prepare the loader before use
        /// </summary>
        public abstract void initializeLoader();

        /// <summary>
        /// Set up tracking and loading for the given asset.
        /// Example of path, assetURI = resources/Castle/castle.resources(dir),win/castle640x640.png(asset)
        /// </summary>
        public abstract void initializeAsset(BaseImage baseimage);
        public abstract BaseImage[] initializeAssetsFromUVs(String path, String assetURI, int spriteCount);

        public abstract BaseImage[] initializeButtonAssets(String path, String assetURI);

        /// <summary>
        /// Load the asset specified into memory
        /// </summary>
        public abstract void loadAssetIntoMemory(string path, string assetURI);

        /// <summary>
        /// Remove the asset specified from memory and future refreshes. 
        /// To reload the asset you must do an initialise and load
        /// </summary>
        public abstract void unloadAssetFromMemory(string path, string assetURI);

        public abstract void recordViewChange(string currentView);

        /// <summary>
        /// Fetch the named asset.
        /// </summary>
        public abstract System.Drawing.Image fetchAsset(string path, string assetURI);

        /// <summary>
        /// Fetch the named shrunk asset.
        /// </summary>
        public abstract ShrunkImage fetchShrunkAsset(string path, string assetURI);

        /// <summary>
        /// When client is ready and has displayed, do the asset loading work
        /// </summary>
        public abstract void onStartup();

        /// <summary>
        /// Do unload work here, i.e. write XML logs to persistent memory
        /// </summary>
        public abstract void OnApplicationClose();

        #endregion

    }

    //loads adn manages resource dll images...
    public class WinFormsAssetLoader : AssetLoader
    {
        #region declarations

        /// <summary>
        /// Loaded full images, keyed by path plus the resolved asset URI, which is the key that
        /// fetchAsset looks up.
        /// </summary>
        private Dictionary<string, Image> m_images;
        /// <summary>
        /// Filled only for SHRUNK images, during onStartup. The full image stays in m_images too.
        /// </summary>
        private Dictionary<string, ShrunkImage> m_shrunkimages;
		/// <summary>
		/// Normal, shrunk and localized images wait here until onStartup walks the list. One queued
		/// after that run is not loaded by this class, so fetchAsset gives it the placeholder.
		/// </summary>
		private List<BaseImage> imagesToLoad;
        /// <summary>
        /// Each sheet to cut at startup, with the sprite count it must yield.
        /// </summary>
        private Dictionary<AssetRequestRecord, int> uvsToLoad;

        /// <summary>
        /// The pack reader kept open for currentpath. Back-to-back loads from one pack reuse it,
        /// while switching packs closes it and opens another.
        /// </summary>
        ResourceLoader currentLoader;
        string currentpath = "";

        #endregion

        #region methods

        /// <summary>
        /// Starts from empty collections, which drops any images and queue entries held before.
        /// </summary>
        public override void initializeLoader()
        {
            m_images = new Dictionary<string, Image>();
            m_shrunkimages = new Dictionary<string, ShrunkImage>();
            imagesToLoad = new List<BaseImage>();
            uvsToLoad = new Dictionary<AssetRequestRecord, int>();
        }

        /// <summary>
        /// DEFERRED images, which are UV sprites, and FILL images are neither queued nor loaded
        /// here. Their data comes from loadUVAssetsIntoMemory, or they need none.
        /// </summary>
        public override void initializeAsset(BaseImage image)
        {
            if (image.ltype == BaseImage.loadType.NORMAL  || image.ltype== BaseImage.loadType.SHRUNK || image.ltype == BaseImage.loadType.LOCALIZED)
            {
                imagesToLoad.Add(image);
            }
            if (image.ltype == BaseImage.loadType.CARD)
            {
                // Loads during the BaseImage constructor, so a missing card asset throws out of
                // that constructor.
                loadAssetIntoMemory(image.path, image.assetURI);
            }
        }

        //UV assets
        public override BaseImage[] initializeAssetsFromUVs(string path, string assetURI, int spriteCount)
        {
            // Each sprite's URI has "_uv_" and its index appended, which is the key
            // loadUVAssetsIntoMemory stores it under. For example, "icons" with 3 sprites gives
            // "icons_uv_0" to "icons_uv_2".
            BaseImage[] ret = new BaseImage[spriteCount];
            for (int i = 0; i < ret.Length; i++)
            {
                // DEFERRED, so initializeAsset leaves these alone until the sheet is cut.
                ret[i] = new BaseImage(path, assetURI + "_uv_" + i.ToString(), BaseImage.loadType.DEFERRED);
            }

            AssetRequestRecord assetrec = new AssetRequestRecord();
            assetrec.path = path;
            assetrec.assetURI = assetURI;

            uvsToLoad.Add(assetrec, spriteCount);
            return ret;
        }

        /// <summary>
        /// Replaces %STATE% with normal, over and in, in that order. For example, "btn_%STATE%.png"
        /// gives "btn_normal.png", "btn_over.png" and "btn_in.png". Each one is a NORMAL image and
        /// is queued. A URI without the token yields three copies of the same asset.
        /// </summary>
        public override BaseImage[] initializeButtonAssets(string path, string assetURI)
        {
            BaseImage[] ret = new BaseImage[3];
            ret[0] = new BaseImage(path, assetURI.Replace(BaseImage.BUTTON_STATE,"normal"));
            ret[1] = new BaseImage(path, assetURI.Replace(BaseImage.BUTTON_STATE, "over"));
            ret[2] = new BaseImage(path, assetURI.Replace(BaseImage.BUTTON_STATE, "in"));
            return ret;
        }
        public override void loadAssetIntoMemory(string path, string assetURI)
        {
            // A change of pack closes the old reader first, so at most one reader is held in
            // currentLoader.
            if (currentpath != path)
            {
                currentpath = path;
                if (currentLoader != null)
                {
                    currentLoader.Close();
                }
                currentLoader = new ResourceLoader(currentpath);
            }

            // An absent key or a stored null both trigger a read, so a failed load is tried again
            // next time.
            if (!m_images.ContainsKey(path + assetURI) || m_images[path + assetURI] == null)
            {
                m_images[path + assetURI] = currentLoader.LoadImage(assetURI);
                //record usage
                if (m_images[path + assetURI] == null) {
                    // The null result is already stored under the key when this throws.
                    throw new System.Exception("Missing asset: " + path + assetURI);
                }

                else {
                    // For example, a 640 by 640 image records 409600.
                    long memuse = m_images[path + assetURI].Width * m_images[path + assetURI].Height;
                    if( ! mem_usage.ContainsKey(path+assetURI))
                    {
                        mem_usage.Add(path+assetURI,memuse);
                    }
                }
            }
        }

        /// <summary>
        /// Cuts one sheet into sprites and stores them under the same "_uv_" keys that
        /// initializeAssetsFromUVs handed out.
        /// </summary>
        private void loadUVAssetsIntoMemory(string path, string assetURI, int spritecount)
        {
            // Opens its own loader per sheet, closed once the sheet is cut, and leaves currentLoader
            // and currentpath as they are.
            ResourceLoader l = new ResourceLoader(path);
            Image[] ret = l.LoadImagesFromUV(assetURI);
            l.Close();
            // A wrong sprite count throws before any sprite is stored.
            if (ret.Length != spritecount)
            {
                throw new Exception("Found " + ret.Length + " sprites in " + assetURI + ". Expected " + spritecount);
            }
            else
            {
                for (int i = 0; i < ret.Length; i++)
                {
                    string loadURI = path + assetURI + "_uv_" + i;
                    if (m_images.ContainsKey(loadURI))
                    {
                        // Throws mid-loop, so sprites earlier in this sheet stay stored.
                        throw new Exception("loaded duplicated asset :" + loadURI);
                    }
                    else
                    {
                        m_images.Add(loadURI, ret[i]);
                    }
                    //record usage
                    long memuse = m_images[loadURI].Width * m_images[loadURI].Height;
                    if( ! mem_usage.ContainsKey(loadURI))
                    {
                        mem_usage.Add(loadURI,memuse);
                    }

                }
            }
        }

        public override void unloadAssetFromMemory(string path, string assetURI)
        {
            return; // we don't need to do per-asset unloads anymore
        }

        /// <summary>
        /// A missing or null entry gives a fresh 1x1 bitmap on each call, and it is not cached.
        /// </summary>
        public override Image fetchAsset(string path, string assetURI)
        {
            if (!m_images.ContainsKey(path + assetURI))
            {
                return new Bitmap(1,1);
            }
            if (m_images[path + assetURI] == null)
            {
                return new Bitmap(1, 1);
            }
            return m_images[path + assetURI];
        }

        /// <summary>
        /// A missing or null entry gives a new empty ShrunkImage, which is not cached.
        /// </summary>
        public override ShrunkImage fetchShrunkAsset(string path, string assetURI)
        {
            if (!m_shrunkimages.ContainsKey(path + assetURI))
            {
                return new ShrunkImage();
            }
            if (m_shrunkimages[path + assetURI] == null)
            {
                return new ShrunkImage();
            }
            return m_shrunkimages[path + assetURI];
        }

        public override void recordViewChange(string currentView)
        {
            this.currentView = currentView;
        }

        public override void onStartup()
        {
            // Every ShrunkImage.FromImage call happens between this Start and the Stop below.
            ShrunkImage.Start(154, 500);
            foreach (BaseImage image in imagesToLoad)
            {
                // Loading images in queue order means runs of the same pack reuse one open reader.
                loadAssetIntoMemory(image.path, image.assetURI);
                if (image.ltype == BaseImage.loadType.SHRUNK)
                {
                    // The shrunk copy is built from the full image that has just been loaded.
                    m_shrunkimages[image.path + image.assetURI] = ShrunkImage.FromImage(m_images[image.path + image.assetURI]);
                }
            }
            ShrunkImage.Stop();

            // Sheets are cut after the queue, each with its own reader, which leaves currentLoader
            // untouched.
            foreach (KeyValuePair<AssetRequestRecord, int> uvs in uvsToLoad)
            {
                AssetRequestRecord rec = uvs.Key;
                int spritecount = uvs.Value;
                loadUVAssetsIntoMemory(rec.path, rec.assetURI, spritecount);
            }

            if (currentLoader != null)
            {
                // Closed, and the path forgotten, so a later load opens its pack again.
                currentLoader.Close();
                currentpath = "";
            }
        }

        public override void OnApplicationClose()
        {
        }

        public override void updateLoad()
        {

        }
        #endregion
    }
}
