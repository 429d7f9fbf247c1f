/*
 * Checks ShieldFactory's world and player downloads against a server fixture that serves files put
 * under world/, bin/, worldx/ and binx/. A world file is a set of records joined by Cat, one per
 * player id, and the whole file is rejected on a duplicate id or a bad length. Tests that change
 * statics such as HTTP_only or constants.URL_worldbin restore them in finally. Async calls go
 * through Wait, which fails the test if the callback never fires.
 */
using System;
using System.Threading;
using Stronghold.ShieldClient;
using Xunit;
using static ShieldData;

[Collection("Shield")]
public class ShieldFactoryTests
{
    private readonly ShieldServerFixture server;

    public ShieldFactoryTests(ShieldServerFixture server)
    {
        this.server = server;
    }

    private static void Wait(Action<ShieldFactory.AsyncDelegate> download)
    {
        var done = new ManualResetEventSlim();
        download(() => done.Set());
        // Failed downloads must call back too, or this 20-second wait fails the test.
        Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
    }

    [Fact]
    public void WorldFileOfSeveralRecordsGivesEachPlayersShieldSync()
    {
        server.Put("world/11.bin", Cat(Record(7, Plain(1, 9)), Record(8, Plain(2, 14))));
        var factory = new ShieldFactory();
        // A new factory has no world, so it needs a refresh; after the download it does not need
        // one within a day.
        Assert.True(factory.WorldsRequireRefresh(TimeSpan.FromDays(1)));

        factory.downloadWorldShieldsSync(11);

        Assert.True(factory.WorldAvailable);
        Assert.False(factory.WorldsRequireRefresh(TimeSpan.FromDays(1)));
        Assert.True(factory.isWorldShieldAvailable(7));
        // Player 9 has no record in the file, so getWorldShield gives null.
        Assert.False(factory.isWorldShieldAvailable(9));
        Assert.Null(factory.getWorldShield(9));
        Assert.Contains("<g id=\"plain_", factory.getWorldShield(7).getString());
        Assert.Contains("<g id=\"perpale_", factory.getWorldShield(8).getString());
    }

    [Fact]
    public void WorldFileDownloadsAsync()
    {
        server.Put("world/12.bin", Cat(Record(7, Plain(1, 9)), Record(8, Plain(2, 14))));
        var factory = new ShieldFactory();

        Wait(callback => factory.downloadWorldShieldsAsync(12, callback));

        Assert.True(factory.WorldAvailable);
        // Both records in the file are kept.
        Assert.Equal(2, factory.WorldShields.Count);
        Assert.Contains("<g id=\"perpale_", factory.getWorldShield(8).getString());
    }

    [Fact]
    public void DuplicatePlayerOrBadRecordLengthLeavesWorldUnavailable()
    {
        server.Put("world/13.bin", Cat(Record(7, Plain(1, 9)), Record(7, Plain(2, 14))));
        byte[] tooLong = Record(8, Plain(1, 9));
        // Raising byte 3 of the second record gives it a length that no longer fits the data that
        // follows.
        tooLong[3] += 1;
        server.Put("world/14.bin", Cat(Record(7, Plain(1, 9)), tooLong));

        var duplicate = new ShieldFactory();
        duplicate.downloadWorldShieldsSync(13);
        var badLength = new ShieldFactory();
        badLength.downloadWorldShieldsSync(14);

        // The duplicate drops the whole file, so even the first record for player 7 is missing.
        Assert.False(duplicate.WorldAvailable);
        Assert.Null(duplicate.getWorldShield(7));
        Assert.False(badLength.WorldAvailable);
        Assert.False(badLength.isWorldShieldAvailable(7));
    }

