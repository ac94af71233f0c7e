/*
 * Declares the SharpDX input manager contract, adding no members beyond IInputDeviceManager.
 */
using SharpDXMedia = SharpDX.Multimedia;
using SharpDXDirectInput = SharpDX.DirectInput;
using SharpDX;

using Daldarix.Common.Interfaces.Input;
using Daldarix.Common.Interaction.Input;
using System.Reflection;
using System.Windows.Media.Media3D;

namespace Daldarix.Common.Interaction.SharpDX
{
    [Obfuscation(Exclude = true)]
    public interface ISharpDXInputManager : IInputDeviceManager
    { }
}
