/*
 * Holds a sky and environment settings bag made of plain auto-properties: float levels, WPF
 * colors, and on/off switches. It has no behavior, validation or change notification.
 */
namespace Daldarix.Common.DataModel.Currents
{
    using System.Windows.Media;

    public class SimpleSkySettings
    {
        /// <summary>
        /// No range is enforced, so any float, even negative or NaN, is stored as given.
        /// </summary>
        public float Haze { get; set; }

        public float RedBlueShift { get; set; }

        public float Saturation { get; set; }

        public float HorizontialBlur { get; set; }

        public float SunBrightness { get; set; }

        public float SunDiameter { get; set; }

        public float SunGlow { get; set; }

        /// <summary>
        /// The Color values are System.Windows.Media structs, so an unset one defaults to all
        /// channels zero.
        /// </summary>
        public Color FloorColor { get; set; }

        public Color NightColor { get; set; }

        public float Radius { get; set; }

        public bool FlattenFloor { get; set; }

        public Color BackgroundColor { get; set; }

        public float Brightness { get; set; }

        public float Size { get; set; }

        /// <summary>
        /// Rotation is the only double, and the other numeric settings are float.
        /// </summary>
        public double Rotation { get; set; }

        public float Reflectivity { get; set; }

        public float GroundReflectionRoughness { get; set; }

        public bool EnableCaustics { get; set; }

        public float FloorCausticsLevel { get; set; }

        public bool EnableRefractBackplate { get; set; }

        public bool EnableGroundShadow { get; set; }

        public bool ShowGrid { get; set; }

        public bool CullBelowGround { get; set; }
    }
}
