/*
 * Writes renderer attributes from the user settings onto an AttributeSet, for either fast mode or
 * beauty mode. Both methods set the five depth attributes: fast mode from the settings with the
 * Fast suffix, beauty mode from the plain ones. Fast mode also assigns fixed values for firefly
 * filtering, ambient falloff and occlusion, environment lighting, indirect light and shadows.
 * Beauty mode assigns only two of those keys, so attributes set only by fast mode are not touched
 * when beauty options are applied.
 */
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Raytrace.RendererApi.Mapper.Render
{
    public static class RenderingSettingsCommon
    {
        public static void SetIrtFastModeOptions(AttributeSet attributes, IUserSettings settings)
        {
            // Depth limits come from the Fast settings, so the fast trace depth can be set apart
            // from the beauty one.
            attributes.AssignAttribute("depth", settings.DepthFast);
            attributes.AssignAttribute("depth_reflect", settings.DepthReflectFast);
            attributes.AssignAttribute("depth_refract", settings.DepthRefractFast);
            attributes.AssignAttribute("depth_shadow", settings.DepthShadowFast);
            attributes.AssignAttribute("depth_cutout", settings.DepthCutoutFast);

            // From here on the values are fixed constants, not read from settings.
            attributes.AssignAttribute("iray_firefly_filter", true);
            attributes.AssignAttribute("irt_ambient_falloff", 2.0f);
            attributes.AssignAttribute("irt_ambient_falloff_distance_space", 1);
            attributes.AssignAttribute("irt_ambient_falloff_max_distance", 0.1f);
            attributes.AssignAttribute("irt_ambient_falloff_min_distance", 0.0f);
            attributes.AssignAttribute("irt_ambient_occlusion_mode", 0);
            attributes.AssignAttribute("irt_ambient_shadow_mode", 2);
            attributes.AssignAttribute("irt_area_as_point_lights", true);
            attributes.AssignAttribute("irt_env_lighting_mode", 0);
            attributes.AssignAttribute("irt_first_frame_antialiasing", false);
            attributes.AssignAttribute("irt_ibl_falloff", true);
            attributes.AssignAttribute("irt_indirect_light_mode", 0);
            attributes.AssignAttribute("irt_shadows", true);
            attributes.AssignAttribute("irt_use_ambient_occlusion", false);
        }

        public static void SetIrtBeautyModeOptions(AttributeSet attributes, IUserSettings settings)
        {
            // Same five depth keys as fast mode, but read from the plain settings.
            attributes.AssignAttribute("depth", settings.Depth);
            attributes.AssignAttribute("depth_reflect", settings.DepthReflect);
            attributes.AssignAttribute("depth_refract", settings.DepthRefract);
            attributes.AssignAttribute("depth_shadow", settings.DepthShadow);
            attributes.AssignAttribute("depth_cutout", settings.DepthCutout);

            // The only two keys that both methods assign with different values: area lights as
            // point lights changes from true to false, and indirect light mode from 0 to 2.
            attributes.AssignAttribute("irt_area_as_point_lights", false);
            attributes.AssignAttribute("irt_indirect_light_mode", 2);
        }
    }
}
