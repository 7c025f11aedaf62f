/*
 * Turns the three buttons of a close confirmation into events: each command raises its own event
 * for whoever is subscribed, and ClearEvents removes every subscriber.
 */
using System;
using Docu_Generator.Tools;

namespace Docu_Generator.ViewModel
{
    public class RecordScenarioCloseConfirmViewModel : ViewModelBase
    {
        public event Action SaveClicked;
        public event Action DontSaveClicked;
        public event Action CancelClicked;

        private RelayCommand saveClickedCommand;
        private RelayCommand dontSaveClickedCommand;
        private RelayCommand cancelClickedCommand;

        public System.Windows.Input.ICommand DontSaveClickedCommand
        {
            get { return dontSaveClickedCommand ?? (dontSaveClickedCommand = new RelayCommand(param => RaiseEvent(DontSaveClicked), param => true)); }
        }

        public System.Windows.Input.ICommand CancelClickedCommand
        {
            get { return cancelClickedCommand ?? (cancelClickedCommand = new RelayCommand(param => RaiseEvent(CancelClicked), param => true)); }
        }

        public System.Windows.Input.ICommand SaveClickedCommand
        {
            get { return saveClickedCommand ?? (saveClickedCommand = new RelayCommand(param => RaiseEvent(SaveClicked), param => true)); }
        }

        /// <summary>
        /// Setting the event fields to null detaches all handlers at once, so handlers added for an
        /// earlier use do not fire again.
        /// </summary>
        public void ClearEvents()
        {
            SaveClicked = null;
            CancelClicked = null;
            DontSaveClicked = null;
        }

        /// <summary>
        /// Skips the call when the event has no subscribers.
        /// </summary>
        private void RaiseEvent(Action handler)
        {
            if (handler != null)
                handler();
        }
    }
}
