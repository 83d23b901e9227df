// Stand-in for the Unity.IO.Compression plug-in: hands on to System.IO.Compression.
using System.IO;

namespace Unity.IO.Compression
{
    public enum CompressionMode { Decompress, Compress }

    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen)
            : base(stream, (System.IO.Compression.CompressionMode)mode, leaveOpen) { }
    }
}
