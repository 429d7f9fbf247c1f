// Working replacement for the CustomSinks library, which no package registry serves: the client
// channel sink base. Each request goes through ProcessRequest before the next sink, and each reply
// through ProcessResponse after it, for synchronous and asynchronous calls. The reply reaches
// ProcessResponse read into memory, so its Length and Position can be used.
using System;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace CustomSinks
{
    public abstract class BaseCustomSink : BaseChannelSinkWithProperties, IClientChannelSink
    {
        /// <summary>Set by the provider that puts this sink into a channel's chain.</summary>
        public IClientChannelSink NextChannelSink { get; set; }

        protected abstract void ProcessRequest(IMessage message, ITransportHeaders headers, ref Stream stream, ref Object state);

        protected abstract void ProcessResponse(IMessage message, ITransportHeaders headers, ref Stream stream, Object state);

        public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream,
                                   out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            Object state = null;
            ProcessRequest(msg, requestHeaders, ref requestStream, ref state);
            NextChannelSink.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);
            responseStream = InMemory(responseStream);
            ProcessResponse(msg, responseHeaders, ref responseStream, state);
        }

        public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            Object state = null;
            ProcessRequest(msg, headers, ref stream, ref state);
            sinkStack.Push(this, Tuple.Create(msg, state));
            NextChannelSink.AsyncProcessRequest(sinkStack, msg, headers, stream);
        }

        public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, Object state, ITransportHeaders headers, Stream stream)
        {
            Tuple<IMessage, Object> call = (Tuple<IMessage, Object>)state;
            try
            {
                stream = InMemory(stream);
                ProcessResponse(call.Item1, headers, ref stream, call.Item2);
            }
            catch (Exception e)
            {
                sinkStack.DispatchException(e);
                return;
            }
            sinkStack.AsyncProcessResponse(headers, stream);
        }

        private static Stream InMemory(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            stream.Close();
            copy.Position = 0;
            return copy;
        }

        public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
        {
            // The whole request is rewritten in ProcessRequest, so the formatter writes to its own stream.
            return null;
        }
    }
}
