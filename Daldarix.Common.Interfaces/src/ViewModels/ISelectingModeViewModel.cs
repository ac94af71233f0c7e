/*
 * One entry of the toolbar's selecting modes: a SelectingModes value, its display name, and
 * whether manipulation is allowed.
 */
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Common.Interfaces.ViewModels
{
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface ISelectingModeViewModel
    {
        string Name { get; set; }
        SelectingModes Mode { get; set; }
        bool AllowsManipulate { get; set; }
    }
}
