using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Messaging;
using System.Text;
using CompressedSink;
using CompressedSinkServer;
using CustomSinks;
using Xunit;

/// <summary>
/// Tests in this collection run one after another, because they read counters that
/// CompressedClientSink keeps in static fields for the whole process.
/// </summary>
[CollectionDefinition("CompressedSink counters")]
public class CompressedSinkCounters { }

[Collection("CompressedSink counters")]
public class CompressedClientSinkTests
{
    [Fact]
    public void RemoteCallThroughTheCompressedChannelGivesTheResultAndSendsFewerRealBytes()
    {
        using (StandInServer server = new StandInServer())
        {
            // Priority 100 puts this channel ahead of lower-priority registered channels for the
            // server's URL; the binary formatter runs first, then the compressed sink.
            HttpClientChannel channel = new HttpClientChannel(new Hashtable { ["name"] = "compressed client", ["priority"] = 100 },
                new BinaryClientFormatterSinkProvider { Next = new CustomClientSinkProvider<CompressedClientSink>() });
            ChannelServices.RegisterChannel(channel, false);
            RemoteEcho echo;
            try
            {
                // GetObject builds the proxy's channel sinks from the channels registered now, so
                // unregistering straight after still leaves Echo going through the compressed
                // sink, and finally removes the channel even if GetObject throws.
                echo = (RemoteEcho)Activator.GetObject(typeof(RemoteEcho), server.Url);
            }
            finally
            {
                ChannelServices.UnregisterChannel(channel);
            }
            // The counters are read before the call and compared as differences, since earlier
            // remote calls in the process may have raised them.
            int rawSent = CompressedClientSink.rawDataSent, realSent = CompressedClientSink.realDataSent;
            int packetsSent = CompressedClientSink.packetsSent, packetsReceived = CompressedClientSink.packetsReceived;
            int rawReceived = CompressedClientSink.rawDataReceived, realReceived = CompressedClientSink.realDataReceived;
            string words = "villageID userName VillageName m_success returnData";

            Assert.Equal(words, echo.Echo(words));

            Assert.Equal(packetsSent + 1, CompressedClientSink.packetsSent);
            Assert.Equal(packetsReceived + 1, CompressedClientSink.packetsReceived);
            Assert.True(CompressedClientSink.realDataSent - realSent < CompressedClientSink.rawDataSent - rawSent);
            Assert.True(CompressedClientSink.rawDataReceived > rawReceived);
            // The reply must carry more than the echoed words, which are only part of the
            // serialized return message.
            Assert.True(CompressedClientSink.realDataReceived - realReceived > words.Length);
        }
    }

    [Theory]
    [InlineData("<!DOCTYPE html><html><body>Server Error in '/' Application.</body></html>", "html was returned!")]
    [InlineData("\u0001\u0000\u0002System.InvalidOperationException: the world is closed\u0000\u0003", "occurred\n\nSystem.InvalidOperationException: the world is closed\n\n")]
    public void HtmlOrExceptionReplyBecomesRemotingExceptionHoldingTheText(string reply, string expected)
    {
        IClientChannelSink sink = new CompressedClientSink { NextChannelSink = new ReplySink(Encoding.ASCII.GetBytes(reply)) };

        RemotingException error = Assert.Throws<RemotingException>(() =>
            sink.ProcessMessage(null, new TransportHeaders(), new MemoryStream(new byte[] { 1, 2, 3 }), out _, out _));

        Assert.Contains(expected, error.Message);
        // Trim strips the control characters 0 to 3 at both ends of the second reply, so the
        // exception text itself must be quoted; the HTML reply has none and is looked for whole.
        Assert.Contains(reply.Trim('\u0000', '\u0001', '\u0002', '\u0003'), error.Message);
    }

    private class ReplySink : BaseChannelSinkWithProperties, IClientChannelSink
    {
        private readonly byte[] reply;

        public ReplySink(byte[] reply)
        {
            this.reply = reply;
        }

        public IClientChannelSink NextChannelSink => null;

        public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream,
                                   out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            responseHeaders = new TransportHeaders();
            responseStream = new MemoryStream(reply);
        }

