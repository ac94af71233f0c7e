using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// TabItem for a CameraTab control
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum CameraTabTabItem
    {
        /// <summary>
        /// Tabs of the camera panel, in display order.
        /// </summary>
        General,
        /// <summary>
        /// Tab holding the camera's transform.
        /// </summary>
        Transform,
        /// <summary>
        /// Tab holding the stereoscopy settings, matching CameraStereoTypes.
        /// </summary>
        Stereoscopy,
        /// <summary>
        /// Tab holding the camera's filters.
        /// </summary>
        Filters,
        /// <summary>
        /// Tab holding the advanced settings.
        /// </summary>
        Advanced
    }

    /// <summary>
    /// Camera Stereoscopic Modes
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum CameraStereoTypes
    {
        /// <summary>
        /// Mono mode
        /// </summary>
        [Description("NodePropertiesResources.NodePropertiesResource.CNV_Mono")]
        Mono,

        /// <summary>
        /// Side by side mode
        /// </summary>
        [Description("NodePropertiesResources.NodePropertiesResource.CNV_StereoTwoUp")]
        StereoTwoUp,

        /// <summary>
        /// Anaglyph mode
        /// </summary>
        [Description("NodePropertiesResources.NodePropertiesResource.CNV_StereoAnaglyph")]
        StereoAnaglyph
    }

    /// <summary>
    /// Types of a Camera
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum CameraTypes
    {
        /// <summary>
        /// Orthographic camera
        /// </summary>
        [Description("NodePropertiesResources.NodePropertiesResource.CNV_Orthographic")]
        Ortho,

        /// <summary>
        /// Perspective camera
        /// </summary>
        [Description("NodePropertiesResources.NodePropertiesResource.CNV_Perspective")]
        Perspective,

        /// <summary>
        /// Spehrical camera
        /// </summary>
        [Description("NodePropertiesResources.NodePropertiesResource.CNV_360")]
        Spherical
    }
}
