/*
 * Adapts delegates to ICommand in two forms, one without a parameter and one with the command
 * parameter cast to T. Neither form raises CanExecuteChanged itself; both hand their subscribers
 * to CommandManager.RequerySuggested, so the predicate is asked again whenever WPF requeries.
 */
using System;
using System.Windows.Input;

namespace TLOEditor.ViewModel
{
    /// <summary>
    /// Command that relays Execute and CanExecute to delegates. CanExecute is asked again whenever
    /// WPF requeries commands, for example after CommandManager.InvalidateRequerySuggested.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // Execute is required; canExecute may be null, which makes the command always
            // executable.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate means always enabled; the command parameter is ignored in this
            // form.
            return (_canExecute == null) || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// Command that relays Execute and CanExecute with the command parameter as T.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            // As in the parameterless form, only execute is required; a null canExecute means
            // always enabled.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // An incompatible parameter, or null when T is a value type, throws at this cast.
            return (_canExecute == null) || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            // Execute applies the same cast to T before calling the delegate.
            _execute((T)parameter);
        }
    }
}
