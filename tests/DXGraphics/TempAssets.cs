using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Xml.Serialization;
using DXGraphics;

/// <summary>
/// Test data made on the spot in a temp folder: bitmaps, XML UV files and .resources packs.
/// </summary>
public sealed class TempAssets : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "dxg-" + Guid.NewGuid().ToString("N"));

    public TempAssets()
    {
        Directory.CreateDirectory(Dir);
    }

    public string PathOf(string name)
    {
        return Path.Combine(Dir, name);
    }

    /// <summary>Writes a pack from name, value pairs and returns its path.</summary>
    public string Pack(string name, params object[] namesAndValues)
    {
        string file = PathOf(name);
        using (ResourceWriter writer = new ResourceWriter(file))
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                writer.AddResource((string)namesAndValues[i], namesAndValues[i + 1]);
            }
        }
        return file;
    }

    public static Bitmap Filled(int width, int height, Color color)
    {
        Bitmap bitmap = new Bitmap(width, height);
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            g.Clear(color);
        }
        return bitmap;
    }

    /// <summary>An 8x4 sheet: columns 0-2 red, columns 3-7 blue.</summary>
    public static Bitmap Sheet()
    {
        Bitmap sheet = Filled(8, 4, Color.Blue);
        using (Graphics g = Graphics.FromImage(sheet))
        {
            g.FillRectangle(Brushes.Red, 0, 0, 3, 4);
        }
        return sheet;
    }

    public static TextureAreaData Area(string tag, int x, int y, int width, int height)
    {
        return new TextureAreaData { tagString = tag, xOfset = x, yOfset = y, width = width, height = height };
    }

    /// <summary>The sheet's UV file: a tagged 3x4 red cell and an untagged 5x2 blue one.</summary>
    public static byte[] SheetUV(string texturePath)
    {
        return UVXml(texturePath, Area("red", 0, 0, 3, 4), Area("", 3, 0, 5, 2));
    }

    public static byte[] UVXml(string texturePath, params TextureAreaData[] areas)
    {
        UVSaveData data = new UVSaveData { TexturePath = texturePath };
        data.UVAreaList.AddRange(areas);
        MemoryStream ms = new MemoryStream();
        new XmlSerializer(typeof(UVSaveData)).Serialize(ms, data);
        return ms.ToArray();
    }

    public void Dispose()
    {
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
