// Working replacement for the CustomSinks library's sink provider: put it into a client channel's
// sink provider chain (after the formatter) and it places a new TSink before the next sink.
using System.Runtime.Remoting.Channels;

namespace CustomSinks
{
    public class CustomClientSinkProvider<TSink> : IClientChannelSinkProvider where TSink : BaseCustomSink, new()
    {
        public IClientChannelSinkProvider Next { get; set; }

        public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
        {
            return new TSink { NextChannelSink = Next.CreateSink(channel, url, remoteChannelData) };
        }
    }
}
