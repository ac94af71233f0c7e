/*
 * Carries the settings for the KHR_materials_clearcoat extension, whose name mName returns: two
 * float factors and three texture IDs, one each for the coat, its roughness and its normal.
 */
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.ImportExport.GltfExporter.Extensions
{
    public class GltfMaterialClearCoatExtension : GltfExtension
    {
        public override string mName
        {
            get { return "KHR_materials_clearcoat"; }
        }

        public float clearcoatFactor
        {
            get;
            set;
        }

        public float clearcoatRoughnessFactor
        {
            get;
            set;
        }

        public int clearcoatTextureID
        {
            get;
            set;
        }

        public int clearcoatRoughnessTextureID
        {
            get;
            set;
        }

        public int clearcoatNormalTextureID
        {
            get;
            set;
        }

        public GltfMaterialClearCoatExtension() : base()
        {
            clearcoatFactor = 0f;
            clearcoatRoughnessFactor = 0f;
            // A new instance starts with both factors at 0 and all three texture IDs at -1.
            // Nothing here checks ranges, so any float or int a caller assigns is kept as is.
            clearcoatTextureID = -1;
            clearcoatRoughnessTextureID = -1;
            clearcoatNormalTextureID = -1;
        }

    }

}
