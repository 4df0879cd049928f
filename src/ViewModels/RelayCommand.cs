/*
 * An ICommand that runs a parameterless action and ignores the command parameter; when the
 * condition's inputs change, the owner must call RaiseCanExecuteChanged itself.
 */
using System;
using System.Windows.Input;

namespace ViewModels
{
    /// <summary>
    /// A button's command: runs an action, when the optional condition allows it.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// With no condition the command is always enabled.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
