using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppvGenWpf.Licensing;
using Tordadex.MsiEditor.Helpers;
using Tordadex.MsiEditor.ImportRegistryFile;
using Tordadex.MsiEditor.Lookup.MsiStandartTables;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Adapters.ImportRegAdapter;
using Tordadex.MsiEditor.Wpf.Notifications;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportRegFile
{
    /// <summary>
    /// Parses .reg files through an IRegistryFileParser (VALVINEX.Common.RegFileParser under RegFileParseAdapter) on a
    /// worker; the callbacks run on the thread that started the parse.
    /// </summary>
    public class ImportRegFilesModel : IDisposable
    {
        private readonly IRegistryFileParser parser = new RegFileParseAdapter { UpdateProgresText = text => { } };

        private Action doOnFinish;

        public CancellationTokenSource TaskCancelation { get; private set; }

        public void SetActionForTextUpdating(Action<string> action)
        {
            parser.UpdateProgresText = action;
        }

        public void SetFinishAction(Action action)
        {
            parser.OnFinishParse = action;
        }

        public void SetErrorOrExeption(Action<string> action)
        {
            parser.OnErrorOrExeptionAction = action;
        }

        public void SetDoOnFinishAction(Action action)
        {
            doOnFinish = action;
        }

        public void DoOnFinish()
        {
            if (doOnFinish != null)
            {
                doOnFinish();
            }
        }

        /// <summary>
        /// Parses the files; at the end the finish action runs, then the error action with the
        /// lines that could not be read, or only the error action when a file could not be read.
        /// Nothing runs after a cancel.
        /// </summary>
        public void ParseRegFiles(string[] fileNames)
        {
            TaskCancelation = new CancellationTokenSource();
            var token = TaskCancelation.Token;
            Task.Factory.StartNew(() => parser.ParseRegFiles(fileNames), token).ContinueWith(
                task =>
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    if (task.IsFaulted)
                    {
                        parser.OnErrorOrExeptionAction(task.Exception.GetBaseException().Message);
                        return;
                    }

                    parser.OnFinishParse();
                    if (parser.GetErrorList().Any())
                    {
                        parser.OnErrorOrExeptionAction(string.Join(Environment.NewLine, parser.GetErrorList()));
                    }
                },
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        public IEnumerable<RegItem> GetParsedItems()
        {
            return parser.GetParsedRegItems().ToList();
        }

        public void Dispose()
        {
            if (TaskCancelation != null)
            {
                TaskCancelation.Cancel();
            }

            parser.Dispose();
        }
    }

    /// <summary>
    /// What the steps of ImportRegFileWizard share: the parsed items and the feature that takes
    /// their new components (the default feature, one chosen, or a new one). Finish writes them
    /// through an ImportRegFileOperation, as the import window does.
    /// </summary>
    public class ImportRegFilesContext : WizardBaseContext, IDisposable
    {
        public ImportRegFilesContext(Msi msi, string defaultFeature, string defaultComponent)
        {
            CurrMsi = msi;
            Feature = defaultFeature;
            IsDefaultFeature = !string.IsNullOrEmpty(defaultFeature);
            Component = defaultComponent;
            var features = msi.Tables["Feature"];
            DefFeatureName = MsiEditor.Helpers.Helper.GetUniqueIdentifier(features == null ? Enumerable.Empty<string>() : features.Rows.DictionaryOfRows.Keys, "NewFeature");
            Model = new ImportRegFilesModel();
            RegItemsCollection = new ObservableCollection<RegItem>();
        }

        public Msi CurrMsi { get; private set; }

        public ImportRegFilesModel Model { get; private set; }

        public ObservableCollection<RegItem> RegItemsCollection { get; private set; }

        public string Feature { get; set; }

        public string DefFeatureName { get; private set; }

        public string Component { get; private set; }

        public bool IsDefaultFeature { get; private set; }

        public bool IsCheckedCreateNewfetures { get; set; }

        public bool CanSaveRegValuesToMsi
        {
            get { return !CurrMsi.IsReadOnlyMode && RegItemsCollection.Count > 0; }
        }

        public void AddNewRegItemsToCollection(IEnumerable<RegItem> items)
        {
            foreach (var item in items)
            {
                RegItemsCollection.Add(item);
            }
        }

        public void DeleteregItemsFromCollection(IEnumerable<RegItem> items)
        {
            foreach (var item in items.ToList())
            {
                RegItemsCollection.Remove(item);
            }
        }

        /// <summary>
        /// Adds a feature through the history; the lookup maps then report it.
        /// </summary>
        public bool NewFeature()
        {
            var operation = new AddRowOperation(TableHelper.AddRowToFeatureTable(CurrMsi));
            CurrMsi.UndoRedoHistory.Do(operation);
            operation.Do();
            return true;
        }

        /// <summary>
        /// Writes the items as one entry of the history, after the licence check of the import
        /// window.
        /// </summary>
        public void Finish()
        {
            if (!new LicenseDetails().IsLicensed)
            {
                NotificationSupervisor.ShowLicenseNotificationWindow(ResxTranslationProvider.TranslateFromResource("EvaluationTitle"), "Eval2");
                return;
            }

            if (CurrMsi.Tables[MsiStandardTables.Registry] == null)
            {
                CurrMsi.AddPredefinedTable(MsiStandardTables.Registry);
            }

            var operation = new ImportRegFileOperation(CurrMsi) { RegItems = RegItemsCollection, DefaultComponent = Component, SelectedNewFeatureName = Feature };
            if (IsCheckedCreateNewfetures)
            {
                operation.SelectedNewFeatureRow = TableHelper.AddRowToFeatureTable(CurrMsi);
                operation.SelectedNewFeatureName = operation.SelectedNewFeatureRow["Feature"].ToString();
            }

            operation.UpdateComponentFields();
            operation.AddNewComponents(RegItemsCollection);
            operation.Do();
            CurrMsi.UndoRedoHistory.Do(operation);
            Model.DoOnFinish();
        }

        public void Dispose()
        {
            Model.Dispose();
        }
    }
}
