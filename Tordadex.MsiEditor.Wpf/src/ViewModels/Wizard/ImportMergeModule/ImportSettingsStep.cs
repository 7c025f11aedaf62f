/*
 * Wizard step where the user picks the target directory, feature and compression type for
 * importing a merge module. Every choice is written straight into the shared
 * ImportMergeModuleContext rather than kept in the step. The feature list is rebuilt from the
 * current MSI's feature lookup map each time it is read. Creating a new feature first snapshots
 * the existing names, and when the map's update event arrives the step selects the one name
 * missing from that snapshot. On its first activation the step asks to move on at once if
 * directory and feature are already set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tordadex.MsiEditor.MergeModules;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportMergeModule
{
    internal class ImportSettingsStep : WizardStepViewModelBase, IActivateable
    {
        private readonly ImportMergeModuleContext context;
        private bool isAlreadyActivated;
        private Command newDirectoryCommand;
        private bool isFeatureRecentlyAdded;
        /// <summary>
        /// Holds feature names, not directories: a snapshot taken just before a new feature is
        /// created, so the added name can be found.
        /// </summary>
        private List<string> oldDirectories;
        private Command newFeatureCommand;

        public ImportSettingsStep(ImportMergeModuleContext context) : base()
        {
            this.context = context;
            // The handler acts only while isFeatureRecentlyAdded is set, so map updates not caused
            // by this step's command are ignored.
            CurrentMsi.LookupMaps.FeatureMapUpdated += LookupMaps_FeatureMapUpdated;
            isAlreadyActivated = false;
        }

        public Msi CurrentMsi
        {
            get { return context.CurrentMsi; }
        }

        public string Directory
        {
            get { return context.Directory; }
            set
            {
                // Null and unchanged values are dropped, which avoids redundant change
                // notifications; the Feature setter has no such guard.
                if (value == null || value == context.Directory)
                    return;

                context.Directory = value;
                OnPropertyChanged("Directory");
            }
        }

        public override string DisplayName
        {
            get { return ResxTranslationProvider.TranslateFromResource("Settings"); }
        }

        public string Feature
        {
            get { return context.Feature; }
            set
            {
                context.Feature = value;
                OnPropertyChanged("Feature");
            }
        }

        public ObservableCollection<string> Features
        {
            get
            {
                // A fresh collection is built on every read, so bound controls see new features
                // only after a "Features" change notification.
                return new ObservableCollection<string>(CurrentMsi.LookupMaps.FeatureMap.Select(x => x.Key));
            }
        }

        public override bool IsValid
        {
            get { return !string.IsNullOrEmpty(Directory) && !string.IsNullOrEmpty(Feature); }
        }

        public Command NewFeatureCommand
        {
            // Built once on first use; it can execute only while the context is not using its
            // default feature.
            get { return newFeatureCommand ?? (newFeatureCommand = new Command(CreatenNewFeature, (o) => { return CanChangeFeature; })); }
        }

        public string SelectedCompressionType
        {
            get
            {
                // Reverse lookup from enum value to translated label; a compression type that is
                // neither External nor Uncompressed matches nothing, and the default pair's null
                // key is returned.
                return CompressionTypeComboBoxSource.FirstOrDefault(u => u.Value == context.CompressionType).Key;
            }
            set
            {
                // The indexer throws for a label that is not one of the two dictionary keys.
                context.CompressionType = CompressionTypeComboBoxSource[value];
                OnPropertyChanged("SelectedCompressionType");
            }
        }

        public Dictionary<string, MergeModuleCompressionType> CompressionTypeComboBoxSource
        {
            get
            {
                return new Dictionary<string, MergeModuleCompressionType>()
                {
                    { ResxTranslationProvider.TranslateFromResource("ExternalCab"), MergeModuleCompressionType.External },
                    { ResxTranslationProvider.TranslateFromResource("Uncompressed"), MergeModuleCompressionType.Uncompressed },
                };
            }
        }

        public override string StepHeader
        {
            get { return ResxTranslationProvider.TranslateFromResource("Settings"); }
        }

        private void CreatenNewFeature(object arg)
        {
            // The snapshot must be taken before NewFeature runs, or the handler would have nothing
            // to compare the updated map against.
            oldDirectories = new List<string>(Features);

            // A false result leaves the flag cleared, so the next map update changes nothing.
            isFeatureRecentlyAdded = context.NewFeature();
        }

        private void LookupMaps_FeatureMapUpdated(object sender, Lookup.LookupMaps.UpdateEventArgs e)
        {
            if (isFeatureRecentlyAdded)
            {
                // Example: snapshot {Complete, Docs}, map now {Complete, Docs, Extras}, so Feature
                // becomes "Extras"; if no name was added, Feature becomes null.
                Feature = Features.Except(oldDirectories).FirstOrDefault();

                OnPropertyChanged("Features");
                OnPropertyChanged("Feature");

                isFeatureRecentlyAdded = false;
            }
        }

        public bool CanChangeFeature
        {
            get { return !context.IsDefaultFeature; }
        }

        public void Activate()
        {
            // Runs only once per instance, so coming back to this step does not skip forward
            // again.
            if (isAlreadyActivated)
                return;

            isAlreadyActivated = true;

            if (IsValid)
                WantsNextStep();
        }
    }
}
