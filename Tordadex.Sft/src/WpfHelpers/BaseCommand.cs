using System;
using System.Windows.Input;

namespace Tordadex.Sft.WpfHelpers
{
    /// <summary>
    /// Command that runs the given action; always enabled.
    /// </summary>
    public class BaseCommand : ICommand
    {
        private readonly Action<object> execute;

        public BaseCommand(Action<object> execute)
        {
            // A null action is refused here, so Execute never has to check for one.
            if (execute == null) throw new ArgumentNullException("execute");
            this.execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// CommandManager holds these handlers weakly, so a subscriber must keep its own reference
        /// to its handler.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
