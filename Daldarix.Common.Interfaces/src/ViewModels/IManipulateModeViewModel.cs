/*
 * Pairs a ManipulateModes value with a display name, both settable, for binding.
 */
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Common.Interfaces.ViewModels
{
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface IManipulateModeViewModel
    {
        string Name { get; set; }
        ManipulateModes Mode { get; set; }
    }
}
