/*
 * Carries a material's appearance values as plain settable properties with no logic or validation,
 * so the code that fills it decides their ranges and units.
 */
using Daldarix.LocalizationResources;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Daldarix.Exchange.SolidWorksUtils
{
    public class AppearanceProps
    {
        /// <summary>
        /// Each of the three colors is a Float3 triple, stored as given without conversion or
        /// clamping.
        /// </summary>
        public Daldarix.Exchange.Common.Types.Float3 MaterialColor { get; set; }
        public Daldarix.Exchange.Common.Types.Float3 VisualPropsColor { get; set; }
        public Daldarix.Exchange.Common.Types.Float3 SpecularColor { get; set; }
        public bool BlurryReflection { get; set; }
        public float Roughness { get; set; }
        public float Reflectivity { get; set; }
        public float IndexOfRefraction { get; set; }
        public float LuminousIntensity { get; set; }
        /// <summary>
        /// Nothing here checks this identifier or links it to the other values.
        /// </summary>
        public ulong MaterialId { get; set; }
    }
}
