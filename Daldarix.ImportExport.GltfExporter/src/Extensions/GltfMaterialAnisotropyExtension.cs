/*
 * Holds the settings for the KHR_materials_anisotropy extension, whose name mName returns: a
 * strength, a rotation and a texture ID. The constructor sets both floats to 0 and the texture ID
 * to -1.
 */
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.ImportExport.GltfExporter.Extensions
{
    public class GltfMaterialAnisotropyExtension : GltfExtension
    {
        public override string mName
        {
            get { return "KHR_materials_anisotropy"; }
        }

        public float anisotropyStrength
        {
            get;
            set;
        }

        public float anisotropyRotation
        {
            get;
            set;
        }

        public int anisotropyTextureID
        {
            get;
            set;
        }

        public GltfMaterialAnisotropyExtension() : base()
        {
            anisotropyStrength = 0f;
            anisotropyRotation = 0f;
            anisotropyTextureID = -1;
        }

    }
}
