/*
 * Carries a transmission factor that starts at 0 and a texture ID that starts at -1, for the
 * extension whose name mName returns. The base constructor runs before these assignments.
 */
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.ImportExport.GltfExporter.Extensions
{
    public class GltfMaterialTransmissionExtension : GltfExtension
    {
        public override string mName
        {
            get { return "KHR_materials_transmission"; }
        }

        public float transmissionFactor
        {
            get;
            set;
        }

        public int transmissionTextureID
        {
            get;
            set;
        }

        public GltfMaterialTransmissionExtension() : base()
        {
            transmissionFactor = 0f;
            transmissionTextureID = -1;
        }
    }

}
