/*
 * Carries one value for the extension whose name mName returns: an index of refraction that starts
 * at 1.50.
 */
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.ImportExport.GltfExporter.Extensions
{
    public class GltfMaterialIORExtension : GltfExtension
    {
        public override string mName
        {
            get { return "KHR_materials_ior"; }
        }

        public float ior
        {
            get;
            set;
        }

        public GltfMaterialIORExtension() : base()
        {
            ior = 1.50f;
        }

    }
}