        public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream) => throw new NotSupportedException();

        public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream) => throw new NotSupportedException();

        public Stream GetRequestStream(IMessage msg, ITransportHeaders headers) => null;
    }
}

public class CompressionHelperTests
{
    private readonly CompressionHelper helper = new CompressionHelper();

    /// <summary>
    /// Reads from the stream's current position to its end, so the stream must be positioned at its
    /// data.
    /// </summary>
    private static byte[] Bytes(Stream stream)
    {
        MemoryStream copy = new MemoryStream();
        stream.CopyTo(copy);
        return copy.ToArray();
    }

    // Table words of both cases, a literal run past 127 bytes and bytes above 127.
    private static readonly byte[] Sample = Encoding.ASCII.GetBytes("villageID=7;VillageName=" + new string('.', 300) + ";m_success")
        .Concat(new byte[] { 0, 200, 255, 128 }).Concat(Encoding.ASCII.GetBytes("Version=1.0.0.0 xyz")).ToArray();

    [Fact]
    public void CompressThenDecompressGivesTheBytesBack()
    {
        Assert.Equal(Sample, Bytes(helper.Decompress(helper.Compress(new MemoryStream(Sample)))));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StripThenRebuildGivesTheBytesBack(bool hash)
    {
        byte[] stripped = Bytes(helper.StripStream(new MemoryStream(Sample), hash));

        // Stripping must shrink Sample both with and without the hash.
        Assert.True(stripped.Length < Sample.Length);
        Assert.Equal(Sample, Bytes(helper.RebuildStream(new MemoryStream(stripped), hash)));
    }

    [Fact]
    public void StripWithHashStoresTheStandardCrc32()
    {
        byte[] stripped = Bytes(helper.StripStream(new MemoryStream(Encoding.ASCII.GetBytes("123456789")), true));

        // 0xCBF43926 is the CRC-32 check value for the ASCII digits 1 to 9, read here as the Int32
        // at byte offset 4 of the stripped output.
        Assert.Equal(unchecked((int)0xCBF43926), BitConverter.ToInt32(stripped, 4));
    }

    [Fact]
    public void HashMismatchMarksByte24()
    {
        byte[] stripped = Bytes(helper.StripStream(new MemoryStream(Sample), true));
        // Flipping the lowest bit of byte 4, inside the stored CRC, fails the hash check and
        // leaves the data untouched.
        stripped[4] ^= 1;

        byte[] rebuilt = Bytes(helper.RebuildStream(new MemoryStream(stripped), true));

        // Rebuild still returns the data, with only Sample[24] changed to 'X';
        // "villageID=7;VillageName=" is 24 characters, so that byte is the first dot.
        Assert.Equal((byte)'X', rebuilt[24]);
        rebuilt[24] = Sample[24];
        Assert.Equal(Sample, rebuilt);
    }

    [Theory]
    [InlineData(true, new byte[] { 1, 0, 0, 0, 0 }, "truncated")]
    [InlineData(false, new byte[] { 255, 255, 255, 255 }, "invalid length")]
    [InlineData(false, new byte[] { 2, 0, 0, 0, 128 + 26, 0 }, "invalid table code")]
    [InlineData(false, new byte[] { 9, 0, 0, 0, 128 + 9, 1 }, "invalid table entry")]
    [InlineData(false, new byte[] { 2, 0, 0, 0, 128 + 9, 0 }, "exceeds its declared length")]
    [InlineData(false, new byte[] { 2, 0, 0, 0, 5, 65 }, "invalid literal run")]
    [InlineData(false, new byte[] { 3, 0, 0, 0, 1, 65 }, "does not match its declared length")]
    public void RebuildRejectsMalformedStreams(bool hash, byte[] stripped, string reason)
    {
        // Only the named phrase of each message is matched. With the hash on, the CRC fills bytes
        // 4 to 7, so the first case's five bytes stop inside it.
        InvalidDataException error = Assert.Throws<InvalidDataException>(() => helper.RebuildStream(new MemoryStream(stripped), hash));

        Assert.Contains(reason, error.Message);
    }
}
