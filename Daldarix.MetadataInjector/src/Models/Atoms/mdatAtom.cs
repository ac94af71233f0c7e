/*
 * Writes an "mdat" payload by streaming it from the source file instead of from Data. The file
 * path comes from the FileReference at the root of the atom tree. The payload is copied in
 * fixed-size chunks.
 */
using System;
using System.IO;
using Daldarix.MetadataInjector.Exceptions;

namespace Daldarix.MetadataInjector.Models.Atoms
{
    public class MdatAtom : BaseAtom
    {
        public MdatAtom(RawAtom parent) : base(parent, "mdat") {}

        protected override void WriteData(Stream stream)
        {
            // Walks up Parent links to the root FileReference. If the atom is not attached to one,
            // it throws.
            var reference = this.GetParentNodeOfType<FileReference>();
            if (reference == null)
            {
                throw new MissingFileReferenceNodeException();
            }

            using (var fileStream = File.OpenRead(reference.SourceFile))
            {
                // Skips this atom's header in the source so that only payload bytes are copied.
                // HeaderSize is 16 when a 64-bit size is in use, otherwise 8.
                fileStream.Position = SourceOffset + HeaderSize;

                long bytesRead = 0;
                const int chunkSize = 4096; //4k chunks
                var b = new byte[chunkSize];

                while (bytesRead < DesiredDataSize)
                {
                    // Never asks for more than what remains. For example, a DesiredDataSize of
                    // 10000 reads 4096, 4096, then 1808.
                    var requested = (int) Math.Min(chunkSize, DesiredDataSize - bytesRead);
                    var received = fileStream.Read(b, 0, requested);
                    if (received == 0)
                    {
                        return; // uh oh - we ran out of data!
                    }
                    bytesRead += received;
                    stream.Write(b, 0, received);
                }
            }
        }
    }
}
