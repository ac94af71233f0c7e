#region

using System.Reflection;
using Daldarix.Common.Interfaces.Framework;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// A simple class that instantiates and instance of a Manipulator
    /// when given the manipulation mode (scale or translation, or whatever else) and the selection
    /// mode (node versus part, etc).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IObjectManipulatorManager
    {
        /// <summary>
        /// Both the manipulate mode and the selecting mode decide which manipulator is returned.
        /// </summary>
        Manipulator AcquireManipulator(ManipulateModes manipulateMode, SelectingModes selectingMode);
    }
}
