/*
 * Carries a thickness factor, an attenuation distance, an attenuation color as a Float3, and a
 * thickness texture ID for the extension whose name mName returns.
 */
using Daldarix.Exchange.Scene.Types;
using Float3 = Daldarix.Common.Base.Types.Float3;

namespace Daldarix.ImportExport.GltfExporter.Extensions
{
    public class GltfMaterialVolumeExtension : GltfExtension
    {
        public override string mName
        {
            get { return "KHR_materials_volume"; }
        }

        public float thicknessFactor
        {
            get;
            set;
        }

        public float attenuationDistance
        {
            get;
            set;
        }

        public Float3 attenuationColor
        {
            get;
            set;
        }

        public int thicknessTextureID
        {
            get;
            set;
        }

        public GltfMaterialVolumeExtension() : base()
        {
            thicknessFactor = 0f;
            // Attenuation distance starts at 5000 and the color at (1, 1, 1), while the thickness
            // factor starts at 0. Each property accepts any float, including zero or negative
            // values.
            attenuationDistance = 5000f;
            // thicknessTextureID is set to -1, meaning no thickness texture.
            thicknessTextureID = -1;
            attenuationColor = new Float3(1.0f, 1.0f, 1.0f);
        }
    }

}
