/*
 * Turns delegates into ICommand objects for WPF binding. The plain form runs an Action and asks an
 * optional predicate whether it may run. The generic form hands the command parameter, cast to T,
 * to an Action<T> and is always enabled.
 */
using System;
using System.Windows.Input;

namespace BeaconBroadcaster.ViewModels
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        // The view model never raises this itself, so WPF's requery keeps the buttons current.
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// A null predicate means the command can always run.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _execute();
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => true;

        /// <summary>
        /// The cast throws InvalidCastException when the parameter is not a T, and
        /// NullReferenceException when it is null and T is a value type.
        /// </summary>
        public void Execute(object parameter) => _execute((T)parameter);
    }
}
