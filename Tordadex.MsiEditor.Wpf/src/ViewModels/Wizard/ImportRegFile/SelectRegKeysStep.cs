/*
 * Lets the user pick registry files, parses them in the background through the context's model,
 * and lists the resulting registry items for review and deletion. The constructor wires the
 * model's callbacks. Progress text goes to the wizard. Completion clears busy and adds the parsed
 * items to the shared collection. Errors clear busy, show a message window and log the message.
 * Each change to that collection refreshes the shown count and the wizard's state. The step is
 * valid once the collection holds at least one item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.ImportRegistryFile;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using Microsoft.Win32;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportRegFile
{
    public class SelectRegKeysStep : WizardStepViewModelBase, IActivateable
    {
        private const int ErrorWindowHeigth = 200;
        private const int ErrorWindowWidth = 400;
       
        private readonly ImportRegFilesContext context;
        private Command deleteSelectedItemCommand;
        private bool isAlreadyActivated;

        private Command selectRegKeyCommand;
        private List<RegItem> selectedItems;

        private Command selectionChangedCommand;

        public SelectRegKeysStep(ImportRegFilesContext context)
        {
            this.context = context;
            context.Model.SetActionForTextUpdating(context.SetProgressMessageAction);
            
            // Makes the wizard's progress display offer a cancel button while parsing runs.
            context.SetIsVisibleCancelAtProgressAction(true);
            isAlreadyActivated = false;
            context.Model.SetFinishAction(() =>
                {
                    context.SetIsBusyAction(false);
                    // Runs when parsing ends: busy is cleared first, then the parsed items are
                    // added to the shared collection, which raises CollectionChanged.
                    context.AddNewRegItemsToCollection(context.Model.GetParsedItems());
                });
            context.Model.SetErrorOrExeption(msg =>
                {
                    context.SetIsBusyAction(false);
                    Helper.ShowWindowInformation(ResxTranslationProvider.TranslateFromResource("ASMessageTitle"),
                                                 ResxTranslationProvider.TranslateFromResource("CaTargetEditorOk"), msg,
                                                 ErrorWindowWidth, ErrorWindowHeigth);
                    Logger.Log(LogLevel.Error, msg,
                                          ResxTranslationProvider.TranslateFromResource("ErrorParsingRegFile"));
                });
            // Removed again in OnDispose, because the collection belongs to the shared context and
            // not to this step.
            RegItemsCollection.CollectionChanged += RegItemsCollection_CollectionChanged;
        }

        public Command DeleteSelectedItemCommand
        {
            get
            {
                return deleteSelectedItemCommand ??
                       (deleteSelectedItemCommand = new Command(DeleteSelectedItem, CanUseDeleteSelectedItem));
            }
        }

        public override string DisplayName
        {
            get { return ResxTranslationProvider.TranslateFromResource("RegKeyStep"); }
        }

        public override bool IsValid
        {
            get { return context.RegItemsCollection.Count > 0; }
        }

        public ObservableCollection<RegItem> RegItemsCollection
        {
            get
            {
                return context.RegItemsCollection;
            }
        }

        public string RegistryCollectionCount
        {
            get { return context.RegItemsCollection.Count.ToString(); }
        }

        public Command SelectRegKeyCommand
        {
            get
            {
                return selectRegKeyCommand ?? (selectRegKeyCommand = new Command(param =>
                    {
                        SelectRegFiles();
                    }, null));
            }
        }
        
        public Command SelectionChangedCommand
        {
            get
            {
                return selectionChangedCommand ?? (selectionChangedCommand = new Command(SelectionChanged, null));
            }
        }

        public override string StepHeader
        {
            get { return ResxTranslationProvider.TranslateFromResource("SelectRegKeysHeader"); }
        }

        public void Activate()
        {
            if (isAlreadyActivated)
            {
                return;
            }
            // The first activation opens the file dialog straight away. The flag is set only after
            // the dialog returns, and later activations do nothing.
            SelectRegFiles();
           
            isAlreadyActivated = true;
        }
        public void ShowSelectRegFilesDialog(string[] files)
        {
             // The cancel action is registered before busy is set and parsing starts. Cancelling
             // during this run then clears busy and signals the model's TaskCancelation.
             context.SetCancelProgressAction(() =>
                {
                    context.SetIsBusyAction(false);
                    context.Model.TaskCancelation.Cancel();
                });
            
            context.SetIsBusyAction(true);
            // The model parses the files; results and errors come back through the callbacks set
            // in the constructor.
            context.Model.ParseRegFiles(files);
        }

        protected override void OnDispose()
        {
            RegItemsCollection.CollectionChanged -= RegItemsCollection_CollectionChanged;
        }

        private bool CanUseDeleteSelectedItem(object o)
        {
            // Delete is available only after a selection that holds at least one item.
            return selectedItems != null && selectedItems.Any();
        }

        private void DeleteSelectedItem(object o)
        {
            // Removal goes through the context's collection, so CollectionChanged refreshes the
            // count and the validity.
            context.DeleteregItemsFromCollection(selectedItems);
        }

        private void RegItemsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("RegistryCollectionCount");
            OnUpdateWizardParams();
        }

        private void SelectRegFiles()
        {
            var importRegDialog = new OpenFileDialog
            {
                Filter = ResxTranslationProvider.TranslateFromResource("ImportRegFilter"),
                Multiselect = true,
                Title = ResxTranslationProvider.TranslateFromResource("Select_Registry_files")
            };
            bool? result = importRegDialog.ShowDialog();

            // A closed or cancelled dialog returns null or false, and nothing is parsed. Because
            // Multiselect is on, FileNames may hold several paths.
            if (result == null || (!result.Value))
            {
                return;
            }

            ShowSelectRegFilesDialog(importRegDialog.FileNames);
        }
        private void SelectionChanged(object o)
        {
            // The command parameter is expected to be the list of selected rows. Anything else is
            // ignored, and the previous selection is kept.
            var args = o as IEnumerable<object>;
            if (args == null)
            {
                return;
            }

            var selectedItems = args.Cast<RegItem>();
            // Copying into a list keeps a snapshot of the selection. Cast throws
            // InvalidCastException here if any selected item is not a RegItem.
            this.selectedItems = new List<RegItem>(selectedItems);
        }
    }
}
