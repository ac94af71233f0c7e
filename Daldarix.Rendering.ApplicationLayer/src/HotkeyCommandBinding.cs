/*
 * Pairs a WPF CommandBinding with a hotkey descriptor string; CommandBindingRegistry is a plain
 * list of such pairs with no added members.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Daldarix.Rendering.ApplicationLayer
{
    public class HotkeyCommandBinding
    {
        public CommandBinding CommandBinding;
        public string HotkeyDescriptor;

        public HotkeyCommandBinding(CommandBinding commandBinding, string hotkeyDescriptor)
        {
            CommandBinding = commandBinding;
            HotkeyDescriptor = hotkeyDescriptor;
        }
    }

    public class CommandBindingRegistry : List<HotkeyCommandBinding>
    {
    }
}
