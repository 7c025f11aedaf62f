/*
 * Wraps a delegate as a WPF command with an optional enabling predicate, and leaves re-checking
 * enablement to CommandManager rather than raising it itself.
 */
using System;
using System.Windows.Input;

namespace AppvGenWpf.Models
{
    public class BaseCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;
        private Action<object> action;
        private bool p;

        public BaseCommand( Action<object> execute) : this(execute, null)
        {
        }

        public BaseCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            if (execute == null) throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled; otherwise the predicate decides for
            // each parameter.
            return _canExecute == null || _canExecute(parameter);
        }
        
        public event EventHandler CanExecuteChanged
        {
            // Handlers go to CommandManager.RequerySuggested, so WPF re-checks CanExecute on its
            // own requery events.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }

}
