/*
 * Declares routed commands for creating and placing lights and for loading IES profiles, as static
 * fields that XAML can bind menu items and buttons to. Each command holds only its display text,
 * its name and its owner type. The actual work runs in whichever CommandBinding for that command
 * object is found as the command routes up the element tree from its target.
 */
using System.Reflection;
using System.Windows.Input;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.UICommandResources;

namespace Daldarix.UI.Commands
{
    /// <summary>
    /// RoutedUICommands class that exposes routed commands that are handled in the commandhandlers already.
    /// This way we can use this ui command in XAML
    /// </summary>
    [Obfuscation(Exclude=true)]
    public static class LightCommands
    {
        /// <summary>
        /// The label text is read from the resource class once, when the static fields are first
        /// initialized. A later change of UI culture does not update the captured label.
        /// </summary>
        public static readonly RoutedCommand NewLight = new RoutedUICommand(CommonResource.C_New_Light, "NewLight", typeof(LightCommands));
        public static readonly RoutedCommand NewLightMatchCamera = new RoutedUICommand(CommonResource.C_New_Light_Match_Camera, "NewLightMatchCamera", typeof(LightCommands));
        public static readonly RoutedCommand NewLightFromPick = new RoutedUICommand(CommonResource.C_New_Light_From_Pick, "NewLightFromPick", typeof(LightCommands));
        public static readonly RoutedCommand NewLightPositionFromPick = new RoutedUICommand(CommonResource.C_New_Light_Position_From_Pick, "NewLightPositionFromPick", typeof(LightCommands));
        public static readonly RoutedCommand PositionLightMatchCamera = new RoutedUICommand(UICommandResource.ModelCommands_Position_Light_Match_Camera_Command, "PositionLightMatchCamera", typeof(LightCommands));
        public static readonly RoutedCommand PositionLightFromPick = new RoutedUICommand(UICommandResource.ModelCommands_Position_Light_From_Pick_Command, "PositionLightFromPick", typeof(LightCommands));
        public static readonly RoutedCommand PositionLightPositionFromPick = new RoutedUICommand(UICommandResource.ModelCommands_Position_Light_Position_From_Pick_Command, "PositionLightPositionFromPick", typeof(LightCommands));
        /// <summary>
        /// The IES profile commands take their labels from UICommandResource, as the positioning
        /// commands above do. Only the first four commands read CommonResource.
        /// </summary>
        public static readonly RoutedCommand LoadIesProfile = new RoutedUICommand(UICommandResource.LightCommands_Load_IES_Profile, "LoadIesProfile", typeof(LightCommands));
        public static readonly RoutedCommand LoadDefaultIesProfile = new RoutedUICommand(UICommandResource.LightCommands_Load_Default_IES_Profile, "LoadDefaultIesProfile", typeof(LightCommands));

    }
}
