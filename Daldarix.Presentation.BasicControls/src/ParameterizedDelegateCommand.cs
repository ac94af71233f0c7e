/*
 * Wraps an execute delegate and an optional can-execute delegate, both taking the command
 * parameter, as an `ICommand` derived from `DelegateCommand`. `Execute` and `CanExecute` pass the
 * parameter straight to the stored delegates, and a missing can-execute delegate means the command
 * can always run. Each `CanExecuteChanged` subscriber is attached both to
 * `CommandManager.RequerySuggested`, for WPF's requeries, and to a local chain that `Invalidate`
 * raises on demand.
 */
using System;
using System.Windows.Input;

namespace Daldarix.Presentation.BasicControls
{
    public class ParameterizedDelegateCommand : DelegateCommand, ICommand
    {
        public delegate void ParameterizedExecuteHandler(object parameter);

        public delegate bool ParameterizedCanExecuteHandler(object parameter);

        private readonly ParameterizedExecuteHandler executeHandler;

        private readonly ParameterizedCanExecuteHandler canExecuteHandler;

        private EventHandler canExecuteChanged;

        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
                canExecuteChanged = (EventHandler)Delegate.Combine(canExecuteChanged, value);
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
                canExecuteChanged = (EventHandler)Delegate.Remove(canExecuteChanged, value);
            }
        }

        public ParameterizedDelegateCommand(ParameterizedExecuteHandler executeHandler, ParameterizedCanExecuteHandler canExecuteHandler)
        {
            this.executeHandler = executeHandler;
            this.canExecuteHandler = canExecuteHandler;
        }

        public ParameterizedDelegateCommand(ParameterizedExecuteHandler executeHandler)
        {
            this.executeHandler = executeHandler;
        }

        public override void Execute(object parameter)
        {
            executeHandler(parameter);
        }

        public override bool CanExecute(object parameter)
        {
            if (canExecuteHandler == null)
            {
                return true;
            }
            return canExecuteHandler(parameter);
        }

        /// <summary>
        /// Raises only the local subscribers, and does nothing when no can-execute delegate was
        /// given, because `CanExecute` is then always true.
        /// </summary>
        public void Invalidate()
        {
            if (canExecuteHandler != null && canExecuteChanged != null)
            {
                canExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
