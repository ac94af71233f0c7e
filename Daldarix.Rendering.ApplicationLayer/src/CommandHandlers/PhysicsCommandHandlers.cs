/*
 * Binds the physics commands to handlers that drive a physics simulation. The commands start,
 * pause and stop it, reset it, record it, toggle an earthquake effect, manage saved simulation
 * states and feed keyboard driving input. The constructor registers every command in the inherited
 * commandBindings collection, and WPF then calls each can-execute handler to enable or disable its
 * command. Most availability checks read the physics manager's IsPhysicsActive flag, and many also
 * need the product's physics feature setting. Driving commands come in key-down and key-up pairs
 * that set and clear one flag each on the keyboard driving adapter, and stopping the simulation
 * clears all of those flags.
 */
#region
using System.Windows.Input;
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.Animation.Physics.Manage;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.Interaction.WPF;
using Daldarix.UI.Commands;
#endregion

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers {
    /// <summary>
    /// Holds no state of its own beyond the injected services; all runtime state lives in the
    /// physics manager, its data model and the keyboard driving adapter.
    /// </summary>
    public class PhysicsCommandHandlers : CommandHandlersBase {
        private readonly PhysicsManager _physicsManager;
        private readonly IComposerProductSettings _productSettings;
        private readonly IAnimationCurrents _animationCurrents;
        private readonly ILongJobManager _longJobManager;
        private readonly PhysicsManagerDataModel _physicsManagerDataModel;
        private readonly IAnimationPlaybackManager _animationPlaybackManager;

        private readonly WPFInputManager _wpfInputManager;

        public PhysicsCommandHandlers(IPhysicsManager physicsManager, IComposerProductSettings productSettings,
            IAnimationCurrents animationCurrents, ILongJobManager longJobManager,
            PhysicsManagerDataModel physicsManagerDataModel, IAnimationPlaybackManager animationPlaybackManager, WPFInputManager wpfInputManager) {
            _productSettings = productSettings;
            _animationCurrents = animationCurrents;
            _longJobManager = longJobManager;
            // The injected interface is cast to the concrete PhysicsManager, so construction
            // throws InvalidCastException if another IPhysicsManager implementation is supplied.
            _physicsManager = (PhysicsManager) physicsManager;
            // Hands the manager the same animation currents this class passes to Start and
            // EnableRecording.
            _physicsManager.AnimationCurrents = animationCurrents;
            _physicsManagerDataModel = physicsManagerDataModel;
            _animationPlaybackManager = animationPlaybackManager;
            _wpfInputManager = wpfInputManager;

            // Each binding pairs a routed command with its execute handler and its can-execute
            // handler; the command is enabled only while the can-execute handler sets CanExecute
            // to true.
            commandBindings.Add(new CommandBinding(PhysicsCommands.TogglePhysics, ExecuteTogglePhysics,
                CanExecuteTogglePhysics));
            commandBindings.Add(new CommandBinding(PhysicsCommands.StopPhysics, ExecuteStopPhysics,
                CanExecuteStopPhysics));
            commandBindings.Add(new CommandBinding(PhysicsCommands.ResetPhysics, ExecuteResetPhysics,
                CanExecuteResetPhysics));
            commandBindings.Add(new CommandBinding(PhysicsCommands.RecordPhysics, ExecuteRecordPhysics,
                CanExecuteRecordPhysics));
            commandBindings.Add(new CommandBinding(PhysicsCommands.ToggleEarthquake, HandleToggleEarthquake,
                CanToggleEarthquake));
            commandBindings.Add(new CommandBinding(PhysicsCommands.ApplySimulationState, ExecuteApplySimulationState,
                CanExecuteApplySimulationState));
            commandBindings.Add(new CommandBinding(PhysicsCommands.DeleteSimulationState, ExecuteDeleteSimulationState,
                CanExecuteDeleteSimulationState));
            commandBindings.Add(new CommandBinding(PhysicsCommands.AddSimulationState, ExecuteAddSimulationState,
                CanExecuteAddSimulationState));
            // All twelve driving bindings share CanExecuteKeys, so driving input is accepted only
            // while the simulation is active.
            commandBindings.Add(new CommandBinding(PhysicsCommands.ThrottleFront, ExecuteThrottleFrontKeyDown,
                CanExecuteKeys));
            commandBindings.Add(new CommandBinding(PhysicsCommands.StopThrottleFront, ExecuteThrottleFrontKeyUp,
                CanExecuteKeys));
            commandBindings.Add(new CommandBinding(PhysicsCommands.ThrottleReverse, ExecuteThrottleReverseKeyDown,
                CanExecuteKeys));
            commandBindings.Add(new CommandBinding(PhysicsCommands.StopThrottleReverse, ExecuteThrottleReverseKeyUp,
                CanExecuteKeys));
            commandBindings.Add(new CommandBinding(PhysicsCommands.SteerLeft, ExecuteSteerLeftKeyDown,
                CanExecuteKeys));
            commandBindings.Add(new CommandBinding(PhysicsCommands.StopSteerLeft, ExecuteSteerLeftKeyUp,
                CanExecuteKeys));
            commandBindings.Add(new CommandBinding(PhysicsCommands.SteerRight, ExecuteSteerRightKeyDown,
                CanExecuteKeys));
            commandBindings.Add(new CommandBinding(PhysicsCommands.StopSteerRight, ExecuteSteerRightKeyUp,
                CanExecuteKeys));
            commandBindings.Add(new CommandBinding(PhysicsCommands.Brake, ExecuteBrakeKeyDown,
                CanExecuteKeys));
            commandBindings.Add(new CommandBinding(PhysicsCommands.StopBrake, ExecuteBrakeKeyUp,
                CanExecuteKeys));
            commandBindings.Add(new CommandBinding(PhysicsCommands.HandBrake, ExecuteHandBrakeKeyDown,
                CanExecuteKeys));
            commandBindings.Add(new CommandBinding(PhysicsCommands.StopHandBrake, ExecuteHandBrakeKeyUp,
                CanExecuteKeys));
        }

        /// <summary>
        /// Either pauses or resumes a running simulation, or starts a new one when none is active.
        /// </summary>
        private void ExecuteTogglePhysics(object sender, ExecutedRoutedEventArgs e) {
            // When a simulation is already active, the command only flips its pause state and does
            // not restart it.
            if (_physicsManager.IsPhysicsActive) {
                _physicsManager.TogglePause();
                return;
            }

            // Start runs through the long-job manager with the current animation data; the
            // manager's flags are set in the second delegate given to RunLongJob, not right after
            // this call.
            _longJobManager.RunLongJob(
                () => { _physicsManager.Start(_animationCurrents); },
                () => {
                    // Marks the simulation as running and unpaused, so a later toggle goes through
                    // the TogglePause branch.
                    _physicsManager.IsPaused = false;
                    _physicsManager.IsPhysicsActive = true;
                });
        }

        private void CanExecuteTogglePhysics(object sender, CanExecuteRoutedEventArgs e) {
            // Starting is refused when the product lacks physics support or when an animation
            // already exists.
            e.CanExecute = _productSettings.FeatureSettings.SupportsPhysics && !_animationPlaybackManager.IsAnimationExists;
        }

        private void CanExecuteStopPhysics(object sender, CanExecuteRoutedEventArgs e) {
            // Stop needs an active simulation and physics support.
            e.CanExecute = _physicsManager.IsPhysicsActive && _productSettings.FeatureSettings.SupportsPhysics;
        }

        /// <summary>
        /// Clears each of the six driving flags before stopping, so a key still held when the
        /// simulation stops does not leave its flag set. A later key-up may be refused by
        /// CanExecuteKeys once physics is inactive.
        /// </summary>
        private void ExecuteStopPhysics(object sender, ExecutedRoutedEventArgs e) {
            _wpfInputManager.KeyboardDrivingAdapter.ThrottleFront = false;
            _wpfInputManager.KeyboardDrivingAdapter.ThrottleReverse = false;
            _wpfInputManager.KeyboardDrivingAdapter.SteerLeft = false;
            _wpfInputManager.KeyboardDrivingAdapter.SteerRight = false;
            _wpfInputManager.KeyboardDrivingAdapter.Brake = false;
            _wpfInputManager.KeyboardDrivingAdapter.HandBrake = false;

            _physicsManager.Stop(false);
        }

        private void CanExecuteResetPhysics(object sender, CanExecuteRoutedEventArgs e) {
            // Uses the same rule as stop: an active simulation and physics support.
            e.CanExecute = _physicsManager.IsPhysicsActive && _productSettings.FeatureSettings.SupportsPhysics;
        }

        private void ExecuteResetPhysics(object sender, ExecutedRoutedEventArgs e) {
            _physicsManager.ResetPhysics();
        }

        private void CanToggleEarthquake(object sender, CanExecuteRoutedEventArgs e) {
            // Uses the same rule as TogglePhysics, so the earthquake flag can be changed before a
            // simulation starts.
            e.CanExecute = _productSettings.FeatureSettings.SupportsPhysics && !_animationPlaybackManager.IsAnimationExists;
        }

        private void HandleToggleEarthquake(object sender, ExecutedRoutedEventArgs e) {
            // Inverts the data model's current value, so two executions restore the original
            // setting.
            _physicsManagerDataModel.EnableEarthquakeEffect = !_physicsManagerDataModel.EnableEarthquakeEffect;
        }

        private void CanExecuteApplySimulationState(object sender, CanExecuteRoutedEventArgs e) {
            // Enabled only when the command parameter is a simulation-state view model; the
            // execute handler then casts it with as.
            e.CanExecute = e.Parameter is ISimulationStateViewModel;
        }

        private void ExecuteApplySimulationState(object sender, ExecutedRoutedEventArgs e) {
            _physicsManager.ApplySimulationState(e.Parameter as ISimulationStateViewModel);
        }

        private void CanExecuteDeleteSimulationState(object sender, CanExecuteRoutedEventArgs e) {
            // Uses the same type check as apply; deleting does not require an active simulation.
            e.CanExecute = e.Parameter is ISimulationStateViewModel;
        }

        private void ExecuteDeleteSimulationState(object sender, ExecutedRoutedEventArgs e) {
            _physicsManager.DeleteSimulationState(e.Parameter as ISimulationStateViewModel);
        }

        private void CanExecuteAddSimulationState(object sender, CanExecuteRoutedEventArgs e) {
            // Gives false when _physicsManager is null instead of reading the flag; a snapshot can
            // be recorded only during an active simulation.
            e.CanExecute = _physicsManager?.IsPhysicsActive ?? false;
        }

        private void ExecuteAddSimulationState(object sender, ExecutedRoutedEventArgs e) {
            // Asks the manager to capture the current simulation as a new state.
            _physicsManager.RecordSimulationState();
        }

        private void ExecuteRecordPhysics(object sender, ExecutedRoutedEventArgs e) {
            // Turns on recording for the current animation data; CanExecuteRecordPhysics disables
            // the command while DoRecording is already true.
            _physicsManager.EnableRecording(_animationCurrents);
        }

        private void CanExecuteRecordPhysics(object sender, CanExecuteRoutedEventArgs e) {
            // Refused while recording is already on, when physics is unsupported, or when an
            // animation exists.
            e.CanExecute = !_physicsManager.DoRecording && _productSettings.FeatureSettings.SupportsPhysics && !_animationPlaybackManager.IsAnimationExists;
        }

        /// <summary>
        /// Each key-down handler sets one adapter flag to true, and the matching key-up handler
        /// below sets it back to false.
        /// </summary>
        private void ExecuteThrottleFrontKeyDown(object sender, ExecutedRoutedEventArgs e) {
            _wpfInputManager.KeyboardDrivingAdapter.ThrottleFront = true;
        }

        private void ExecuteThrottleFrontKeyUp(object sender, ExecutedRoutedEventArgs e) {
            _wpfInputManager.KeyboardDrivingAdapter.ThrottleFront = false;
        }

        private void ExecuteThrottleReverseKeyDown(object sender, ExecutedRoutedEventArgs e) {
            _wpfInputManager.KeyboardDrivingAdapter.ThrottleReverse = true;
        }

        private void ExecuteThrottleReverseKeyUp(object sender, ExecutedRoutedEventArgs e) {
            _wpfInputManager.KeyboardDrivingAdapter.ThrottleReverse = false;
        }

        /// <summary>
        /// The steering handlers are declared right before left, but each handler is bound to its
        /// own command in the constructor.
        /// </summary>
        private void ExecuteSteerRightKeyDown(object sender, ExecutedRoutedEventArgs e) {
            _wpfInputManager.KeyboardDrivingAdapter.SteerRight = true;
        }

        private void ExecuteSteerRightKeyUp(object sender, ExecutedRoutedEventArgs e) {
            _wpfInputManager.KeyboardDrivingAdapter.SteerRight = false;
        }

        private void ExecuteSteerLeftKeyDown(object sender, ExecutedRoutedEventArgs e) {
            _wpfInputManager.KeyboardDrivingAdapter.SteerLeft = true;
        }

        private void ExecuteSteerLeftKeyUp(object sender, ExecutedRoutedEventArgs e) {
            _wpfInputManager.KeyboardDrivingAdapter.SteerLeft = false;
        }

        private void ExecuteBrakeKeyDown(object sender, ExecutedRoutedEventArgs e) {
            _wpfInputManager.KeyboardDrivingAdapter.Brake = true;
        }

        private void ExecuteBrakeKeyUp(object sender, ExecutedRoutedEventArgs e) {
            _wpfInputManager.KeyboardDrivingAdapter.Brake = false;
        }

        /// <summary>
        /// The hand brake has its own flag, separate from the brake flag.
        /// </summary>
        private void ExecuteHandBrakeKeyDown(object sender, ExecutedRoutedEventArgs e) {
            _wpfInputManager.KeyboardDrivingAdapter.HandBrake = true;
        }

        private void ExecuteHandBrakeKeyUp(object sender, ExecutedRoutedEventArgs e) {
            _wpfInputManager.KeyboardDrivingAdapter.HandBrake = false;
        }

        /// <summary>
        /// Shared can-execute handler for every driving command: both press and release are enabled
        /// only while IsPhysicsActive is true.
        /// </summary>
        private void CanExecuteKeys(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _physicsManager.IsPhysicsActive;
        }
    }
}