    [Fact]
    public void PlayerShieldDownloadsSyncAndAsync()
    {
        server.Put("bin/abc.bin", Record(0, Plain(1, 9)));
        var factories = new[] { new ShieldFactory(), new ShieldFactory(), new ShieldFactory() };
        Assert.Null(factories[0].getPlayerShield());

        Wait(callback => factories[0].downloadPlayerShieldAsync("abc", callback));
        Wait(callback => factories[1].downloadPlayerShieldAsync("abc", callback));
        // Each async download hands its connection back, so a third request is not kept waiting.
        factories[2].downloadPlayerShieldSync("abc");

        foreach (ShieldFactory factory in factories)
        {
            Assert.True(factory.PlayerAvailable);
            Assert.Contains("fill=\"rgb(255,12,0)\"", factory.getPlayerShield().getString());
        }
    }

    [Fact]
    public void HttpOnlyDownloadsFromTheUrlxPrefixes()
    {
        server.Put("worldx/15.bin", Record(7, Plain(1, 9)));
        server.Put("binx/def.bin", Record(0, Plain(1, 9)));
        var factory = new ShieldFactory();
        // HTTP_only is static and moves every download to the worldx/ and binx/ paths, so finally
        // resets it even if a download throws.
        ShieldFactory.HTTP_only = true;
        try
        {
            factory.downloadWorldShieldsSync(15);
            Wait(callback => factory.downloadPlayerShieldAsync("def", callback));
        }
        finally
        {
            ShieldFactory.HTTP_only = false;
        }

        Assert.True(factory.isWorldShieldAvailable(7));
        Assert.True(factory.PlayerAvailable);
    }

    [Fact]
    public void FailedDownloadLeavesShieldsUnavailable()
    {
        var factory = new ShieldFactory();

        // Nothing was put under these names, so the server answers 404 and both flags stay false.
        factory.downloadWorldShieldsSync(404);
        factory.downloadPlayerShieldSync("missing");
        Assert.False(factory.WorldAvailable);
        Assert.False(factory.PlayerAvailable);

        Wait(callback => factory.downloadPlayerShieldAsync("missing", callback));
        Assert.False(factory.PlayerAvailable);
        Assert.Null(factory.getPlayerShield());
        // LastErrorString is static and keeps the text of the latest failure.
        Assert.Contains("404", ShieldFactory.LastErrorString);
    }

    [Fact]
    public void WorldRequestThatCannotStartStillCallsBackAndLetsTheNextOneRun()
    {
        server.Put("world/17.bin", Record(7, Plain(1, 9)));
        var factory = new ShieldFactory();
        string address = constants.URL_worldbin;
        // A URL without a scheme stops the request before it starts.
        constants.URL_worldbin = "no scheme/";
        try
        {
            Wait(callback => factory.downloadWorldShieldsAsync(17, callback));
        }
        finally
        {
            constants.URL_worldbin = address;
        }
        Assert.False(factory.WorldAvailable);

        // With the address restored, the same request succeeds, so the failed start did not block
        // later requests.
        Wait(callback => factory.downloadWorldShieldsAsync(17, callback));
        Assert.True(factory.isWorldShieldAvailable(7));
    }

    [Fact]
    public void ClearingLetsTheNextDownloadFetchAgain()
    {
        server.Put("world/16.bin", Record(7, Plain(1, 9)));
        server.Put("bin/ghi.bin", Record(0, Plain(1, 9)));
        var factory = new ShieldFactory();
        factory.downloadWorldShieldsSync(16);
        factory.downloadPlayerShieldSync("ghi");
        server.Put("world/16.bin", Record(8, Plain(1, 9)));

        // The world is already available, so this call keeps player 7 and does not fetch the
        // changed file.
        factory.downloadWorldShieldsSync(16);
        Assert.True(factory.isWorldShieldAvailable(7));

        // Only the world is dropped here; the player shield stays until clear.
        factory.clearWorld();
        Assert.False(factory.WorldAvailable);
        Assert.Null(factory.getWorldShield(7));
        Assert.True(factory.PlayerAvailable);
        factory.downloadWorldShieldsSync(16);
        Assert.True(factory.isWorldShieldAvailable(8));
        Assert.False(factory.isWorldShieldAvailable(7));

        factory.clear();
        Assert.False(factory.WorldAvailable);
        Assert.False(factory.PlayerAvailable);
        Assert.Null(factory.getPlayerShield());
    }
}
