/*
 * The two interactive output forms, Orbits and Animation. Each Description holds the resource key
 * for its label, and the two keys come from different resource sets.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Renderer
{
    /// <summary>
    /// The forms of interactive on scene 
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum RenderOutputInteractiveType
    {
        [Description("RenderingResources.RenderingOptionsResource.RS_Orbits_Label")]
        Orbits,
        [Description("CommonResources.CommonResource.C_Animation")]
        Animation
    }
}
