/*
 * Public holder grouping an output file stream, its binary writer and a glTF buffer.
 */
using System.IO;

namespace Daldarix.ImportExport.GltfExporter
{
    public class DracoData
    {
        public FileStream mFout;
        public BinaryWriter mWout;
        public GltfBuffer mBuffer;
    }
}
