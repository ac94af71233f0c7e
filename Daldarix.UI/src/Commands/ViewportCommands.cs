/*
 * Declares routed commands for viewport rendering, selection, transform, camera and sub-viewport
 * actions, each a single static RoutedUICommand labelled from localized resources. Handlers are
 * supplied by CommandBindings on elements in the routing path. Commands compare by reference, so
 * bindings, menu items and input bindings must point at these exact fields. No constructor here is
 * given input gestures, so a keyboard shortcut exists only where an InputBinding is added for a
 * command.
 */
using System.Windows.Input;
using System.Reflection;
using Daldarix.LocalizationResources.UICommandResources;
using Daldarix.LocalizationResources.TooltipResources;

namespace Daldarix.UI.Commands
{
    [Obfuscation(Exclude = true)]
    public static class ViewportCommands
    {
        /// <summary>
        /// Typed RoutedUICommand, unlike most fields here, so its Text can be read straight from
        /// the field.
        /// </summary>
        public static readonly RoutedUICommand ToggleRaytracer =
            new RoutedUICommand(UICommandResource.ViewportCommands_Toggle_Raytracer_Command, "ToggleRaytracer", typeof(ViewportCommands));
        public static readonly RoutedCommand ToggleShowHUD =
          new RoutedUICommand(UICommandResource.ViewportCommands_Show_HUD_Command, "ToggleShowHUD", typeof(ViewportCommands));
        public static readonly RoutedCommand ToggleRenderingPaused =
         new RoutedUICommand(UICommandResource.ViewportCommands_Pause_Rendering_Command, "ToggleRenderingPaused", typeof(ViewportCommands));

        /// <summary>
        /// The text comes from a tooltip resource instead of the command resources, so the
        /// command's Text is the tooltip wording.
        /// </summary>
        public static readonly RoutedUICommand ToggleDenoiser =
            new RoutedUICommand(TooltipResource.DT_Turn_Denoiser_on_off_tooltip, "ToggleDenoiser", typeof(ViewportCommands));

        public static readonly RoutedCommand TransformMode =
            new RoutedUICommand(UICommandResource.ViewportCommands_Transform_Mode_Command, "TransformMode", typeof(ViewportCommands));
        /// <summary>
        /// Reuses the ViewCommands camera-mode text but is a separate object named
        /// "ViewportCameraMode". A binding for ViewCommands.CameraMode does not handle this
        /// command, and the distinct Name keeps the two apart in name-based lookups.
        /// </summary>
        public static readonly RoutedCommand CameraMode =
            new RoutedUICommand(UICommandResource.ViewCommands_Camera_Mode_Command, "ViewportCameraMode", typeof(ViewportCommands));

        /// <summary>
        /// The next and previous variants are separate commands, so each direction needs its own
        /// binding, and how a mode is cycled is left to the handler.
        /// </summary>
        public static readonly RoutedCommand NextSelectionMode =
            new RoutedUICommand(UICommandResource.ViewportCommands_Next_Selection_Mode_Command, "NextSelectionMode", typeof(ViewportCommands));
        public static readonly RoutedCommand PreviousSelectionMode =
            new RoutedUICommand(UICommandResource.ViewportCommands_Previous_Selection_Mode_Command, "PreviousSelectionMode", typeof(ViewportCommands));

        public static readonly RoutedCommand NextTransformMode =
            new RoutedUICommand(UICommandResource.ViewportCommands_Next_Transform_Mode_Command, "NextTransformMode", typeof(ViewportCommands));
        public static readonly RoutedCommand PreviousTransformMode =
            new RoutedUICommand(UICommandResource.ViewportCommands_Previous_Transform_Mode_Command, "PreviousTransformMode", typeof(ViewportCommands));

        /// <summary>
        /// The command holds no mode value, so any choice of mode has to travel as the
        /// CommandParameter of the invocation.
        /// </summary>
        public static readonly RoutedCommand SelectSelectionMode =
            new RoutedUICommand(UICommandResource.ViewportCommands_Select_Selection_Mode_Command, "SelectSelectionMode", typeof(ViewportCommands));
        public static readonly RoutedCommand SelectTransformMode =
            new RoutedUICommand(UICommandResource.ViewportCommands_Select_Transform_Mode_Command, "SelectTransformMode", typeof(ViewportCommands));

        public static readonly RoutedCommand NextCameraMode =
            new RoutedUICommand(UICommandResource.ViewportCommands_Next_Camera_Mode_Command, "NextCameraMode", typeof(ViewportCommands));

        public static readonly RoutedCommand NextRenderMode =
            new RoutedUICommand(UICommandResource.ViewportCommands_Next_Render_Mode_Command, "NextRenderMode", typeof(ViewportCommands));

        public static readonly RoutedCommand SelectMultiViewportViewType =
            new RoutedUICommand(UICommandResource.ViewportCommands_Select_Multi_Viewport_View_Type_Command, "SelectMultiViewportViewType", typeof(ViewportCommands));

        /// <summary>
        /// Copy, paste and paste-to-all are three independent commands with nothing linking them
        /// here, so enabling paste only after a copy is up to the CanExecute handlers.
        /// </summary>
        public static readonly RoutedCommand CopySubViewportCurrents =
            new RoutedUICommand(UICommandResource.ViewportCommands_Copy_Sub_Viewport_Currents_Command, "CopySubViewportCurrents", typeof(ViewportCommands));
        public static readonly RoutedCommand PasteSubViewportCurrents =
            new RoutedUICommand(UICommandResource.ViewportCommands_Paste_Sub_Viewport_Currents_Command, "PasteSubViewportCurrents", typeof(ViewportCommands));
        public static readonly RoutedCommand PasteSubViewportCurrentsToAll =
            new RoutedUICommand(UICommandResource.ViewportCommands_Paste_Sub_Viewport_Currents_To_All_Command, "PasteSubViewportCurrentsToAll", typeof(ViewportCommands));

        public static readonly RoutedCommand HideSelection =
            new RoutedUICommand(UICommandResource.ViewportCommands_Hide_Selection_Command, "HideSelection", typeof(ViewportCommands));

        public static readonly RoutedCommand ToggleDithering =
            new RoutedUICommand(UICommandResource.ViewportCommands_Toggle_Dithering_Command, "ToggleDithering", typeof(ViewportCommands));
    }
}
