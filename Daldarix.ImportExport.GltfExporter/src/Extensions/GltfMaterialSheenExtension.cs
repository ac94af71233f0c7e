/*
 * Carries a sheen color as a Float3, a roughness factor and two texture IDs for the extension
 * whose name mName returns.
 */
using Daldarix.Exchange.Scene.Types;
using Float3 = Daldarix.Common.Base.Types.Float3;

namespace Daldarix.ImportExport.GltfExporter.Extensions
{
    public class GltfMaterialSheenExtension: GltfExtension
    {
        public override string mName
        {
            get { return "KHR_materials_sheen"; }
        }

        public Float3 sheenColorFactor
        {
            get;
            set;
        }

        public float sheenRoughnessFactor
        {
            get;
            set;
        }

        public int sheenColorTextureID
        {
            get;
            set;
        }

        public int sheenRoughnessTextureID
        {
            get;
            set;
        }

        public GltfMaterialSheenExtension() : base()
        {
            // The color starts at (0, 0, 0) and the roughness at 0. Both texture IDs start at -1,
            // the same starting value every sibling extension class gives its texture IDs.
            sheenColorFactor = new Float3(0f, 0f, 0f);
            sheenRoughnessFactor = 0f;
            sheenColorTextureID = -1;
            sheenRoughnessTextureID = -1;
        }

    }
}
