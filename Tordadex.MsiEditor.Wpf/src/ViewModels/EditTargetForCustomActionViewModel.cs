/*
 * Backs a dialog that edits the Target of the custom action behind the sequence item selected in
 * the current MSI view. The constructor copies that target into TargetText, which is the field
 * bound for editing. Typing changes nothing until OK writes the text back, and Cancel closes the
 * dialog and drops the edit. Both buttons end by raising WindowClose, and the owning view has to
 * subscribe to it for the dialog to close.
 */
using System;
using Tordadex.MsiEditor.Wpf.Commands;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public class EditTargetForCustomActionViewModel : ViewModelBase
    {
        private Command okButtonCommand;
        private Command cancelButtonCommand;

        public EventHandler WindowClose;

        /// <summary>
        /// Leaves TargetText null when nothing is selected or the selected item has no custom
        /// action.
        /// </summary>
        public EditTargetForCustomActionViewModel()
        {
            if (CurrentView.CustomActionViewModel.SelectedSequenceItem != null && CurrentView.CustomActionViewModel.SelectedSequenceItem.HasCustomAction)
            {
                TargetText = CurrentView.CustomActionViewModel.SelectedSequenceItem.CustomAction.Target;
            }
        }

        /// <summary>
        /// Read from the global main window view model on every access, so each member acts on
        /// whichever view is current at that moment.
        /// </summary>
        public MsiViewModel CurrentView
        {
            get
            {
                return Configuration.GeneralConfig.MainWindowViewModel.CurrentView != null
                           ? Configuration.GeneralConfig.MainWindowViewModel.CurrentView
                           : null;
            }
        }

        /// <summary>
        /// If the item has a custom action, the name comes from that action; otherwise it comes
        /// from the item's Action string. With no selection the result is empty.
        /// </summary>
        public string ActionName
        {
            get
            {
                if (CurrentView.CustomActionViewModel.SelectedSequenceItem != null)
                    return CurrentView.CustomActionViewModel.SelectedSequenceItem.HasCustomAction
                               ? CurrentView.CustomActionViewModel.SelectedSequenceItem.CustomAction.Name
                               : CurrentView.CustomActionViewModel.SelectedSequenceItem.Action;

                return string.Empty;
            }
        }

        private string targetText;

        public string TargetText
        {
            get { return targetText; }
            set
            {
                targetText = value;
                this.OnPropertyChanged("TargetText");
            }
        }

        public Command OkButtonCommand
        {
            get 
            { 
                // Created on the first read and reused afterwards, so bindings always see the same
                // instance.
                return okButtonCommand ?? (okButtonCommand = new Command(
                           OkButton));
            }
        }

        public Command CancelButtonCommand
        {
            get
            {
                return cancelButtonCommand ?? (cancelButtonCommand = new Command(
                          CancelButton));
            }
        }

        private void CancelButton(object arg)
        {
            OnCloseWindow();
        }

        private void OkButton(object arg)
        {
            // Checked again here because the selection may have changed while the dialog was open;
            // if there is no custom action, the edited text is discarded.
            if(CurrentView.CustomActionViewModel.SelectedSequenceItem != null && CurrentView.CustomActionViewModel.SelectedSequenceItem.HasCustomAction)
            {
                CurrentView.CustomActionViewModel.SelectedSequenceItem.CustomAction.Target = this.TargetText;
            }
            OnCloseWindow();
        }

        private void OnCloseWindow()
        {
            // WindowClose is a public delegate field, not an event, and it is invoked with a new
            // object as sender. With no subscriber nothing happens and the window stays open.
            if(WindowClose != null)
            {
                WindowClose(new object(), new EventArgs());
            }
        }
    }
}
