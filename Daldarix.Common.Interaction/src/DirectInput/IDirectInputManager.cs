using System.Reflection;
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Interaction.DirectInput
{
    /// <summary>
    /// Adds no members to IInputDeviceManager; it exists so the context can supply the DirectInput
    /// manager by its own type.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDirectInputManager : IInputDeviceManager
    { }
}
