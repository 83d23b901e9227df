// Stand-in for the Unity.IO.Compression plug-in: hands on to System.IO.Compression.
namespace Unity.IO.Compression
{
}
namespace Unity.IO.Compression { public class GZipStream { } }
