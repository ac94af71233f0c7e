/*
 * Defines shared WPF routed commands for the animation timeline's animation and keyframe actions.
 * Each command pairs localized display text with a command name and this class as its owner type.
 * The command does nothing on its own: an element holding a CommandBinding for it supplies the
 * handler as the command routes through the element tree.
 */
namespace Daldarix.Common.Animation.AnimationUi.Commands
{
    using System.Reflection;
    using System.Windows.Input;
    using Daldarix.LocalizationResources.AnimationResources;

    //Define a cutom command used by the Animation Timeline Control
    [Obfuscation(Exclude = true)]
    public static class AnimationTimelineCommands
    {
        /// <summary>
        /// The display text is read from the resources once, during static initialization, so the
        /// resource culture active at first access sets the label. The empty gesture collections
        /// mean no keyboard shortcut is attached.
        /// </summary>
        public static RoutedCommand DeleteAnimations = new RoutedUICommand(AnimationResource.ATC_Delete_Animations_Command, "DeleteAnimations", typeof(AnimationTimelineCommands), new InputGestureCollection());
        public static RoutedCommand EditAnimations = new RoutedUICommand(AnimationResource.ACM_Edit_Animations_Header, "EditAnimations", typeof(AnimationTimelineCommands), new InputGestureCollection());

        public static RoutedCommand DeleteKeyframes = new RoutedUICommand(AnimationResource.ATC_Delete_Keyframes_Command, "DeleteKeyframes", typeof(AnimationTimelineCommands), new InputGestureCollection());
        public static RoutedCommand EditKeyframes = new RoutedUICommand(AnimationResource.KCM_Edit_Keyframes_Header, "EditKeyframes", typeof(AnimationTimelineCommands), new InputGestureCollection());
        /// <summary>
        /// This one passes no gesture collection, yet it also ends up with no default input
        /// gestures.
        /// </summary>
        public static RoutedCommand DuplicateKeyframes = new RoutedUICommand(AnimationResource.KCM_Duplicate_Keyframe_Header, "DuplicateKeyframes", typeof(AnimationTimelineCommands));
        public static RoutedCommand ResetSpeed = new RoutedUICommand(AnimationResource.ATC_Reset_Speed_Command, "ResetSpeed", typeof(AnimationTimelineCommands), new InputGestureCollection());
        public static RoutedCommand ZoomToTimeline = new RoutedUICommand(AnimationResource.ATC_Zoom_to_Timeline_Command, "ZoomToTimeline", typeof(AnimationTimelineCommands), new InputGestureCollection());
    }
}
