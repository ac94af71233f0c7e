/*
 * Defines view-level routed commands as shared static instances whose display text comes from
 * localized resources. The commands carry no logic: invoking one raises routed execute events that
 * travel through the element tree from the target until a CommandBinding for that same instance
 * handles them. Each command is built when the class is first initialized, so its text is read
 * from the resource once, at that time.
 */
using System.Windows.Input;
using System.Reflection;
using Daldarix.LocalizationResources.UICommandResources;
using Daldarix.LocalizationResources.TooltipResources;

namespace Daldarix.UI.Commands
{
    [Obfuscation(Exclude = true)]
    public static class ViewCommands
    {
        /// <summary>
        /// The field is typed RoutedCommand while the object is a RoutedUICommand, so callers must
        /// cast to reach the localized Text. The second argument is the command's Name, which here
        /// matches the field name.
        /// </summary>
        public static readonly RoutedCommand ModelMode =
           new RoutedUICommand(UICommandResource.ViewCommands_Model_Mode_Command, "ModelMode", typeof(ViewCommands));
        public static readonly RoutedCommand MaterialMode =
           new RoutedUICommand(UICommandResource.ViewCommands_Appearance_Mode_Command, "MaterialMode", typeof(ViewCommands));
        public static readonly RoutedCommand SceneMode =
           new RoutedUICommand(UICommandResource.ViewCommands_Scene_Mode_Command, "SceneMode", typeof(ViewCommands));
        public static readonly RoutedCommand CameraMode =
           new RoutedUICommand(UICommandResource.ViewCommands_Camera_Mode_Command, "CameraMode", typeof(ViewCommands));
        public static readonly RoutedCommand LibraryMode =
           new RoutedUICommand(UICommandResource.ViewCommands_Library_Mode_Command, "LibraryMode", typeof(ViewCommands));
        public static readonly RoutedCommand ToggleEasyMode =
           new RoutedUICommand(UICommandResource.ViewCommands_Toggle_Easy_Mode_Command, "ToggleEasyMode", typeof(ViewCommands));

        public static readonly RoutedCommand ModelLibrary =
           new RoutedUICommand(UICommandResource.ViewCommands_Model_Library_Command, "ModelLibrary", typeof(ViewCommands));
        public static readonly RoutedCommand MaterialLibrary =
           new RoutedUICommand(UICommandResource.LibraryCommands_Appearance_Library_Command, "MaterialLibrary", typeof(ViewCommands));
        public static readonly RoutedCommand TextureLibrary =
           new RoutedUICommand(UICommandResource.LibraryCommands_Texture_Library_Command, "TextureLibrary", typeof(ViewCommands));
        public static readonly RoutedCommand EnvironmentLibrary =
           new RoutedUICommand(UICommandResource.LibraryCommands_Environment_Library_Command, "EnvironmentLibrary", typeof(ViewCommands));
        public static readonly RoutedCommand PlateLibrary =
            new RoutedUICommand(UICommandResource.LibraryCommands_Plates_Library_Command, "PlateLibrary", typeof(ViewCommands));

        /// <summary>
        /// The Name is "PaletteOrientation", not the field name, so anything that looks the command
        /// up by Name must use that string.
        /// </summary>
        public static readonly RoutedCommand TogglePaletteOrientation =
           new RoutedUICommand(UICommandResource.LibraryCommands_Toggle_Palette_Orientation_Command, "PaletteOrientation", typeof(ViewCommands));

        // Navigation
        public static readonly RoutedCommand NextTab =
           new RoutedUICommand(UICommandResource.ViewCommands_Next_Tab_Command, "NextTab", typeof(ViewCommands));
        public static readonly RoutedCommand PreviousTab =
           new RoutedUICommand(UICommandResource.ViewCommands_Previous_Tab_Command, "PreviousTab", typeof(ViewCommands));

        public static readonly RoutedCommand LookAtSelection = new RoutedUICommand(UICommandResource.ViewCommands_Look_At_Selection_Command, "LookAtSelection", typeof(ViewCommands));
        /// <summary>
        /// Declared as RoutedUICommand, so Text is reachable without a cast. Its text comes from
        /// the tooltip resources, and its owner type is MainCommands rather than ViewCommands.
        /// </summary>
        public static readonly RoutedUICommand SearchCommand = new RoutedUICommand(TooltipResource.PTS_Search_Tooltip, "Search", typeof(MainCommands));
    }
}
