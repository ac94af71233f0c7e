/*
 * Carries an emissive strength, an emissive color factor stored as a Float3, and a texture ID for
 * the extension whose name mName returns.
 */
using Daldarix.Exchange.Scene.Types;
using Float3 = Daldarix.Common.Base.Types.Float3;

namespace Daldarix.ImportExport.GltfExporter.Extensions
{
    public class GltfMaterialEmissiveStrengthExtension : GltfExtension
    {
        public override string mName
        {
            get { return "KHR_materials_emissive_strength"; }
        }

        public float emissiveStrength
        {
            get;
            set;
        }

        public Float3 emissiveFactor
        {
            get;
            set;
        }

        public int emissiveTextureID
        {
            get;
            set;
        }

        public GltfMaterialEmissiveStrengthExtension()
            : base()
        {
            emissiveStrength = 1.0f;
            emissiveTextureID = -1;
            // Strength starts at 1.0 while the color factor starts at (0, 0, 0). The alias at the
            // top fixes which Float3 type this property uses.
            emissiveFactor = new Float3(0f, 0f, 0f);
        }
    }
}
