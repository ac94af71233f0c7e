/*
 * Holds glTF texture transform values and reports the extension name through mName. The
 * constructor sets the identity transform: offset (0, 0), scale (1, 1) and rotation 0.
 */
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfTextureTransformMaterialExtension : GltfExtension
    {

        public Float2 mOffset { get; set; }
        public Float2 mScale { get; set; }
        public float mRotation { get; set; }
        public GltfTextureTransformMaterialExtension()
        {
            mOffset = new Float2(0.0f, 0.0f);
            mScale = new Float2(1.0f, 1.0f);
            mRotation = 0.0f;
        }
        public override string mName { get { return "KHR_texture_transform"; } }
    }
}
