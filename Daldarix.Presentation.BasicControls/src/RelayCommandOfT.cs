/*
 * An ICommand that hands its parameter to delegates typed as T. execute is required; canExecute is
 * optional, and leaving it out makes the command always executable. CanExecuteChanged is forwarded
 * to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own schedule and this
 * class never raises the event.
 */
using System;
using System.Windows.Input;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// RelayCommand whose delegates take the parameter as a T; a parameter of another type is
    /// passed on as default(T).
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        private readonly Predicate<T> canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Example: with T as int, a null or string parameter reaches canExecute as 0.
            return canExecute == null || canExecute(parameter is T t ? t : default(T));
        }

        public void Execute(object parameter)
        {
            execute(parameter is T t ? t : default(T));
        }
    }
}
