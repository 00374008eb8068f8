using System;
using System.Windows.Input;

namespace ManagedInterfaces
{
    /// <summary>
    /// ICommand that hands its command parameter, cast to T, to the action. A parameter of another
    /// type (or null for a value type) is passed as default(T).
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        private static T Cast(object parameter)
        {
            return parameter is T ? (T)parameter : default(T);
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(Cast(parameter));
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                execute(Cast(parameter));
            }
        }
    }
}
