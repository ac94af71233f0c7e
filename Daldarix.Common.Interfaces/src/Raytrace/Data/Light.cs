using System.Reflection;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// A Hyperion Data Description Light object that can be serialized into a
    /// Data Description file (.hydd), but not into an IR file.
    /// </summary>
    public class Light : AttributeSet
    {
        // These are attributes, that don't actually get serialized into the
        // light *object*, but are used to construct the HD light material.
        public const string LightMaterial = "material";
        /// <summary>
        /// These keys are used to build the light material and are not stored on the light object.
        /// </summary>
        public const string LightColor = "light_color";
        public const string LightIntensity = "intensity";
        public const string LightSpread = "spread";
        public const string LightVisible = "visible";
        public const string LightIesProfile = "ies_profile";

        #region Public Variables

        /// <summary>
        /// Hyperion light type.
        /// </summary>
        public LightTypes LightType { get; set; }

        /// <summary>
        /// Area size (usually only radius)
        /// </summary>
        public double AreaSize { get; set; }

        /// <summary>
        /// Auxilary area shape value (if needed).
        /// </summary>
        public LightShapes LightShape { get; set; }

        /// <summary>
        /// X axis size (used in rectangle and cylinder).
        /// </summary>
        public double x { get; set; }

        /// <summary>
        /// Y axis size (used in rectangle and cylinder).
        /// </summary>
        public double y { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Object constructor.
        /// </summary>
        public Light()
        {
            // A new light is infinite with no area shape until it is configured.
            LightType = LightTypes.Infinite;
            LightShape = LightShapes.AreaNone;
        }

        #endregion

        #region Enums

        /// <summary>
        /// Light type enumerations.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum LightTypes
        {
            Point, Infinite
        }

        /// <summary>
        /// Light shape enumerations.
        /// </summary>
        public enum LightShapes
        {
            AreaNone, AreaRectangle, AreaDisc, AreaSphere, AreaCylinder
        }

        #endregion
    }
}
