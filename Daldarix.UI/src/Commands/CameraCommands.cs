/*
 * Declares the camera commands as shared RoutedUICommand instances. Execution routes through the
 * element tree to whichever CommandBinding handles the same instance, so nothing here changes a
 * camera itself. Display text comes from localization resources except for four navigation
 * commands that use their own names as text. No command here has a default key gesture.
 */
namespace Daldarix.UI.Commands {

    [System.Reflection.Obfuscation(Exclude=true)]
    public static class CameraCommands {
        public static readonly System.Windows.Input.RoutedCommand NewCamera = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.CameraCommands_New_Command, "NewCamera", typeof(CameraCommands));
        /// <summary>
        /// ToggleLocked and LockUnlock below are two distinct instances with different text
        /// resources. Bindings match by instance, so handling one never handles the other.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand ToggleLocked = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.CommonResources.CommonResource.C_Locked, "ToggleLocked", typeof(CameraCommands));
        public static readonly System.Windows.Input.RoutedCommand Reset = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.CommonResources.CommonResource.C_Reset, "ResetCamera", typeof(CameraCommands));
        public static readonly System.Windows.Input.RoutedCommand SaveCurrent = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.CameraCommands_Save_Command, "SaveCurrentCamera", typeof(CameraCommands));
        public static readonly System.Windows.Input.RoutedCommand SaveSelected = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.CameraCommands_Save_Selected_Command, "SaveSelectedCamera", typeof(CameraCommands));
        public static readonly System.Windows.Input.RoutedCommand Load = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.CameraCommands_Load_Camera_File_Command, "LoadCamera", typeof(CameraCommands));
        public static readonly System.Windows.Input.RoutedCommand Next = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.CommonResources.CommonResource.C_Next, "NextCamera", typeof(CameraCommands));
        public static readonly System.Windows.Input.RoutedCommand Previous = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.CommonResources.CommonResource.C_Previous, "PreviousCamera", typeof(CameraCommands));
        public static readonly System.Windows.Input.RoutedCommand PickDepthOfFieldFocalPoint = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.CameraCommands_Pick_Focal_Point_Command, "PickDepthOfFieldFocalPoint", typeof(CameraCommands));
        public static readonly System.Windows.Input.RoutedCommand SplitOrthoCamera = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.CameraCommands_Split_Ortho_Camera_Into_4_Command, "SplitOrthoCamera", typeof(CameraCommands));
        /// <summary>
        /// These four pass their literal name as display text instead of a resource string. Their
        /// Text is therefore not localized and reads as the raw name wherever it is shown.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand RotateCurrentCamera = new System.Windows.Input.RoutedUICommand("RotateCurrentCamera", "RotateCurrentCamera", typeof(CameraCommands));
        public static readonly System.Windows.Input.RoutedCommand PanCurrentCamera = new System.Windows.Input.RoutedUICommand("PanCurrentCamera", "PanCurrentCamera", typeof(CameraCommands));
        public static readonly System.Windows.Input.RoutedCommand DollyZoomCurrentCamera = new System.Windows.Input.RoutedUICommand("DollyZoomCurrentCamera", "DollyZoomCurrentCamera", typeof(CameraCommands));
        public static readonly System.Windows.Input.RoutedCommand TwistCurrentCamera = new System.Windows.Input.RoutedUICommand("TwistCurrentCamera", "TwistCurrentCamera", typeof(CameraCommands));
        /// <summary>
        /// ZoomToFit reuses a common-resource string, as several commands above do. Editing that
        /// string also changes the text of every other element that reads it.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand ZoomToFit = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.CommonResources.CommonResource.C_ZoomToFit, "ZoomToFit", typeof(CameraCommands));
        public static readonly System.Windows.Input.RoutedCommand LockUnlock = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.CommonResources.CommonResource.C_LockUnlock, "LockUnlock", typeof(CameraCommands));
        /// <summary>
        /// Like every command in this class, MatchCamera is built without a gesture collection. It
        /// has no shortcut unless an InputBinding is added elsewhere.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand MatchCamera = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.CameraCommands_Match_Camera_Command, "MatchCamera", typeof(CameraCommands));
    }

}
