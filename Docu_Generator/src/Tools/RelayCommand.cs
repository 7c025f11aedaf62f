/*
 * Wraps an action and an optional predicate as a WPF command: Execute passes the parameter to the
 * action, and CanExecute asks the predicate. Change subscriptions are forwarded to
 * CommandManager.RequerySuggested instead of being raised here.
 */
using System;
using System.Windows.Input;

namespace Docu_Generator.Tools
{
    /// <summary>
    /// A command that runs a delegate; WPF asks CanExecute again whenever it requeries commands.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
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
            // With no predicate the command is always enabled, whatever the parameter.
            return this.canExecute == null || this.canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }
    }
}
