/*
 * Names the glTF unlit-material extension by returning its identifier from mName.
 */
namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfUnlitMaterialExtension : GltfExtension
    {
        public override string mName => "KHR_materials_unlit";
    }
}
