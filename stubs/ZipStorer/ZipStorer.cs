// Stand-in for the single-file ZipStorer library: creates a zip archive and adds files to it through System.IO.Compression; compiled into 039.
using System;
using System.IO;
using System.IO.Compression;

namespace Daldarix.QueueServer.Common
{
    public class ZipStorer : IDisposable
    {
        public enum Compression
        {
            Store,
            Deflate
        }

        private readonly ZipArchive archive;

        private ZipStorer(ZipArchive archive)
        {
            this.archive = archive;
        }

        /// <summary>
        /// Creates the archive file, replacing any file of that name. The comment is not written.
        /// </summary>
        public static ZipStorer Create(string filename, string comment)
        {
            return new ZipStorer(new ZipArchive(File.Create(filename), ZipArchiveMode.Create));
        }

        /// <summary>
        /// Adds the file at pathname under filenameInZip, with forward slashes and no leading slash.
        /// </summary>
        public void AddFile(Compression method, string pathname, string filenameInZip, string comment)
        {
            var entryName = filenameInZip.Replace('\\', '/').TrimStart('/');
            var entry = archive.CreateEntry(entryName, method == Compression.Store ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
            entry.LastWriteTime = File.GetLastWriteTime(pathname);
            using (var input = File.OpenRead(pathname))
            using (var output = entry.Open())
            {
                input.CopyTo(output);
            }
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
