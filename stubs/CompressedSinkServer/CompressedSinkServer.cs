// Stand-in for the game server's side of the compressed sink, which can't be had. It serves one
// remote object (RemoteEcho) on 127.0.0.1 over HTTP remoting, through a server sink that rebuilds
// each request with CompressionHelper.RebuildStream (with the hash) and returns each reply stripped
// (StripStream, header "Compd2") and then gzip-compressed (Compress, header "Compd"). It runs inside
// the calling process; Dispose stops it.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Messaging;
using CompressedSink;

namespace CompressedSinkServer
{
    public class RemoteEcho : MarshalByRefObject
    {
        public string Echo(string text)
        {
            return text;
        }
    }

    public class StandInServer : IDisposable
    {
        private readonly HttpServerChannel channel;
        private readonly RemoteEcho served = new RemoteEcho();

        /// <summary>The served object's URL.</summary>
        public string Url { get; }

        public StandInServer()
        {
            Hashtable properties = new Hashtable { ["port"] = 0, ["bindTo"] = "127.0.0.1", ["machineName"] = "127.0.0.1" };
            channel = new HttpServerChannel(properties, new ServerSinkProvider { Next = new BinaryServerFormatterSinkProvider() });
            string uri = Guid.NewGuid() + ".rem";
            RemotingServices.Marshal(served, uri);
            Url = channel.GetChannelUri() + "/" + uri;
        }

        public void Dispose()
        {
            RemotingServices.Disconnect(served);
            channel.StopListening(null);
        }

        private class ServerSinkProvider : IServerChannelSinkProvider
        {
            public IServerChannelSinkProvider Next { get; set; }

            public void GetChannelData(IChannelDataStore channelData)
            {
            }

            public IServerChannelSink CreateSink(IChannelReceiver channel)
            {
                return new ServerSink(Next.CreateSink(channel));
            }
        }

        private class ServerSink : BaseChannelSinkWithProperties, IServerChannelSink
        {
            private readonly CompressionHelper helper = new CompressionHelper();

            public ServerSink(IServerChannelSink next)
            {
                NextChannelSink = next;
            }

            public IServerChannelSink NextChannelSink { get; }

            public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders,
                Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
            {
                MemoryStream request = new MemoryStream();
                requestStream.CopyTo(request);
                request.Position = 0;
                ServerProcessing processing = NextChannelSink.ProcessMessage(sinkStack, requestMsg, requestHeaders,
                    helper.RebuildStream(request, true), out responseMsg, out responseHeaders, out responseStream);
                if (processing == ServerProcessing.Complete)
                {
                    responseStream.Position = 0;
                    responseStream = helper.Compress(helper.StripStream(responseStream, false));
                    responseHeaders["Compd2"] = "1";
                    responseHeaders["Compd"] = "1";
                }
                return processing;
            }

            public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
            {
                throw new NotSupportedException();
            }

            public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
            {
                return null;
            }
        }
    }
}
