/*
 * Names two wizard kinds, Sunlight as 0 and Rotation as 1, converted by the plain EnumConverter.
 */
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Base.Animation
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum AnimationWizardType
    {
        Sunlight = 0,

        Rotation
    }
}
