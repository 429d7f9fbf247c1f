// Working replacement for zlib.net's ZOutputStream (that library is not served): only the members
// GraphicsMgr calls. Bytes written to it are zlib data; end() inflates them into the output stream
// through System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace zlib
{
    public class ZOutputStream : Stream
    {
        private readonly Stream output;
        private readonly MemoryStream input = new MemoryStream();

        public ZOutputStream(Stream output)
        {
            this.output = output;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            input.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            output.Flush();
        }

        /// <summary>Inflates all that was written: a two-byte zlib header, then deflate data.</summary>
        public void end()
        {
            if (input.Length < 2)
            {
                return;
            }
            input.Position = 2;
            using (DeflateStream inflater = new DeflateStream(input, CompressionMode.Decompress, true))
            {
                inflater.CopyTo(output);
            }
            input.SetLength(0);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
