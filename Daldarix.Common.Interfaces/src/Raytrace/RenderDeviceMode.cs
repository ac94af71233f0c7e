using System.Reflection;
using Daldarix.Common.Base;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LocalizationResources;
using System.ComponentModel;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// These are the options the user can select for the VCA rendering device
    /// </summary>
    [Obfuscation(Exclude = true)]    
    [TypeConverter(typeof(Base.TypeConverters.EnumLocalizedConverter))]
    public enum RenderDeviceMode
    {
        /// <summary>
        /// Description values are resource keys resolved by EnumLocalizedConverter for display;
        /// renaming a key breaks the localized text, not compilation.
        /// </summary>
        [Description("EnumResources.EnumResource.RenderDeviceMode_CPU")]
        CPU,
        [Description("EnumResources.EnumResource.RenderDeviceMode_GPU")]
        GPU,
        [Description("EnumResources.EnumResource.RenderDeviceMode_GPU_MSXD")]
        GPU_MSXD,
        [Description("EnumResources.EnumResource.RenderDeviceMode_ConfigFile")]
        ConfigFile,
        [Description("EnumResources.EnumResource.RenderDeviceMode_Stellar")]
        Stellar,
        [Description("EnumResources.EnumResource.RenderDeviceMode_Hybrid")]
        Hybrid,
        [Description("OptionsResources.OptionsResource.OW_Render_Engine_ProRender")]
        ProRender,
    }

    public static class RenderDeviceModeExtensions
    {
        /// <summary>
        /// Supports fast render mode if it's not stellar mode.  
        /// </summary>
        public static bool SupportsFastMode(this RenderDeviceMode mode)
        {
            // fast mode is not supported when we're doing stellar,
            // since we don't have a performance-oriented shader graph for it yet.
            return mode != RenderDeviceMode.Stellar;
        }

        /// <summary>
        /// Stellar and IRay are complementary: every mode except Stellar counts as IRay, so adding
        /// a new mode makes it IRay by default.
        /// </summary>
        public static bool IsStellar( this RenderDeviceMode mode )
        {
            return mode == RenderDeviceMode.Stellar;
        }

        public static bool IsIRay( this RenderDeviceMode mode )
        {
            // Same test as SupportsFastMode, so today every IRay mode also supports fast mode.
            return mode != RenderDeviceMode.Stellar;
        }
    }
}
