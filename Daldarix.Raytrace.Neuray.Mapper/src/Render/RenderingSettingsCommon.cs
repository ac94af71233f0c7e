/*
 * Two static presets that write Iray interactive render options into an AttributeSet: a fast mode
 * with shallow trace depths and simplified lighting, and a beauty mode with deeper tracing.
 */
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Raytrace.Neuray.Mapper.Render
{
    public static class RenderingSettingsCommon
    {
        /// <summary>
        /// Caps trace depth at 2 overall and for reflection and refraction, and at 4 for shadows.
        /// It turns area lights into point lights, enables the firefly filter and shadows, and
        /// disables ambient occlusion and first-frame antialiasing. It also sets the ambient
        /// falloff values.
        /// </summary>
        public static void SetIrtFastModeOptions(AttributeSet attributes)
        {
            attributes.AssignAttribute("depth", 2);
            attributes.AssignAttribute("depth_reflect", 2);
            attributes.AssignAttribute("depth_refract", 2);
            attributes.AssignAttribute("depth_shadow", 4);
            attributes.AssignAttribute("iray_firefly_filter", true);
            attributes.AssignAttribute("irt_ambient_falloff", 2f);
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

        /// <summary>
        /// Assigns only six attributes: all four depths rise to 16, area-as-point lights are turned
        /// off, and indirect light mode is set to 2. The other options the fast preset sets are not
        /// assigned here.
        /// </summary>
        public static void SetIrtBeautyModeOptions(AttributeSet attributes)
        {
            attributes.AssignAttribute("depth", 16);
            attributes.AssignAttribute("depth_reflect", 16);
            attributes.AssignAttribute("depth_refract", 16);
            attributes.AssignAttribute("depth_shadow", 16);
            attributes.AssignAttribute("irt_area_as_point_lights", false);
            attributes.AssignAttribute("irt_indirect_light_mode", 2);
        }
    }
}
