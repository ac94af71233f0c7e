/*
 * Describes one scene light. It holds the light's type, animatable intensity color, direction,
 * position and focal point, spot cone limits and area or cylinder dimensions. It also holds Active
 * and Visible flags and an IES profile string. The constructor gives all eleven animatable members
 * a default value, so a new instance is a usable point light before a reader or importer
 * overwrites anything. IsReference keeps one shared LightData instance as a single object through
 * serialization.
 */
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Exchange.Scene.Types;

[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class LightData
{
    /// <summary>
    /// Under a DataContract enum, only members marked EnumMember can be serialized. A new light
    /// type needs the attribute too.
    /// </summary>
    [DataContract]
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum LightType
    {
        [EnumMember] Point,
        [EnumMember] Directional,
        [EnumMember] Spot,
        [EnumMember] Sphere,
        [EnumMember] Rectangle,
        [EnumMember] Disc,
        [EnumMember] Cylinder
    }

    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public LightType Type { get; set; }

    [DataMember]
    public AnimatableFloat4 LightIntensity { get; set; }

    [DataMember]
    public AnimatableFloat3 LightDirection { get; set; }
    [DataMember]
    public AnimatableFloat3 LightPosition { get; set; }
    [DataMember]
    public AnimatableFloat3 LightFocalPoint { get; set; }

    [DataMember]
    public AnimatableFloat SpotAngleMin { get; set; }
    [DataMember]
    public AnimatableFloat SpotAngleMax { get; set; }

    [DataMember]
    public AnimatableFloat AreaSize { get; set; }
    [DataMember]
    public AnimatableFloat AreaLightWidth { get; set; }
    [DataMember]
    public AnimatableFloat AreaLightLength { get; set; }
    [DataMember]
    public AnimatableFloat AreaLightLengthCylinder { get; set; }
    [DataMember]
    public AnimatableFloat AreaLightRadiusCylinder { get; set; }

    [DataMember]
    public bool Active { get; set; }
    [DataMember]
    public bool Visible { get; set; }
    [DataMember]
    public string IESProfile { get; set; }

    public LightData()
    {
        // A new light is an active point light.
        Type = LightType.Point;
        Active = true;

        // The default intensity is mid grey, 0.5 in each color channel, with 1.0 in the fourth
        // component. ColorMode Rgba marks all four components as color.
        LightIntensity = new AnimatableFloat4()
        {
            DefaultValue = new Float4(0.5f, 0.5f, 0.5f, 1.0f),
            ColorMode = AnimatableFloat4.ColorModes.Rgba
        };

        // The default direction points along negative Y. The default position is (15, 15, 0),
        // aimed at the origin as focal point.
        LightDirection = new AnimatableFloat3 { DefaultValue = new Float3(0.0f, -1.0f, 0.0f) };
        LightPosition = new AnimatableFloat3 { DefaultValue = new Float3(15.0f, 15.0f, 0.0f) };
        LightFocalPoint = new AnimatableFloat3 { DefaultValue = new Float3(0.0f, 0.0f, 0.0f) };

        // Spot angles start at 0.05 and 0.3, so the minimum stays below the maximum.
        SpotAngleMin = new AnimatableFloat { DefaultValue = 0.05f };
        SpotAngleMax = new AnimatableFloat { DefaultValue = 0.3f };

        // AreaSize starts at 1.0, while each area and cylinder dimension starts at 0.1.
        AreaSize = new AnimatableFloat { DefaultValue = 1.0f };
        AreaLightWidth = new AnimatableFloat { DefaultValue = 0.1f };
        AreaLightLength = new AnimatableFloat { DefaultValue = 0.1f };

        AreaLightLengthCylinder = new AnimatableFloat { DefaultValue = 0.1f };
        AreaLightRadiusCylinder = new AnimatableFloat { DefaultValue = 0.1f };

        // Visible starts false even though Active starts true. IESProfile starts as an empty
        // string rather than null.
        Visible = false;
        IESProfile = "";
    }
}
