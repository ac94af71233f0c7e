/*
 * Declares the shared enumerations for camera angles, render setup, capture modes and engines,
 * sorting, UI themes, stereo output, solar events, texture wrapping, toon shading and layout
 * grids. Members are numbered from zero in declaration order unless a value is given, so inserting
 * or reordering members changes the integers of every member after them. Many members carry
 * Description attributes holding strings of the form Group.Class.Key, and each enum that has them
 * names EnumConverter or EnumLocalizedConverter as its type converter.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Types
{
    #region Common type classes

    /// <summary>
    /// The OrthographicViewAngle enum, Defines the avaliable ortho camera angles.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum OrthographicViewAngle
    {
        /// <summary>
        /// The explicit zero starts the sequence, so Bottom through Right take 1 to 5.
        /// </summary>
        Top = 0,
        Bottom,
        Front,
        Back,
        Left,
        Right
    }

    /// <summary>
    /// Not used; here for backward compatibility with XML.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum RenderOutputSubSettingsType
    {
        Media = 0,
        Size,
        Quality,
        Output,
        Animation,
        Interactive
    }

    /// <summary>
    /// Should be... should have been used for the Unlit material 
    /// SKETCH/CROSS HATCH section.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum NumberOfVanishingPoints
    {
        /// <summary>
        /// The underlying value is not the count: Two is 0 and Three is 1, so casting to int does
        /// not give the number of points.
        /// </summary>
        [Description("EnumResources.EnumResource.NumberOfVanishingPoints_Two")]
        Two = 0,

        [Description("EnumResources.EnumResource.NumberOfVanishingPoints_Three")]
        Three
    }

    /// <summary>
    /// SetupMode combo item enum.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum SetupMode
    {
        /// <summary>
        /// None is 0, so an unassigned SetupMode field reads as None.
        /// </summary>
        None = 0,
        Manual,
        Automatic
    }

    /// <summary>
    /// Rendering application types.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public enum RenderApplication
    {
        /// <summary>
        /// Visualize is 0 and therefore the default value of a RenderApplication field.
        /// </summary>
        Visualize = 0,
        OfflineRenderer,
        Queue
    }

    /// <summary>
    /// Rendering location.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public enum RenderLocation
    {
        /// <summary>
        /// Local is 0, so a default-initialized RenderLocation means Local.
        /// </summary>
        Local = 0,
        Remote
    }

    /// <summary>
    /// Defines the different types of render output capture mode.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum RenderOutputCaptureMode
    {
        /// <summary>
        /// Snapshot through Interactive take 0 to 4 in order.
        /// </summary>
        [Description("RenderingResources.RenderingOptionsResource.RO_Capture_Mode_Snapshot")]
        Snapshot = 0,

        [Description("RenderingResources.RenderingOptionsResource.RO_Capture_Mode_Image")]
        Image,

        [Description("RenderingResources.RenderingOptionsResource.RO_Capture_Mode_Animation")]
        Animation,

        [Description("RenderingResources.RenderingOptionsResource.RO_Capture_Mode_Panoramic")]
        Panoramic,

        [Description("RenderingResources.RenderingOptionsResource.RO_Capture_Mode_Interactive")]
        Interactive,

        /// <summary>
        /// Panoturntable takes 5 and, unlike the members above it, has no Description attribute.
        /// </summary>
        Panoturntable,

        // The same modes under the names the render executors use.
        Desktop = Animation,
        /// <summary>
        /// Each alias shares the value of the mode it names: Desktop and BakeAnimation are 2,
        /// Spherical and UseImages are 3, and the remaining three are 5. Equality therefore treats
        /// an alias and its mode as the same, a switch cannot have case labels for both, and
        /// ToString on a shared value may return either name.
        /// </summary>
        BakeAnimation = Animation,
        Spherical = Panoramic,
        UseImages = Panoramic,
        PanoramicTurntable = Panoturntable,
        PanoTurntableHtml = Panoturntable,
        Glasses = Panoturntable,

        /// <summary>
        /// Evaluates to 6, one past the highest distinct value; a member appended after it without
        /// an explicit value would get 7.
        /// </summary>
        CaptureModeRoomNAS = Panoturntable + 1
    }

    /// <summary>
    /// Supported render engines.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum RenderEngine
    {
        /// <summary>
        /// Stellar, ProRender and Iray take 0, 1 and 2; Iray has no Description attribute.
        /// </summary>
        [Description("OptionsResources.OptionsResource.OW_Render_Engine_Stellar")]
        Stellar,

        [Description("OptionsResources.OptionsResource.OW_Render_Engine_ProRender")]
        ProRender,

        Iray
    }

    /// <summary>
    /// Short names of the supported render engines.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum RenderEngineShortName
    {
        /// <summary>
        /// Same names in the same order as RenderEngine, so each member has the same integer as its
        /// counterpart there, and a cast between the two enums maps an engine to its short name.
        /// </summary>
        [Description("OptionsResources.OptionsResource.OW_Render_Engine_Shortened_Stellar")]
        Stellar,

        [Description("OptionsResources.OptionsResource.OW_Render_Engine_Shortened_ProRender")]
        ProRender,

        Iray
    }

    /// <summary>
    /// Indicates the sort property.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum SortProperties
    {
        /// <summary>
        /// None is 0, so an unset sort property means no sorting choice.
        /// </summary>
        [Description("CommonResources.CommonResource.C_None")]
        None,

        [Description("CommonResources.CommonResource.C_Name")]
        Name,

        [Description("CommonResources.CommonResource.C_Date")]
        Date,

        [Description("CommonResources.CommonResource.C_Type")]
        Type
    }

    /// <summary>
    /// Indicates the currently supported theme types.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum SupportedUIThemeTypes
    {
        /// <summary>
        /// Dark is 0 and the default; Bright is 1 and its description key names a light theme
        /// label.
        /// </summary>
        [Description("OptionsResources.OptionsResource.OW_Dark_Label")]
        Dark = 0,

        [Description("OptionsResources.OptionsResource.OW_Light_Theme_Label")]
        Bright
    }

    /// <summary>
    /// Not used; here for backward compatibility with XML.
    /// </summary>
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum VehicleBuilderOrientation
    {
        /// <summary>
        /// Values run Px 0, Pz 1, Nx 2, Nz 3, so the P and N members alternate in numeric order
        /// rather than grouping together.
        /// </summary>
        [Description("EnumResources.EnumResource.VehicleBuilderOrientation_Px")]
        Px = 0,

        [Description("EnumResources.EnumResource.VehicleBuilderOrientation_Pz")]
        Pz,

        [Description("EnumResources.EnumResource.VehicleBuilderOrientation_Nx")]
        Nx,

        [Description("EnumResources.EnumResource.VehicleBuilderOrientation_Nz")]
        Nz
    }

    /// <summary>
    /// PatternTab tab item enum.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum PatternTabTabItem
    {
        /// <summary>
        /// General is 0 and Transform is 1.
        /// </summary>
        General = 0,
        Transform
    }

    /// <summary>
    /// Stereo output postfix enum.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum StereoPostfix
    {
        /// <summary>
        /// Left 0, Right 1, Anaglyph 2, TopBottom 3.
        /// </summary>
        [Description("EnumResources.EnumResource.StereoPostfixLeft")]
        Left = 0,

        [Description("EnumResources.EnumResource.StereoPostfixRight")]
        Right,

        [Description("EnumResources.EnumResource.StereoPostfixAnaglyph")]
        Anaglyph,

        [Description("EnumResources.EnumResource.StereoPostfixTopBottom")]
        TopBottom
    }

    /// <summary>
    /// Enum denoting solar events.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum SolarEvent
    {
        /// <summary>
        /// Every member has an explicit value, so reordering the declarations does not change the
        /// stored integers; the description keys name March, June, September and December, while
        /// the member names name seasons.
        /// </summary>
        [Description("NodePropertiesResources.NodePropertiesResource.BNV_March_Equinox")]
        SpringEquinox = 0,

        [Description("NodePropertiesResources.NodePropertiesResource.BNV_June_Solstice")]
        MidSummerSolstice = 1,

        [Description("NodePropertiesResources.NodePropertiesResource.BNV_September_Equinox")]
        AutumnEquinox = 2,

        [Description("NodePropertiesResources.NodePropertiesResource.BNV_December_Solstice")]
        MidWinterSolstice = 3
    }

    /// <summary>
    /// UV Geometry mode combobox index.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum UvMode
    {
        /// <summary>
        /// ExistingUvs is 0 and the default; UvProjection is 1.
        /// </summary>
        [Description("EnumResources.EnumResource.UvMode_ExistingUvs")]
        ExistingUvs = 0,

        [Description("EnumResources.EnumResource.UvMode_UvProjection")]
        UvProjection
    }

    /// <summary>
    /// TextureWrapMode enum.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum TextureWrapMode
    {
        /// <summary>
        /// Clamp and Mirror reuse description keys from the animation looping group, Repeat uses a
        /// node properties key and Border has its own key; the values run 0 to 3.
        /// </summary>
        [Description("EnumResources.EnumResource.AnimationLoopingEnum_Clamp")]
        Clamp = 0,

        [Description("NodePropertiesResources.NodePropertiesResource.TNV_Repeat_Label")]
        Repeat,

        [Description("EnumResources.EnumResource.AnimationLoopingEnum_Mirror")]
        Mirror,

        [Description("EnumResources.EnumResource.TextureWrapEnum_Border")]
        Border
    }

    /// <summary>
    /// ToonShadingStyle enum.
    /// Index for the image control.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum ToonShadingStyles
    {
        /// <summary>
        /// Normal 0, ToonShaded 1, PlainShaded 2; the summary ties these values to positions in an
        /// image control, so their order must match that control.
        /// </summary>
        [Description("NodePropertiesResources.NodePropertiesResource.CNV_Toon_NormalProfile_Label")]
        Normal = 0,

        [Description("NodePropertiesResources.NodePropertiesResource.CNV_Toon_ToonShadedProfile_Label")]
        ToonShaded,

        [Description("NodePropertiesResources.NodePropertiesResource.CNV_Toon_PlainShadedProfile_Label")]
        PlainShaded
    }

    /// <summary>
    /// ToonPreset enum.
    /// Index for the combobox.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum ToonPresets
    {
        /// <summary>
        /// The presets take 0 to 3, which puts Custom at 4.
        /// </summary>
        [Description("NodePropertiesResources.NodePropertiesResource.CNV_Toon_Preset_BlackEdges_Label")]
        BlackEdges = 0,

        [Description("NodePropertiesResources.NodePropertiesResource.CNV_Toon_Preset_WhiteOnBlack_Label")]
        WhiteOnBlack,

        [Description("NodePropertiesResources.NodePropertiesResource.CNV_Toon_Preset_BlackOnWhite_Label")]
        BlackOnWhite,

        /// <summary>
        /// Adding a preset after this member raises Custom from 4 to 5, because no member has an
        /// explicit value after BlackEdges.
        /// </summary>
        [Description("NodePropertiesResources.NodePropertiesResource.CNV_Toon_Preset_BlackOnAO_Label")]
        AmbientOcclussion,

        // Note: Must be the last because the combobox uses the last index as the placeholder.
        [Description("NodePropertiesResources.NodePropertiesResource.CNV_Toon_Preset_Custom_Label")]
        Custom
    }

    /// <summary>
    /// Indicates winding order.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum Winding
    {
        /// <summary>
        /// None is 0, so a default Winding specifies neither direction.
        /// </summary>
        None = 0,
        Clockwise,
        CounterClockwise
    }

    /// <summary>
    /// Indicates the selection grid type.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum RuleOfThirdsGridType
    {
        /// <summary>
        /// Thirds is 0 and the default; Fourths is 1.
        /// </summary>
        [Description("EnumResources.EnumResource.RuleOfThirdsGridType_Thirds")]
        Thirds = 0,

        [Description("EnumResources.EnumResource.RuleOfThirdsGridType_Fourths")]
        Fourths
    }

    #endregion
}
