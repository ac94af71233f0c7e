/*
 * Declares four routed UI commands for color-picker swatch and palette actions, each with
 * localized text, a command name and ColorPickerCommands as its owner type.
 */
using System.Reflection;
using System.Windows.Input;
using Daldarix.LocalizationResources.UICommandResources;

namespace Daldarix.Presentation.BasicControls.ColorControls
{
	[Obfuscation(Exclude = true)]
	public static class ColorPickerCommands
	{
		/// <summary>
		/// These are static readonly, so every command binding and input source refers to the same
		/// command instance.
		/// </summary>
		public static readonly RoutedCommand UseSwatchColors = new RoutedUICommand(
			UICommandResource.ColorPickerCommands_Use_Swatch_Command, "UseSwatchColors", typeof(ColorPickerCommands));

		public static readonly RoutedCommand AddColorToPallet = new RoutedUICommand(
			UICommandResource.ColorPickerCommands_Add_Color_To_Palette_Command, "AddColorToPallet", typeof(ColorPickerCommands));

		public static readonly RoutedCommand OverwriteSwatchWithColor = new RoutedUICommand(
			UICommandResource.ColorPickerCommands_Overwrite_Swatch_With_Color_Command, "OverwriteSwatchWithColor", typeof(ColorPickerCommands));

		public static readonly RoutedCommand RemoveSwatchFromPallet = new RoutedUICommand(
			UICommandResource.ColorPickerCommands_Remove_Swatch_From_Palette_Command, "RemoveSwatchFromPallet", typeof(ColorPickerCommands));
	}
}
