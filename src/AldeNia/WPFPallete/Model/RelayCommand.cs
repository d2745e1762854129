/*
 * Wraps a pair of delegates as a WPF ICommand: Execute passes the parameter to the action, and
 * CanExecute asks the optional predicate, treating a missing one as always enabled.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace AldeNia.WPFPallete.Model
{
    public class RelayCommand : ICommand
    {
        private Action<object> _execute;
        private Func<object, bool> _canExecute;
        /// <summary>
        /// Handlers go straight to CommandManager.RequerySuggested, so WPF re-queries CanExecute on
        /// its own triggers and this class never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
           
            // A null predicate short-circuits to true.
            return _canExecute == null || _canExecute(parameter);
        }
        public void Execute(object parameter)
        {
           
            _execute(parameter);
        }
       
    }
}
