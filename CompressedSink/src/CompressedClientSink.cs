#region Using directives

using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Threading;

using CustomSinks;
using CommonTypes;
#endregion

namespace CompressedSink
{
    /// <summary>
    /// Client sink that counts outgoing and incoming bytes and packets, strips requests, and
    /// restores replies. HTML or exception text in a reply becomes a RemotingException.
    /// </summary>
    public class CompressedClientSink : BaseCustomSink
    {

        /// <summary>
        /// Counters are static, so they total every instance in the process. Byte counts come from
        /// stream lengths cast to int.
        /// </summary>
        public static int rawDataSent = 0;
        public static int realDataSent = 0;
        public static int rawDataReceived = 0;
        public static int midDataReceived = 0;
        public static int realDataReceived = 0;
        public static int packetsSent = 0;
        public static int packetsReceived = 0;
        private static CompressionHelper compressionHelper = new CompressionHelper();

        #region Methods

        protected override void ProcessRequest(IMessage message, ITransportHeaders headers, ref Stream stream, ref Object state)
        {
            // Counted before stripping, so rawDataSent minus realDataSent is the size saved.
            Interlocked.Add(ref rawDataSent, (int)stream.Length);
            Interlocked.Increment(ref packetsSent);

            //Strip out useless sections of the stream first and update the
            //headers accordingly.
            stream = compressionHelper.StripStream(stream, true);
            Interlocked.Add(ref realDataSent, (int)stream.Length);
        }

        /// <summary>
        /// Decompression has to run before rebuilding, because the rebuild works on the
        /// decompressed bytes.
        /// </summary>
        protected override void ProcessResponse(IMessage message, ITransportHeaders headers, ref Stream stream, Object state)
        {
            Interlocked.Add(ref rawDataReceived, (int)stream.Length);
            Interlocked.Increment(ref packetsReceived);

            //Decompress the stream if it is compressed.
            if (headers["Compd"] != null)
            {
                stream = compressionHelper.Decompress(stream);
            }
            Interlocked.Add(ref midDataReceived, (int)stream.Length);

            //Reconstruct the stream if it has been stripped.
            if (headers["Compd2"] != null)
            {
                stream = compressionHelper.RebuildStream(stream, false);
            }
            Interlocked.Add(ref realDataReceived, (int)stream.Length);

            //Check for errors
            byte[] buf = new byte[200];
            // Peek at up to 199 bytes, then rewind so later reads start at the first byte.
            int readBytes = stream.Read(buf, 0, 199);
            if (readBytes > 0)
                stream.Position = 0;
            //This should end with an empty string, \0, but just in case.
            buf[199] = 0;

            //Determine the type of response received. Error or HTML recieved.
            //"<?xml " is always at the front of the XML response.
            //"<!DOCTYPE" is always at the front of the HTML response
            if ((buf[0] == '<' && buf[1] == '?' && buf[2] == 'x' && buf[3] == 'm' && buf[4] == 'l' && buf[5] == ' ') ||
               (buf[0] == '<' && buf[1] == '!' && buf[2] == 'D' && buf[3] == 'O' && buf[4] == 'C' && buf[5] == 'T'))
            {
                int i = 0;

                //Get the size of the stream.
                int temp = (int)stream.Length + 10;
                // Ten spare bytes, so reading Length + 9 takes the whole stream. temp then holds
                // the count actually read.
                byte[] tempBuf = new byte[temp];

                //Read everything into a buffer.
                temp = stream.Read(tempBuf, 0, temp - 1);

                //Create a string and filter the recieved chars so that they are valid.
                string error = "\n\n" + SK.Text("Remoting_Exception_HTML", "A RemoteException has occurred, html was returned!") + "\n\n";
                for (; i < (temp); i++)
                {
                    // Keeps byte values 20 to 127 (decimal), plus CR and LF.
                    if ((tempBuf[i] >= 20 && tempBuf[i] < 0x80) || (tempBuf[i] == '\r' || tempBuf[i] == '\n'))
                        error += (char)tempBuf[i];
                }
                error += "\n\n";

                //Throw the exception.
                throw new RemotingException(error);
            }
            else
            {
                // The bound keeps buf[i + 8] inside the bytes read. For example, with 199 bytes
                // read, i stops at 188.
                for (int i = 0; i < (readBytes - 10); i++)
                {
                    if (buf[i] == 'E' && buf[i + 1] == 'x' && buf[i + 2] == 'c' && buf[i + 3] == 'e' &&
                        buf[i + 4] == 'p' && buf[i + 5] == 't' && buf[i + 6] == 'i' && buf[i + 7] == 'o' &&
                        buf[i + 8] == 'n')
                    {
                        int temp = (int)stream.Length + 10;
                        byte[] tempBuf = new byte[temp];
                        // Read from position 0, so tempBuf offsets match buf and i still points at
                        // "Exception".
                        temp = stream.Read(tempBuf, 0, temp - 1);

                        //Find the start of the error message.
                        while ((tempBuf[i] >= 20 && tempBuf[i] < 0x80) || (tempBuf[i] == '\r' || tempBuf[i] == '\n'))
                        {
                            // Walk back to the start of the printable run that holds the match.
                            i--;
                            if (i < 0)
                                break;
                        }

                        //Skip the character before the message.
                        i++;

                        //Build the exception's string.
                        string error = "\n\n" + SK.Text("Remoting_Exception", "A RemoteException has occurred") + "\n\n";
                        for (; i < (temp); i++)
                        {
                            if ((tempBuf[i] >= 20 && tempBuf[i] < 0x80) || (tempBuf[i] == '\r' || tempBuf[i] == '\n'))
                                error += (char)tempBuf[i];
                        }
                        error += "\n\n";

                        //Throw the exception.
                        throw new RemotingException(error);
                    }
                }
            }
        }

        #endregion
    }
}
