using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stronghold.ShieldClient;
using Stubs;
using Xunit;

// ShieldFactory.HTTP_only, the URL settings and the element tables are static: the shield tests run in one collection.
[CollectionDefinition("Shield")]
public class ShieldCollection : ICollectionFixture<ShieldServerFixture> { }

public class ShieldServerFixture : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "shields-" + Guid.NewGuid().ToString("N"));
    private readonly ShieldFileServer server;

    public ShieldServerFixture()
    {
        Directory.CreateDirectory(folder);
        server = new ShieldFileServer(folder);
        constants.URL_worldbin = server.Prefix + "world/";
        constants.URLX_worldbin = server.Prefix + "worldx/";
        constants.URL_bin = server.Prefix + "bin/";
        constants.URLX_bin = server.Prefix + "binx/";
    }

    public void Put(string path, byte[] data)
    {
        string file = Path.Combine(folder, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, data);
    }

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(folder, true);
    }
}

// Shield bytes as Shield(byte[]) reads them: 4 skipped bytes, field, ordinary, subordinary, charge count, extended flag,
// the charges, then the field, ordinary and subordinary colours, each a count and palette indices.
static class ShieldData
{
    public static byte[] Cat(params object[] parts)
    {
        var list = new List<byte>();
        foreach (object part in parts)
        {
            if (part is byte[] bytes) list.AddRange(bytes);
            else list.Add(Convert.ToByte(part));
        }
        return list.ToArray();
    }

    public static byte[] I16(int value) => BitConverter.GetBytes((short)value);

    public static byte[] BigEndian(int value) => Enumerable.Reverse(BitConverter.GetBytes(value)).ToArray();

    public static byte[] Charge(int id, int x, int y, int exponent, int mantissa, params byte[] colours)
        => Cat(id, I16(x), I16(y), I16(exponent), I16(mantissa), colours.Length, colours);

    public static byte[] Plain(int field, int colour, params byte[] tail)
        => Cat(0, 0, 0, 0, field, 0, 0, 0, 0, 1, colour, 0, 0, tail);

    // A world file record, which is also the whole of a player file: big-endian length, big-endian player id, shield bytes.
    public static byte[] Record(int playerId, byte[] shield)
        => Cat(BigEndian(shield.Length), BigEndian(playerId), shield.Skip(4).ToArray());
}
