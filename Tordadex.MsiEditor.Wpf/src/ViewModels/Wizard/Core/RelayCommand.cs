/*
 * Wraps an action and an optional predicate as an ICommand for WPF binding, and the predicate
 * controls both the enabled state and whether the action runs.
 */
using System;
using System.Windows.Input;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core
{
    public class RelayCommand : ICommand
    {
        readonly Func<bool> canExecute;
        readonly Action execute;

        public RelayCommand(Action execute)
            : this(execute, null)
        { }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // The stored action checks CanExecute again, so a direct Execute call does nothing
            // while the predicate returns false.
            if (execute == null)
                throw new ArgumentNullException("execute");
            else
                this.execute = () => { if (this.CanExecute(this)) { execute(); } };
            this.canExecute = canExecute;
        }

        public event System.EventHandler CanExecuteChanged
        {
            add
            {
                // A command with no predicate never changes state, so its handlers are not added
                // to RequerySuggested.
                if (canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            return canExecute == null ? true : canExecute();
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }
}
