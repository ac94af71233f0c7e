// Stand-in for SharpDX.D3DCompiler (not served): the callback that opens #include files for the preprocessor.
using System.IO;

namespace SharpDX.D3DCompiler
{
    public interface Include : ICallbackable
    {
        Stream Open(IncludeType type, string fileName, Stream parentStream);

        void Close(Stream stream);
    }

    public enum IncludeType
    {
        Local,
        System
    }
}
