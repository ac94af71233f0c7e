/*
 * Records an image source's IDs, URIs and MIME type. mID and mBufferViewID start at -1, and the
 * strings start null.
 */
namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfTextureSource
    {
        public int mID { get; set; }
        public string mURI { get; set; }
        public string mSourceURI { get; set; }
        public string mMimeType { get; set; }
        public int mBufferViewID { get; set; }
        public GltfTextureSource()
        {
            mID = -1;
            mBufferViewID = -1;
        }
    }
}
