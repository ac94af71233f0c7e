/*
 * Declares the context that exposes the input managers: virtual devices, DirectInput, SharpDX, WPF
 * and the Connexion manager. Each property names its concrete class through an Implementation
 * attribute from the Panarchy attributes namespace.
 */
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

using Daldarix.Common.Interfaces.Input;

using Daldarix.Common.Interaction.DirectInput;
using Daldarix.Common.Interaction.SharpDX;
using Daldarix.Common.Interaction.WPF;
using Daldarix.Common.Interaction.Connexion;
using Daldarix.Common.Interaction.Input;
using System.Reflection;

namespace Daldarix.Common.Interaction.Contexts
{
    /// <summary>Field inspection: obfuscation ignore list item</summary>
    [Obfuscation(Exclude = true)]
    public interface IInteractionContext
    {
        /// <summary>
        /// Written fully qualified so the type comes from Daldarix.Common.Interfaces.Input.
        /// </summary>
        [Implementation(typeof(VirtualInputDeviceManager))]
        Daldarix.Common.Interfaces.Input.IVirtualInputDeviceManager VirtualInputDeviceManager { get; }

        [Implementation(typeof(DirectInputManagerStub))]
        IDirectInputManager DirectInputManager { get; }

        [Implementation(typeof(SharpDXInputManager))]
        ISharpDXInputManager SharpDXInputManager { get; }

        [Implementation(typeof(WPFInputManager))]
        IWPFInputManager WPFInputManager { get; }

        /// <summary>
        /// Only this property also carries a Build attribute, with CreationRules.IfRequired.
        /// </summary>
        [Implementation(typeof(ConnexionManager))]
        [Build(CreationRules.IfRequired)]
        IConnexionManager ConnexionManager { get; }
    }
}
