/*
 * Shows a delete-screenshot confirmation choice and reports the answer only through the YesClicked
 * and NoClicked events. The view binds its buttons to the two commands, and each command raises
 * its event. The owner subscribes before showing the view. Afterwards it calls ClearEvents so the
 * view model stops holding the owner's handlers.
 */
namespace Docu_Generator.ViewModel
{
    using System;
    using System.Windows.Input;
    using Tools;

    public class DeleteScreenshotConfirmViewModel : ViewModelBase
    {
        #region Private fields

        private RelayCommand deleteScreenshotCommand;

        private RelayCommand cancelDeleteScreenshotCommand;
        #endregion

        #region Events

        public event Action YesClicked;
        public event Action NoClicked;

        #endregion

        #region Commands
        
        [field: NonSerializedAttribute]
        public ICommand DeleteScreenshotCommand
        {
            get
            {
                if (this.deleteScreenshotCommand == null)
                {
                    // The command is created on first read and reused afterwards; its can-execute
                    // predicate returns true, so the button is never disabled.
                    this.deleteScreenshotCommand = new RelayCommand(
                        param => this.YesClickedExecute(),
                        param => true);
                }

                return this.deleteScreenshotCommand;
            }
        }
        
        [field: NonSerializedAttribute]
        public ICommand CancelDeleteScreenshotCommand
        {
            get
            {
                if (this.cancelDeleteScreenshotCommand == null)
                {
                    this.cancelDeleteScreenshotCommand = new RelayCommand(
                        param => this.NoClickedExecute(),
                        param => true);
                }

                return this.cancelDeleteScreenshotCommand;
            }
        }

        #endregion

        /// <summary>
        /// Drops every subscriber of both events, so a view model that is reused does not fire
        /// handlers left over from an earlier confirmation.
        /// </summary>
        public void ClearEvents()
        {
            this.YesClicked = null;
            this.NoClicked = null;
        }

        #region Private helpers

        /// <summary>
        /// Does nothing when no handler is attached, so clicking before anyone subscribes is
        /// harmless.
        /// </summary>
        private void YesClickedExecute()
        {
            if (this.YesClicked != null)
            {
                this.YesClicked();
            }
        }

        private void NoClickedExecute()
        {
            if (this.NoClicked != null)
            {
                this.NoClicked();
            }
        }

        #endregion
    }
}
