using System;
using System.Windows.Input;

namespace Tordadex.MsiEditor.Wpf.Commands
{
    /// <summary>
    /// A command over a delegate, with an optional predicate that WPF asks again whenever it
    /// re-queries its commands.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public Command(Action<object> execute, Predicate<object> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// CommandManager holds these handlers only weakly, so a subscriber must keep its own
        /// reference to the delegate. CanExecute is asked again on every requery.
        /// </summary>
        public event System.EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command can always run.
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
