/*
 * Declares routed UI commands for animation and keyframe actions on the animation timeline. Each
 * command gets localized display text from a resource class, a command name, and this class as its
 * owner type. The class holds no behavior, so executing and enabling the commands is left to
 * whatever command bindings handle them.
 */
using Daldarix.LocalizationResources.AnimationResources;
using Daldarix.LocalizationResources.ContextMenuResources;
using System.Reflection;
using System.Windows.Input;

namespace Daldarix.Common.Animation.AnimationUi.Commands
{
    [Obfuscation(Exclude = true)]
    public static class AnimationTimelineCommands
    {
        /// <summary>
        /// An empty InputGestureCollection gives the command no keyboard shortcut, though gestures
        /// can still be added to it later.
        /// </summary>
        public static readonly RoutedCommand DeleteAnimations = new RoutedUICommand(AnimationResource.ATC_Delete_Animations_Command, "DeleteAnimations", typeof(AnimationTimelineCommands), new InputGestureCollection());

        public static readonly RoutedCommand EditAnimations = new RoutedUICommand(AnimationResource.ACM_Edit_Animations_Header, "EditAnimations", typeof(AnimationTimelineCommands), new InputGestureCollection());

        public static readonly RoutedCommand DeleteKeyframes = new RoutedUICommand(AnimationResource.ATC_Delete_Keyframes_Command, "DeleteKeyframes", typeof(AnimationTimelineCommands), new InputGestureCollection());

        /// <summary>
        /// The resource text is read once, when the static fields are initialized, so a later
        /// change of UI culture does not update these labels.
        /// </summary>
        public static readonly RoutedCommand EditKeyframes = new RoutedUICommand(AnimationResource.KCM_Edit_Keyframes_Header, "EditKeyframes", typeof(AnimationTimelineCommands), new InputGestureCollection());

        /// <summary>
        /// Declared without a gesture collection, so like the others it starts with no shortcut.
        /// </summary>
        public static readonly RoutedCommand DuplicateKeyframes = new RoutedUICommand(AnimationResource.KCM_Duplicate_Keyframe_Header, "DuplicateKeyframes", typeof(AnimationTimelineCommands));

        public static readonly RoutedCommand ResetSpeed = new RoutedUICommand(AnimationResource.ATC_Reset_Speed_Command, "ResetSpeed", typeof(AnimationTimelineCommands), new InputGestureCollection());

        public static readonly RoutedCommand ZoomToTimeline = new RoutedUICommand(AnimationResource.ATC_Zoom_to_Timeline_Command, "ZoomToTimeline", typeof(AnimationTimelineCommands), new InputGestureCollection());

        /// <summary>
        /// Typed as RoutedUICommand, so callers can read Text without a cast; the label comes from
        /// the context-menu resources instead of the animation ones.
        /// </summary>
        public static readonly RoutedUICommand CopySettings = new(ContextMenuResource.CM_Copy_Settings, "CopySettings", typeof(AnimationTimelineCommands));

        public static readonly RoutedUICommand PasteSettings = new(ContextMenuResource.CM_Paste_Settings, "PasteSettings", typeof(AnimationTimelineCommands));

        public static readonly RoutedUICommand HideShowKeyframes = new(AnimationResource.KCM_Suppress_Keyframe_Header, "HideShowKeyframes", typeof(AnimationTimelineCommands));

        public static readonly RoutedUICommand ShowPreviousKeyframe = new(AnimationResource.KCM_Unsuppress_Previous_Keyframe_Header, "ShowPreviousKeyframe", typeof(AnimationTimelineCommands));

        public static readonly RoutedUICommand ShowAllKeyframes = new(AnimationResource.KCM_Unsuppress_All_Keyframes_Header, "ShowAllKeyframes", typeof(AnimationTimelineCommands));
    }
}
