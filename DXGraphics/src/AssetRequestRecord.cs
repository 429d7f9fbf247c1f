/*
 * Holds one asset request: a path, an asset URI and a memory count.
 */
namespace DXGraphics
{
    public class AssetRequestRecord
    {
        public string path;
        public string assetURI;
        public int memory;

    }
}
