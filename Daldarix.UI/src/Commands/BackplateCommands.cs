/*
 * Declares the commands for loading, creating, saving, stepping through, showing, hiding and
 * reloading backplate images as shared RoutedUICommand instances. Their work is done by
 * CommandBindings elsewhere in the element tree. Each takes a localized display text, a name and
 * an owner type, and none has a default key gesture.
 */
namespace Daldarix.UI.Commands {

    [System.Reflection.Obfuscation(Exclude=true)]
    public static class BackplateCommands {
        public static readonly System.Windows.Input.RoutedCommand Load = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.BackplateCommands_Load_Backplate_Image_Command, "LoadBackplate", typeof(BackplateCommands));
        /// <summary>
        /// Shows the same text as Load but is a distinct instance with its own name. A menu cannot
        /// tell the two apart by text, while bindings still treat them separately.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand LoadSelected = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.BackplateCommands_Load_Backplate_Image_Command, "LoadSelectedBackplate", typeof(BackplateCommands));
        public static readonly System.Windows.Input.RoutedCommand New = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.BackplateCommands_New_Backplate_Image_Command, "NewBackplate", typeof(BackplateCommands));
        public static readonly System.Windows.Input.RoutedCommand SaveSelected = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.BackplateCommands_Save_Selected_Command, "SaveSelectedBackplate", typeof(BackplateCommands));
        /// <summary>
        /// Next and Previous give EnvironmentCommands as their owner type, so OwnerType on these
        /// two reports that class rather than BackplateCommands.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand Next = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.BackplateCommands_Next_Backplate_Command, "NextBackplate", typeof(EnvironmentCommands));
        public static readonly System.Windows.Input.RoutedCommand Previous = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.BackplateCommands_Previous_Backplate_Command, "PreviousBackplate", typeof(EnvironmentCommands));
        /// <summary>
        /// ToggleVisible is separate from ShowBackplate and HideBackplate. A binding for the toggle
        /// does not handle the explicit show or hide commands, so each of the three needs its own
        /// handler.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand ToggleVisible = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.CommonResources.CommonResource.C_Toggle_BackPlate_Visible, "ToggleBackplateVisible", typeof(BackplateCommands));
        public static readonly System.Windows.Input.RoutedCommand ShowBackplate = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.BackplateCommands_Visible_Backplate_Command, "ShowBackplate", typeof(BackplateCommands));
        public static readonly System.Windows.Input.RoutedCommand HideBackplate = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.BackplateCommands_Hide_Backplate_Command, "HideBackplate", typeof(BackplateCommands));
        public static readonly System.Windows.Input.RoutedCommand ReloadBackplateFromDisk = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.BackplateCommands_Reload_Backplate_From_Disk_Command, "ReloadBackplateFromDisk", typeof(BackplateCommands));
    }

}
