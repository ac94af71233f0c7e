/*
 * Holds the values of the glTF specular-glossiness material extension and reports its extension
 * name through mName. The constructor starts with opaque black diffuse, zero specular and
 * glossiness, and texture IDs of -1, which mean no texture.
 */
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfSpecularGlossinessMaterialExtension : GltfExtension
    {
        public Float4 mDiffuseFactor { get; set; }
        public Float3 mSpecularFactor { get; set; }
        public float mGlossinessFactor { get; set; }
        public int mDiffuseFactorTextureID { get; set; }
        public int mSpecularGlossinessTextureID { get; set; }
        public GltfSpecularGlossinessMaterialExtension()
        {
            mDiffuseFactor = new Float4(0, 0, 0, 1);
            mSpecularFactor = new Float3(0, 0, 0);
            mGlossinessFactor = 0;
            mDiffuseFactorTextureID = -1;
            mSpecularGlossinessTextureID = -1;
        }

        public override string mName { get { return "KHR_materials_pbrSpecularGlossiness"; } }
    }
}
