/*
 * Carries the settings for the extension whose name mName returns: an iridescence factor, an IOR,
 * a minimum and a maximum thickness, and two texture IDs. All are plain auto-properties with no
 * checks.
 */
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.ImportExport.GltfExporter.Extensions
{
    public class GltfMaterialIridescenceExtension : GltfExtension
    {
        public override string mName
        {
            get { return "KHR_materials_iridescence"; }
        }

        public float iridescenceFactor
        {
            get;
            set;
        }

        public float iridescenceIOR
        {
            get;
            set;
        }

        public float iridescenceThicknessMinimum
        {
            get;
            set;
        }

        public float iridescenceThicknessMaximum
        {
            get;
            set;
        }

        public int iridescenceThicknessTextureID
        {
            get;
            set;
        }

        public int iridescenceTextureID
        {
            get;
            set;
        }

        public GltfMaterialIridescenceExtension() : base()
        {
            iridescenceFactor = 0f;
            iridescenceIOR = 1.30f;
            // The int literals 100 and 400 convert implicitly to float. Nothing here enforces that
            // the minimum stays below the maximum.
            iridescenceThicknessMinimum = 100;
            iridescenceThicknessMaximum = 400;
            iridescenceThicknessTextureID = -1;
            iridescenceTextureID = -1;
        }

    }
}
