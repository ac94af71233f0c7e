/*
 * Declares the single NewCutPlane RoutedUICommand, with localized text and no default gesture, for
 * bindings elsewhere to handle.
 */
namespace Daldarix.UI.Commands {

    [System.Reflection.Obfuscation(Exclude=true)]
    public static class CutPlaneCommands {
        public static readonly System.Windows.Input.RoutedCommand NewCutPlane = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.CommonResources.CommonResource.C_New_CutPlane, "NewCutPlane", typeof(CutPlaneCommands));
    }

}
