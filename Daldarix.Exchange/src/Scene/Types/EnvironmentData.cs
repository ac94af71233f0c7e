/*
 * Carries the environment of an exchanged scene as a data contract. The constructor fills in
 * defaults so that a new instance is complete. IsReference makes the serializer write an instance
 * reached more than once a single time and refer back to it. The sun's date is not kept as a
 * DateTime: SetSunTime splits it into a year and a fractional day of the year inside SunTime.
 */
using System;
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Common.Types.Animatable;

namespace Daldarix.Exchange.Scene.Types;

/// <summary>
/// The scene's surroundings: environment image and type, background and foreground plates,
/// ground reflection and shadow, and the physical sun and sky. Every animatable member starts
/// non-null, so callers can set DefaultValue on a new instance; SunTime starts at noon on 21 June
/// 2000.
/// </summary>
[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class EnvironmentData
{
    /// <summary>
    /// EnumMember on each value lets Type serialize by member name.
    /// </summary>
    [DataContract]
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum EnvironmentType
    {
        [EnumMember] Color,
        [EnumMember] Image,
        [EnumMember] Map,
        [EnumMember] Ibl,
        [EnumMember] Spherical,
        [EnumMember] SemiSpherical,
        [EnumMember] FloatingSphere,
        [EnumMember] Sky,
    }

    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public EnvironmentType Type { get; set; }

    /// <summary>
    /// The three TextureData members and the strings are not created by the constructor and stay
    /// null until assigned.
    /// </summary>
    [DataMember]
    public TextureData EnvironmentTextureData { get; set; }
    [DataMember]
    public TextureData BackgroundPlateTextureData { get; set; }
    [DataMember]
    public string BackgroundPlateName { get; set; }
    [DataMember]
    public bool BackgroundPlateFitToCamera { get; set; }
    [DataMember]
    public TextureData ForegroundPlateTextureData { get; set; }

    /// <summary>
    /// Both colours are RGBA: the background starts as opaque black and Color as opaque white.
    /// </summary>
    [DataMember]
    public AnimatableFloat4 BackgroundColor { get; set; }
    [DataMember]
    public AnimatableFloat4 Color { get; set; }
    [DataMember]
    public AnimatableFloat Brightness { get; set; }
    [DataMember]
    public AnimatableFloat GammaCorrection { get; set; }
    /// <summary>
    /// When set, the environment shows only in reflections and lighting, not behind the scene.
    /// </summary>
    [DataMember]
    public bool ShowInEnvironmentOnly { get; set; }
    [DataMember]
    public bool FlipImageX { get; set; }

    /// <summary>
    /// Rotation, ImageCenterHeight and the reflection members get no DefaultValue in the
    /// constructor, so they keep whatever their wrapper type starts with.
    /// </summary>
    [DataMember]
    public AnimatableFloat Rotation { get; set; }
    [DataMember]
    public AnimatableFloat Radius { get; set; }
    [DataMember]
    public AnimatableFloat ImageCenterHeight { get; set; }

    [DataMember]
    public AnimatableBool ReflectionEnabled { get; set; }
    [DataMember]
    public AnimatableFloat Reflectivity { get; set; }
    [DataMember]
    public AnimatableFloat ReflectionRoughness { get; set; }

    [DataMember]
    public bool EnableGroundShadow { get; set; }
    [DataMember]
    public bool FadedGroundShadow { get; set; }
    [DataMember]
    public AnimatableFloat ShadowIntensity { get; set; }

    [DataMember]
    public AnimatableFloat SunIntensity { get; set; }
    [DataMember]
    public AnimatableDateTime SunTime { get; set; }
    /// <summary>
    /// In hours.
    /// </summary>
    [DataMember]
    public double TimeZoneUtcOffset { get; set; }
    /// <summary>
    /// None of the location, haze, sun diameter, sky gamma and ground colour values are set by the
    /// constructor, so they all start at zero. The ground colour is one byte per channel, from 0 to
    /// 255.
    /// </summary>
    [DataMember]
    public double NorthLatitude { get; set; }
    [DataMember]
    public double EastLongitude { get; set; }
    [DataMember]
    public double Haze { get; set; }
    [DataMember]
    public double SunDia { get; set; }
    [DataMember]
    public double SkyGamma { get; set; }
    [DataMember]
    public byte GroundColorR { get; set; }
    [DataMember]
    public byte GroundColorG { get; set; }
    [DataMember]
    public byte GroundColorB { get; set; }

    /// <summary>
    /// DataContractSerializer does not call constructors when it reads, so these defaults apply
    /// only to instances created with new.
    /// </summary>
    public EnvironmentData()
    {
        BackgroundColor = new AnimatableFloat4 { DefaultValue = new Float4(0f, 0f, 0f, 1f), ColorMode = AnimatableFloat4.ColorModes.Rgba };
        Color = new AnimatableFloat4 { DefaultValue = new Float4(1f, 1f, 1f, 1f), ColorMode = AnimatableFloat4.ColorModes.Rgba };
        Brightness = new AnimatableFloat { DefaultValue = 1f };
        GammaCorrection = new AnimatableFloat { DefaultValue = 1f };
        Rotation = new AnimatableFloat();
        Radius = new AnimatableFloat { DefaultValue = 1f };
        ImageCenterHeight = new AnimatableFloat();
        ReflectionEnabled = new AnimatableBool();
        Reflectivity = new AnimatableFloat();
        ReflectionRoughness = new AnimatableFloat();
        ShadowIntensity = new AnimatableFloat { DefaultValue = 1f };
        SunIntensity = new AnimatableFloat { DefaultValue = 1f };
        // SunTime must exist before SetSunTime runs, because that method writes into its Year and
        // TimeSubYear members.
        SunTime = new AnimatableDateTime();
        SetSunTime(2000, 6, 21, 12, 0, 0);
    }

    /// <summary>
    /// Stores the date in SunTime as year and 1-based, fractional day of the year, for example
    /// Feb 1 at 12:00 as day 32.5.
    /// </summary>
    public void SetSunTime(int year, int month, int day, int hour, int minute, int second)
    {
        // Throws for an impossible date, such as day 30 of month 2, before anything is stored.
        DateTime dateTime = new DateTime(year, month, day, hour, minute, second);
        SunTime.Year.DefaultValue = year;
        // For 21 June 2000 at 12:00, 172.5 days have passed since 1 January, because 2000 is a
        // leap year, so 173.5 is stored.
        SunTime.TimeSubYear.DefaultValue = 1f + (float)(dateTime - new DateTime(year, 1, 1)).TotalDays;
    }
}
