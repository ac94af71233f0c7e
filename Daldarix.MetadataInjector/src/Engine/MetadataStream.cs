/*
 * Pairs a file name with an open Stream; both are set once in the constructor and are read-only.
 */
using System.IO;

namespace Daldarix.MetadataInjector.Engine
{
    public class MetadataStream
    {
        public string Filename { get; }

        public Stream Stream { get; }

        public MetadataStream(string filename, Stream stream)
        {
            this.Filename = filename;
            Stream = stream;
        }
    }
}
