using System.ComponentModel;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.AppFramework.Modes
{
    /// <summary>
    /// Enum describing the possible image capture modes
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum CaptureMode
    {
        /// <summary>
        /// The capture mode is a snapshot
        /// </summary>
        [Description("EnumResources.EnumResource.CaptureMode_Snapshot")]
        Snapshot,
        /// <summary>
        /// The capture mode is a render
        /// </summary>
        [Description("EnumResources.EnumResource.CaptureMode_Render")]
        Render,
        /// <summary>
        /// The capture mode is a turntable
        /// </summary>
        [Description("EnumResources.EnumResource.CaptureMode_Turntable")]
        Turntable,
        /// <summary>
        /// The capture mode is a sun study
        /// </summary>
        [Description("EnumResources.EnumResource.CaptureMode_SunStudy")]
        SunStudy,
        /// <summary>
        /// The capture mode is iterating scene cameras
        /// </summary>
        [Description("EnumResources.EnumResource.CaptureMode_AllCameras")]
        AllCameras,
        /// <summary>
        /// The capture mode is iterating data tables
        /// </summary>
        [Description("EnumResources.EnumResource.CaptureMode_AllConfigurations")]
        AllConfigurations,
        /// <summary>
        /// The capture mode is animation
        /// </summary>
        [Description("EnumResources.EnumResource.CaptureMode_Animation")]
        Animation,
        /// <summary>
        /// The capture mode is panoramic
        /// </summary>
        [Description("EnumResources.EnumResource.CaptureMode_Panoramic")]
        Panoramic,
        /// <summary>
        /// The capture mode is panoramic turntable
        /// </summary>
        [Description("EnumResources.EnumResource.CaptureMode_PanoTurntable_New")]
        PanoTurntable,
        /// <summary>
        /// The capture mode is undefined
        /// </summary>
        [Description("EnumResources.EnumResource.CaptureMode_Undefined")]
        Undefined
    }
}
