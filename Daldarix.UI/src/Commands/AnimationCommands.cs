/*
 * Declares the animation playback, timeline, keyframe and animation-grouping commands, plus one
 * simulation-manager command, as shared RoutedUICommand instances for menus, toolbars and key
 * presses to refer to. None of these fields does any work itself: executing one raises routed
 * events that travel through the WPF element tree until a CommandBinding for the same instance
 * handles them. The behaviour therefore lives wherever those bindings are registered. Each command
 * is built from a localized display text, a name string and an owner type, and four of them carry
 * a default key gesture.
 */
namespace Daldarix.UI.Commands {

    [System.Reflection.Obfuscation(Exclude=true)]
    public static class AnimationCommands {
        /// <summary>
        /// Passing an empty InputGestureCollection gives the command no default shortcut, the same
        /// result as the three-argument constructor used by some fields below. A gesture can still
        /// be added later through InputBindings or the command's InputGestures.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand PlayAnimation = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Play_Animation_Command, "PlayAnimation", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection());
        public static readonly System.Windows.Input.RoutedCommand PauseAnimation = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Pause_Animation_Command, "PauseAnimation", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection());
        /// <summary>
        /// Ctrl+F8 is this command's default gesture. WPF acts on it only when the focused
        /// element's route holds a CommandBinding for this exact instance, so the shortcut does
        /// nothing in a window that never binds the command.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand TogglePlayPauseAnimation = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Toggle_Play_Pause_Animation_Command, "TogglePlayPauseAnimation", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection(new System.Windows.Input.InputGesture[] {
                            new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F8, System.Windows.Input.ModifierKeys.Control)}));
        /// <summary>
        /// Shares its display text with TogglePlayPauseAnimation but is a separate instance, with
        /// its own name and no gesture. Ctrl+F8 never reaches it, and a binding for one of the two
        /// never handles the other, so each instance needs its own handler.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand PresentationModeTogglePlayPauseAnimation = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Toggle_Play_Pause_Animation_Command, "PresentationTogglePlayPauseAnimation", typeof(AnimationCommands));
        /// <summary>
        /// Ctrl+F7 is the default gesture for the reverse toggle. Gestures belong to each command
        /// instance, so changing this key leaves Ctrl+F8 on the forward toggle untouched.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand TogglePlayPauseReverseAnimation = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Toggle_Play_Pause_Reverse_Animation_Command, "TogglePlayPauseReverseAnimation", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection(new System.Windows.Input.InputGesture[] {
                            new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F7, System.Windows.Input.ModifierKeys.Control)}));
        public static readonly System.Windows.Input.RoutedCommand MoveToBeginning = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Move_To_Beginning_Command, "MoveToBeginning", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection());
        public static readonly System.Windows.Input.RoutedCommand MoveToEnd = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Move_To_End_Command, "MoveToEnd", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection());
        public static readonly System.Windows.Input.RoutedCommand StopAnimation = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Stop_Animation_Command, "StopAnimation", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection());
        /// <summary>
        /// The command object carries no factor or target value. Any speed must come from the
        /// command parameter or from the handler that binds it.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand MultiplyAnimationPlaybackSpeed = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Multiply_Animation_Playback_Speed_Command, "MultiplyAnimationPlaybackSpeed", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection());
        public static readonly System.Windows.Input.RoutedCommand SetAnimationPlaybackSpeed = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Set_Animation_Playback_Speed_Command, "SetAnimationPlaybackSpeed", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection());
        public static readonly System.Windows.Input.RoutedCommand MoveAnimationTimeBy = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Move_Animation_Time_By_Command, "MoveAnimationTimeBy", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection());
        /// <summary>
        /// Ctrl+Right and Ctrl+Left step time forward and backward, while MoveAnimationTimeBy above
        /// has no gesture. The step size is not held by these commands.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand MoveAnimationTimeForwardBy = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Move_Animation_Time_Forward_By_Command, "MoveAnimationTimeForwardBy", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection(new System.Windows.Input.InputGesture[] {
                            new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Right, System.Windows.Input.ModifierKeys.Control)}));
        public static readonly System.Windows.Input.RoutedCommand MoveAnimationTimeBackwardBy = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Move_Animation_Time_Backward_By_Command, "MoveAnimationTimeBackwardBy", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection(new System.Windows.Input.InputGesture[] {
                            new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Left, System.Windows.Input.ModifierKeys.Control)}));
        public static readonly System.Windows.Input.RoutedCommand SetAnimationTimeTo = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Set_Animation_Time_To_Command, "SetAnimationTimeTo", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection());
        /// <summary>
        /// Built without a gesture collection, so it has no default shortcut, like the fields that
        /// pass an empty collection explicitly.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand CreateKeyframeForSelection = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Add_Keyframe_Command, "CreateKeyframeForSelection", typeof(AnimationCommands));
        public static readonly System.Windows.Input.RoutedCommand CreateKeyframeForCurrentCamera = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Add_Keyframe_for_Current_Camera_Command, "CreateKeyframeForCurrentCamera", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection());
        public static readonly System.Windows.Input.RoutedCommand CreateVideoTextureAnimation = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Reset_Video_Texture_Animation_Command, "CreateVideoTextureAnimation", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection());
        public static readonly System.Windows.Input.RoutedCommand CreateRotationAnimationForSelection = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Add_Rotation_Animation_Command, "CreateRotationAnimationForSelection", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection());
        public static readonly System.Windows.Input.RoutedCommand CreateFocalRotationAnimationForSelection = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.AnimationCommands_Add_Focus_Rotation_Animation_Command, "CreateFocalRotationAnimationForSelection", typeof(AnimationCommands), new System.Windows.Input.InputGestureCollection());
        /// <summary>
        /// Declared in this class but constructed with PhysicsCommands as owner and the name
        /// ShowSimulationManager, so OwnerType and Name report those values. Code that reaches it
        /// through this field still gets the same single instance.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand ShowPhysicsManager = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.PhysicsCommands_Show_Simulation_Manager_Command, "ShowSimulationManager", typeof(PhysicsCommands));
        /// <summary>
        /// The two grouping commands take their text from the common and animation resource tables
        /// rather than the UI command table. They are independent instances, so enabling one
        /// through CanExecute says nothing about the other.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand AddAnimationsToNewGroup = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.CommonResources.CommonResource.C_Add_To_New_Group, "AddAnimationsToNewGroup", typeof(AnimationCommands));
        public static readonly System.Windows.Input.RoutedCommand UnGroupSelectedAnimations = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.AnimationResources.AnimationResource.TC_UngroupAnimations, "UnGroupSelectedAnimations", typeof(AnimationCommands));
    }

}
