/*
 * Wires the turntable presentation commands to a turntable view model by turning each routed
 * command's can-execute and execute callbacks into reads and calls on that view model. Nothing is
 * bound unless the product's feature settings support turntable presentation, so otherwise these
 * commands stay unhandled by this class. Add, remove and reset leave both enablement and action to
 * the view model's own commands. Toggle and play/pause each pick between two of those commands
 * from the presentation mode or the playing state. Accelerate, decelerate and reverse are enabled
 * only while playing.
 */
using System.Reflection;
using System.Windows.Input;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.UI.Commands;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    [Obfuscation(Exclude = true)]
    public class TurntablePresentationCommandHandlers : CommandHandlersBase
    {
        private readonly DocumentViewModel documentViewModel;
        private readonly TurntablePresentationViewModel turntableViewModel;
        private readonly IFeatureSettings featureSettings;

        /// <summary>
        ///     Instantiate an instance of this class to start handling 
        ///     commands on the given target view model.
        /// </summary>
        /// <param name="documentViewModel"> Main viewModel of the app. </param>
        /// <param name="turntableViewModel"> Turntable viewModel of the app.</param>
        public TurntablePresentationCommandHandlers(DocumentViewModel documentViewModel, TurntablePresentationViewModel turntableViewModel, IComposerProductSettings productSettings)
        {
            this.documentViewModel = documentViewModel;
            this.turntableViewModel = turntableViewModel;
            // Only the feature settings are kept from productSettings; the rest of the product
            // settings is not stored.
            featureSettings = productSettings.FeatureSettings;

            // Returning early leaves commandBindings empty, so this instance handles none of the
            // eight commands below.
            if (!featureSettings.SupportsTurntablePresentation)
                return;

            commandBindings.Add(new CommandBinding(TurntablePresentationCommands.ToggleTurntableForSelectedModels, ExecuteToggleTurntableForSelectedModels, CanToggleTurntableForSelectedModels));
            commandBindings.Add(new CommandBinding(TurntablePresentationCommands.ToggleTurntablePlayPause, ExecuteToggleTurntablePlayPause, CanToggleTurntablePlayPause));
            commandBindings.Add(new CommandBinding(TurntablePresentationCommands.AccelerateTurntable, ExecuteAccelerateTurntable, CanAccelerateTurntable));
            commandBindings.Add(new CommandBinding(TurntablePresentationCommands.DecelerateTurntable, ExecuteDecelerateTurntable, CanDecelerateTurntable));
            commandBindings.Add(new CommandBinding(TurntablePresentationCommands.ReverseTurntable, ExecuteReverseTurntable, CanReverseTurntable));
            commandBindings.Add(new CommandBinding(TurntablePresentationCommands.ResetTurntable, ExecuteResetTurntable, CanResetTurntable));
            commandBindings.Add(new CommandBinding(TurntablePresentationCommands.AddTurntable, ExecuteAddTurntable, CanAddTurntable));
            commandBindings.Add(new CommandBinding(TurntablePresentationCommands.RemoveTurntable, ExecuteRemoveTurntable, CanRemoveTurntable));
        }

        private bool IsTurntableApplied()
        {
            return turntableViewModel.IsTurntablePresentationModeOn;
        }

        private void CanResetTurntable(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enablement mirrors the view model's ResetTurntable command called with a null
            // parameter, so its rules decide when reset is available. The add and remove pairs
            // below follow the same pattern.
            e.CanExecute = turntableViewModel.ResetTurntable.CanExecute(null);
        }

        private void ExecuteResetTurntable(object sender, ExecutedRoutedEventArgs e)
        {
            turntableViewModel.ResetTurntable.Execute(null);
        }

        private void CanAddTurntable(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = turntableViewModel.CreateTurntable.CanExecute(null);
        }

        private void ExecuteAddTurntable(object sender, ExecutedRoutedEventArgs e)
        {
            turntableViewModel.CreateTurntable.Execute(null);
        }

        private void CanRemoveTurntable(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = turntableViewModel.RemoveTurntable.CanExecute(null);
        }

        private void ExecuteRemoveTurntable(object sender, ExecutedRoutedEventArgs e)
        {
            turntableViewModel.RemoveTurntable.Execute(null);
        }

        private void CanToggleTurntableForSelectedModels(object sender, CanExecuteRoutedEventArgs e)
        {
            // This is gated by CanToggleTurntablePresentationMode, not by the CanExecute of
            // CreateTurntable or RemoveTurntable, which the execute handler does not consult.
            e.CanExecute = turntableViewModel.CanToggleTurntablePresentationMode;
        }

        private void ExecuteToggleTurntableForSelectedModels(object sender, ExecutedRoutedEventArgs e)
        {
            // When the mode is off, a turntable is created; when it is on, the turntable is
            // removed, so one command both enters and leaves the presentation.
            if(!turntableViewModel.IsTurntablePresentationModeOn)
            {
                turntableViewModel.CreateTurntable.Execute(null);
                return;
            }
            turntableViewModel.RemoveTurntable.Execute(null);
           
        }

        private void CanToggleTurntablePlayPause(object sender, CanExecuteRoutedEventArgs e)
        {
            // Play/pause is available whenever the presentation mode is on, whether or not the
            // turntable is currently playing.
            e.CanExecute = turntableViewModel.IsTurntablePresentationModeOn;
        }

        private void ExecuteToggleTurntablePlayPause(object sender, ExecutedRoutedEventArgs e)
        {
            // IsPlaying picks the branch: a playing turntable stops through EndTurntable, and a
            // stopped one starts through StartTurntable.
            if (turntableViewModel.IsPlaying) { turntableViewModel.EndTurntable.Execute(null); }
            else { turntableViewModel.StartTurntable.Execute(null); }
        }

        private void CanAccelerateTurntable(object sender, CanExecuteRoutedEventArgs e)
        {
            // Speed changes are offered only while the turntable is playing; once it stops,
            // accelerate, decelerate and reverse are all disabled.
            e.CanExecute = turntableViewModel.IsPlaying;
        }

        private void ExecuteAccelerateTurntable(object sender, ExecutedRoutedEventArgs e)
        {
            turntableViewModel.AccelerateTurntable.Execute(null);
        }

        private void CanDecelerateTurntable(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = turntableViewModel.IsPlaying;
        }

        private void ExecuteDecelerateTurntable(object sender, ExecutedRoutedEventArgs e)
        {
            turntableViewModel.DecelerateTurntable.Execute(null);
        }

        private void CanReverseTurntable(object sender, CanExecuteRoutedEventArgs e)
        {
            // This uses the same gate as accelerate and decelerate, so reversing direction needs a
            // playing turntable.
            e.CanExecute = turntableViewModel.IsPlaying;
        }

        private void ExecuteReverseTurntable(object sender, ExecutedRoutedEventArgs e)
        {
            turntableViewModel.ReverseTurntable.Execute(null);
        }
    }
}
