/*
 * Declares a light's settings: color, positional and directional intensity, spotlight minimum and
 * maximum angles, a shadow switch and the light type. Every member is in the Appearance category,
 * which property grids use to group properties.
 */
using System.ComponentModel;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Project.Base
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface ILight
    {
        [Category("Appearance")]
        Color3 Color { get; set; }

        [Category("Appearance")]
        float PositionalIntensity { get; set; }

        [Category("Appearance")]
        float DirectionalIntensity { get; set; }

        [Category("Appearance")]
        float SpotLightMinAngle { get; set; }

        [Category("Appearance")]
        float SpotLightMaxAngle { get; set; }

        [Category("Appearance")]
        bool ShadowEnabled { get; set; }

        [Category("Appearance")]
        LightTypes LightType { get; set; }
    }
}
