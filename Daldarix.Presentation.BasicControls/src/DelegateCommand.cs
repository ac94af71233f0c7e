using System;
using System.Windows.Input;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// Command on parameterless delegates; without a can-execute handler it can always execute.
    /// WPF requeries it on input through CommandManager.RequerySuggested.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action executeHandler;

        private readonly Func<bool> canExecuteHandler;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// For subclasses that override Execute and CanExecute.
        /// </summary>
        protected DelegateCommand()
        {
        }

        public DelegateCommand(Action executeHandler)
            : this(executeHandler, null)
        {
        }

        public DelegateCommand(Action executeHandler, Func<bool> canExecuteHandler)
        {
            this.executeHandler = executeHandler;
            this.canExecuteHandler = canExecuteHandler;
        }

        public virtual void Execute(object parameter)
        {
            executeHandler();
        }

        public virtual bool CanExecute(object parameter)
        {
            return canExecuteHandler == null || canExecuteHandler();
        }

        /// <summary>
        /// Asks WPF to query CanExecute again, e.g. after the state it depends on changed.
        /// </summary>
        public void Invalidate()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
