/*
 * Describes one glTF buffer by URI, id and byte length; the id defaults to -1 and the length to 0.
 */
namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfBuffer
    {
        public string mURI { get; set; }
        public int mID { get; set; }
        public long mByteLenght { get; set; }

        public GltfBuffer()
        {
            mByteLenght = 0;
            mID = -1;
        }
    }
}
