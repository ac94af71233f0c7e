using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Daldarix.LocalizationResources.HotkeyKeyCommandResources;

namespace Daldarix.Presentation.BasicControls.Converters
{
    /// <summary>
    /// Reads a hot-key descriptor such as "Ctrl+Shift+S" (modifiers Ctrl, Alt, Shift, then one key
    /// named as WPF names keys) into a key binding, and gives the descriptor's parts in the UI
    /// language. A key without modifiers, such as "F", is allowed.
    /// </summary>
    public class KeyGestureConverters : TypeConverter
    {
        private static readonly KeyConverter keyConverter = new KeyConverter();

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Returns null for a descriptor that names no key.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var descriptor = value as string;
            if (string.IsNullOrWhiteSpace(descriptor))
            {
                return null;
            }

            var modifiers = ModifierKeys.None;
            Key key = Key.None;
            foreach (var part in Split(descriptor))
            {
                switch (part.ToUpperInvariant())
                {
                    case "CTRL":
                    case "CONTROL":
                        modifiers |= ModifierKeys.Control;
                        break;
                    case "ALT":
                        modifiers |= ModifierKeys.Alt;
                        break;
                    case "SHIFT":
                        modifiers |= ModifierKeys.Shift;
                        break;
                    default:
                        key = (Key)keyConverter.ConvertFromInvariantString(part);
                        break;
                }
            }

            return key == Key.None ? null : new KeyBinding { Key = key, Modifiers = modifiers };
        }

        /// <summary>
        /// The descriptor's parts, each key named in the UI language where the resources name it.
        /// </summary>
        public IEnumerable<string> GetLocalizedKeyGestureText(ITypeDescriptorContext context, CultureInfo culture, string descriptor)
        {
            return Split(descriptor ?? string.Empty).Select(Localize).ToList();
        }

        private static IEnumerable<string> Split(string descriptor)
        {
            return descriptor.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries).Select(part => part.Trim());
        }

        private static string Localize(string part)
        {
            switch (part.ToUpperInvariant())
            {
                case "CTRL":
                case "CONTROL":
                    return HotkeyKeyCommandResource.Key_Ctrl;
                case "ALT":
                    return HotkeyKeyCommandResource.Key_Alt;
                case "SHIFT":
                    return HotkeyKeyCommandResource.Key_Shift;
                case "BACK":
                case "BACKSPACE":
                    return HotkeyKeyCommandResource.Key_Backspace;
                case "DELETE":
                case "DEL":
                    return HotkeyKeyCommandResource.Key_Delete;
                case "ENTER":
                case "RETURN":
                    return HotkeyKeyCommandResource.Key_Enter;
                case "ESCAPE":
                case "ESC":
                    return HotkeyKeyCommandResource.Key_Escape;
                case "HOME":
                    return HotkeyKeyCommandResource.Key_Home;
                case "INSERT":
                    return HotkeyKeyCommandResource.Key_Insert;
                case "PAGEDOWN":
                case "NEXT":
                    return HotkeyKeyCommandResource.Key_Page_Down;
                case "PAGEUP":
                case "PRIOR":
                    return HotkeyKeyCommandResource.Key_Page_Up;
                case "SPACE":
                    return HotkeyKeyCommandResource.Key_Space;
                case "TAB":
                    return HotkeyKeyCommandResource.Key_Tab;
                default:
                    return part;
            }
        }
    }
}
