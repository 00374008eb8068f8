/*
 * Adapts a parameterless Action to WPF's ICommand. CanExecute and Execute both ignore the command
 * parameter, and with no predicate the command can always run.
 */
using System;
using System.Windows.Input;

namespace ManagedInterfaces
{
    /// <summary>
    /// ICommand that runs a parameterless action; the optional predicate decides whether it can
    /// run.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            // Execute checks the predicate again, so a call made while it returns false does
            // nothing instead of running the action.
            if (CanExecute(parameter))
            {
                execute();
            }
        }
    }
}
