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
    public enum RenderOutputAnimationType
    {
        /// <summary>
        /// Writes a single video file.
        /// </summary>
        [Description("CommonResources.CommonResource.C_Video")]
        Video,
        /// <summary>
        /// Writes one image file per frame.
        /// </summary>
        [Description("CommonResources.CommonResource.C_Image_Sequence")]
        ImageSequence,

        // Video under the names the render executors use.
        Movie = Video,
        AnimationSequence = Video
    }
}
