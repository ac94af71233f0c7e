/*
 * Carries a specular factor, a specular color, and separate texture IDs for the factor and the
 * color, for the extension whose name mName returns.
 */
using Daldarix.Exchange.Scene.Types;
using Float3 = Daldarix.Common.Base.Types.Float3;

namespace Daldarix.ImportExport.GltfExporter.Extensions
{
    public class GltfMaterialSpecularExtension : GltfExtension
    {
        public override string mName
        {
            get { return "KHR_materials_specular"; }
        }

        public float specularFactor
        {
            get;
            set;
        }

        public int specularFactorTextureID
        {
            get;
            set;
        }

        public int specularColorTextureID
        {
            get;
            set;
        }

        public Float3 specularColor
        {
            get;
            set;
        }

        public GltfMaterialSpecularExtension()
            : base()
        {
            // The factor and the color start at 1.0 and (1, 1, 1) rather than zero. Both texture
            // IDs start at -1.
            specularFactor = 1.0f;
            specularColor = new Float3(1.0f, 1.0f, 1.0f);
            specularColorTextureID = -1;
            specularFactorTextureID = -1;
        }
    }
}
