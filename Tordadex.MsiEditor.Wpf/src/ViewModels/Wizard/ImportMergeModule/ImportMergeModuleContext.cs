using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Extensions;
using Tordadex.MsiEditor.FileOperations;
using Tordadex.MsiEditor.Lookup.SpecialLookups;
using Tordadex.MsiEditor.MergeModules;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Helpers;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportMergeModule
{
    /// <summary>
    /// Holds the state of the merge module wizard: target directory, feature, compression and the
    /// modules chosen so far, and runs the import.
    /// </summary>
    public class ImportMergeModuleContext
    {
		private readonly Msi currentMsi;

		private MergeModuleCompressionType compressionType;//Createstream or references

		private ObservableCollection<SpecialLookupCollectionItem> directories;

		private List<DirectoryInfoContainer> directoriesManager;

		private ObservableCollection<MergeModuleInfo> mergeModules;

		public List<string> AcceptedCompressionStates;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImportMergeModuleContext" /> class.
		/// </summary>
		/// <param name="msi">The Msi.</param>
		/// <param name="defaultDirectory">The Directory.</param>
		/// <param name="defaultFeature">The default feature.</param>
		public ImportMergeModuleContext(Msi msi, string defaultDirectory, string defaultFeature, MergeModuleCompressionType defaultCompressionType)
		{
			currentMsi = msi;


			// Empty or null defaults leave Directory unset; only a given feature marks the feature
			// as default.
			if (!string.IsNullOrEmpty(defaultDirectory))
			{
				Directory = defaultDirectory;
			}
			if (!string.IsNullOrEmpty(defaultFeature))
			{
				Feature = defaultFeature;
				IsDefaultFeature = true;
			}
			else
			{
				// Without a default feature the top-level feature of the package is preselected.
				Feature = Helper.GetTopLevelFeatureinFeatureTreeView(currentMsi);
			}


			compressionType = defaultCompressionType;
			mergeModules = new ObservableCollection<MergeModuleInfo>();
		}

		/// <summary>
		/// Gets the Msi.
		/// </summary>
		/// <value>The Msi.</value>
		public Msi CurrentMsi
		{
			get { return currentMsi; }
		}

		/// <summary>
		/// Gets or sets the feature.
		/// </summary>
		/// <value>The feature.</value>
		public string Feature { get; set; }

		/// <summary>
		/// Gets or sets the type of the compression.
		/// </summary>
		/// <value>The type of the compression.</value>
		public MergeModuleCompressionType CompressionType
		{
			get { return compressionType; }
			set { compressionType = value; }
		}

		/// <summary>
		/// Gets or sets the selected compression.
		/// </summary>
		/// <value>The selected compression.</value>
		public string SelectedCompression { get; set; }

		/// <summary>
		/// Gets the MergeModules.
		/// </summary>
		/// <value>The MergeModules.</value>
		public ObservableCollection<MergeModuleInfo> MergeModules
		{
			get { return mergeModules; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance can import MergeModules.
		/// </summary>
		/// <value><c>true</c> if this instance can import MergeModules; otherwise, <c>false</c>.</value>
		public bool CanInportMergeModules
		{
			get
			{
				// Import is offered only when at least one module has been added.
				return mergeModules != null && mergeModules.Count > 0;
			}
		}

		/// <summary>
		/// Gets or sets the directory to wwhare to import MergeModules.
		/// </summary>
		/// <value>The Directory.</value>
		public string Directory { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is default feature.
		/// </summary>
		/// <value><c>true</c> if this instance is default feature; otherwise, <c>false</c>.</value>
		public bool IsDefaultFeature { get; private set; }

		/// <summary>
		/// Adds files to current MSI
		/// </summary>
		public void ImportMergeModulesToMsi()
		{
			SaveMergeModules();
		}


		/// <summary>
		/// Add the specified MergeModule files to import
		/// </summary>
		/// <param name="msmFiles">The files.</param>
		/// <returns></returns>
		public List<string> AddMergeModules(IEnumerable<MergeModuleInfo> msmFiles)
		{
			var tempErrorList = new List<string>();

			if (mergeModules == null)
			{
				mergeModules = new ObservableCollection<MergeModuleInfo>();
			}

			// Each incoming module is checked against the list as it stands, so a duplicate within
			// the same batch is rejected too.
			msmFiles.ForEach(x =>
			{
				// Duplicates are judged by module id plus language, not by reference, so the same
				// module in another language is accepted.
				if (!mergeModules.ToList().Contains(x, new MergeModuleComparer()))
				{
					mergeModules.Add(x);
				}
				else
				{
					// Each rejected module yields one message naming its id; the caller gets an
					// empty list when all were added.
					tempErrorList.Add(string.Format(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Error_MsmsExists"), x.ModuleId));
				}
			});
			return tempErrorList;
		}

		/// <summary>
		/// Removes the selected MergeModule from MergeModule file.
		/// </summary>
		/// <param name="selectedMsm">The selected MSM.</param>
		public void RemoveSelectedMergeModule(MergeModuleInfo selectedMsm)
		{
			if (mergeModules != null && mergeModules.Count > 0)
			{
				// A module not in the list is ignored.
				mergeModules.Remove(selectedMsm);
			}
		}

		/// <summary>
		/// Creates the new feature.
		/// </summary>
		public bool NewFeature()
		{
			Helper.NewTableEntry("Feature", CurrentMsi);
			return true;

		}

		/// <summary>
		/// Processes the error.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="errorMessage">The error message.</param>
		private void ProcessError(Exception exception, string errorMessage = null)
		{
			// An explicit message wins over the exception text; the chosen text is also used as a
			// resource key for the dialog.
			string errMsg = !string.IsNullOrEmpty(errorMessage) ? errorMessage : exception.Message;
            Logger.Log(LogLevel.Error, exception, errMsg);
			Helper.ShowWindowInformation(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Error"), TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Close"), TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource(errMsg), 500, 180);
		}

		/// <summary>
		/// Saves the MergeModules to msi.
		/// </summary>
		private void SaveMergeModules()
		{
			// The operation works on a snapshot of the list, so later edits to MergeModules do not
			// change what is imported.
			// Each module is merged under the directory and feature chosen in the settings.
			mergeModules.ForEach(x => { x.Directory = Directory; x.Feature = Feature; });
			var msmOperation = new MergeModuleOperation(CurrentMsi, mergeModules.ToList());
			// The merge runs off the calling thread; the continuation runs on the calling (UI)
			// thread, which shows its window, whether it fails or not and handles both outcomes.
			Task.Factory.StartNew(msmOperation.Execute)
				.ContinueWith((t) => 
				{
						// Only a successful merge enters the undo history, so a failed import
						// cannot be undone or redone.
						if (!t.IsFaulted) currentMsi.UndoRedoHistory.Do(msmOperation);
						Helper.ShowWindowInformation(
							t.IsFaulted ? TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Error") : TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Success"),
							t.IsFaulted ? TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Close") : TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Ok"),
							t.IsFaulted ? TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorAddingMSM") : string.Format(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("InfoSuccsessAddingMSM"), MergeModules.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)), 350, 180);
			
						Logger.Log(LogLevel.Debug, t.IsFaulted ? t.Exception : null, t.IsFaulted ? "Error  while adding" : "successfully added");
						// The short file name counter is reset after every attempt, failed or not.
						ShortNamesHelper.ResetShortFileNamesCounter();
					}, TaskScheduler.FromCurrentSynchronizationContext());
				
		}
    }
}
