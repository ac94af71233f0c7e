/*
 * Builds the WPF command bindings for the queue's render job commands and attaches them to, or
 * detaches them from, an element. EditRenderJob forwards its JobVM parameter to the controller's
 * ShowRenderJobEditDialog. The two move commands are enabled only when their parameter is a JobVM.
 */
using System.Collections;
using System.Windows;
using System.Windows.Input;
using Daldarix.Queue.ApplicationLayer.ViewModels;
 using Daldarix.Queue.UI;

namespace Daldarix.Queue.ApplicationLayer
{
    public class QueueCommandHandlers
    {
        private readonly QueueApplicationController queueApplicationController;
        /// <summary>
        /// An ArrayList is used so the list can go straight to CommandBindingCollection.AddRange,
        /// which takes an ICollection.
        /// </summary>
        private readonly ArrayList _commandBindings = new ArrayList();

        public QueueCommandHandlers(QueueApplicationController queueApplicationController)
        {
            _commandBindings.Add(new CommandBinding(QueueCommands.EditRenderJob, ExecuteEditRenderJob));
            _commandBindings.Add(new CommandBinding(QueueCommands.MoveRenderJobToLocal, ExecuteMoveRenderJobToLocal, CanMoveRenderJobToLocal));
            _commandBindings.Add(new CommandBinding(QueueCommands.MoveRenderJobToRemote, ExecuteMoveRenderJobToRemote, CanMoveRenderJobToRemote));
            this.queueApplicationController = queueApplicationController;
        }

        private void ExecuteEditRenderJob(object sender, ExecutedRoutedEventArgs e)
        {
            // A null parameter, or one that is not a JobVM, is ignored, so no dialog opens.
            var jobVM = e.Parameter as JobVM;
            if (jobVM == null)
                return;

            queueApplicationController.ShowRenderJobEditDialog(jobVM);
        }


        private void CanMoveRenderJobToLocal(object sender, CanExecuteRoutedEventArgs e)
        {
            // Any other parameter, null included, leaves CanExecute at its default false, which
            // disables the command.
            if (!(e.Parameter is JobVM))
                return;

            e.CanExecute = true;
        }

        private void ExecuteMoveRenderJobToLocal(object sender, ExecutedRoutedEventArgs e)
        {
            var jobVM = e.Parameter as JobVM;
            if (jobVM == null)
                return;
        }

        private void CanMoveRenderJobToRemote(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!(e.Parameter is JobVM))
                return;

            e.CanExecute = true;
        }


        private void ExecuteMoveRenderJobToRemote(object sender, ExecutedRoutedEventArgs e)
        {
            var jobVM = e.Parameter as JobVM;
            if (jobVM == null)
                return;
        }

        /// <summary>
        /// Attaches the bindings to the given element; the controller attaches them to its main
        /// window in Start.
        /// </summary>
        public void AttachCommandBindings(FrameworkElement element)
        {
            element.CommandBindings.AddRange(_commandBindings);
        }

        /// <summary>
        /// Removes the same binding instances that AttachCommandBindings added; an element that
        /// does not hold them is left as it is.
        /// </summary>
        public void DetachCommandBindings(FrameworkElement element)
        {
            foreach (CommandBinding binding in _commandBindings)
            {
                element.CommandBindings.Remove(binding);
            }
        }
    }
}
