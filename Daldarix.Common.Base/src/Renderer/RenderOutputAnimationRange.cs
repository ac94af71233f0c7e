using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Renderer
{
    /// <summary>
    /// The forms of animation on scene 
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum RenderOutputAnimationRange
    {
        /// <summary>
        /// Renders the whole timeline.
        /// </summary>
        [Description("EnumResources.EnumResource.Render_Wizard_Animation_Entire_Timeline")]
        EntireTimeline,
        /// <summary>
        /// Renders only the selected workspace.
        /// </summary>
        [Description("EnumResources.EnumResource.Render_Wizard_Animation_Selected_Workspace")]
        SelectedWorkspace,
        /// <summary>
        /// Limits are given as frame numbers.
        /// </summary>
        [Description("EnumResources.EnumResource.Render_Wizard_Animation_FrameRange")]
        FrameRange,
        /// <summary>
        /// Limits are given as times, not frame numbers.
        /// </summary>
        [Description("EnumResources.EnumResource.Render_Wizard_Animation_TimeRange")]
        TimeRange,

        // The entire timeline under the name the animation executor uses.
        Complete = EntireTimeline
    }
}
