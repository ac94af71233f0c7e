#region

using System.Reflection;
using Daldarix.Common.Interfaces.Framework;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// A simple class that instantiates and instance of a Manipulator
    /// when given the manipulation mode (look through the view in the 2dcontrol, or in the 3drenderer).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMouseActorManipulatorManager
    {
        /// <summary>
        /// Returns a manipulator for the given mode. Unlike the object manager, there is no
        /// selecting mode.
        /// </summary>
        Manipulator AcquireManipulator(ManipulateModes manipulateMode);
    }
}
