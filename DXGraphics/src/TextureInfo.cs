/*
 * Gathers what is held for one loaded texture: its file name, the Direct3D texture and image
 * information, and optional sprite layout data with a memory stream.
 */
using SlimDX;
using SlimDX.Direct3D9;
using System.IO;

namespace DXGraphics
{
    public class TextureInfo
    {
            public string imageFilename;
            public string spritesFile = "";
            public Texture imageTexture;
            public ImageInformation imageinfo;
            public bool isSprites = false;
            public UVSpriteLoader spriteLoader = null;
            public MemoryStream ms = null;
    }
}
