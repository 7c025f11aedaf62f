/*
 * Lets the user choose which feature the imported registry values go into, and stores the choice
 * in the shared context. The feature list is rebuilt from the MSI's feature lookup map on every
 * read. When creating new features is checked, the context's default feature name is added to it.
 * A feature is created through the context. The step snapshots the list first, and when the MSI
 * raises its feature-map update, it selects whichever name is new.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportRegFile
{
    internal class ImportSettingsReg : WizardStepViewModelBase, IActivateable
    {
        private readonly ImportRegFilesContext context;
        private Command newFeatureCommand;
        /// <summary>
        /// Holds the result of the last NewFeature call. While set, it tells the map-update handler
        /// to select the added feature; the handler then clears it.
        /// </summary>
        private bool isFeatureRecentlyAdded;
        /// <summary>
        /// Feature names as they were just before the last NewFeature call, used to find the one
        /// that was added.
        /// </summary>
        private List<string> oldFeatures;
        private bool isAlreadyActivated;

        public ImportSettingsReg(ImportRegFilesContext context)
        {
            this.context = context;
           
            CurrentMsi.LookupMaps.FeatureMapUpdated += LookupMaps_FeatureMapUpdated;
            isAlreadyActivated = false;
        }

        public bool CanChangeFeature
        {
            get
            {
                // The feature can't be picked by hand when a default feature was given or when new
                // features are being created.
                return (!context.IsDefaultFeature && (!context.IsCheckedCreateNewfetures));
            }
        }

        public Msi CurrentMsi
        {
            get
            {
                return context.CurrMsi;
            }
        }

        public override string DisplayName
        {
            get { return ResxTranslationProvider.TranslateFromResource("Settings"); }
        }

        public string Feature
        {
            get
            {
                return context.Feature;
            }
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
                if (!context.IsCheckedCreateNewfetures)
                {
                    return new ObservableCollection<string>(
                        CurrentMsi.LookupMaps.FeatureMap.Select(x => x.Key));
                }

                // Appends the context's default feature name, so the value assigned to Feature
                // when the box is checked is present in the list.
                return new ObservableCollection<string>(
                        from x in CurrentMsi.LookupMaps.FeatureMap.Select(x => x.Key).Concat(new List<string> { context.DefFeatureName })
                        select x);
            }
        }

        public bool IsCheckedCreateNewfetures
        {
            get
            {
                return context.IsCheckedCreateNewfetures;
            }
            set
            {
                context.IsCheckedCreateNewfetures = value;
                if (!context.IsCheckedCreateNewfetures)
                {
                    // Unchecking falls back to the top-level feature of the MSI's feature tree;
                    // checking selects the default feature name.
                    Feature = Helper.GetTopLevelFeatureinFeatureTreeView(context.CurrMsi);
                }
                else
                {
                    Feature = context.DefFeatureName;
                }
                OnPropertyChanged("IsCheckedCreateNewfetures");
                OnPropertyChanged("Features");
                OnPropertyChanged("CanChangeFeature");
                OnUpdateWizardParams();
            }
        }

        public bool IsEnabledCreateNewFeaturesCheck
        {
            get
            {
                // The check is offered only when no component was given and no default feature was
                // preset.
                return ((string.IsNullOrEmpty(context.Component)) && (!context.IsDefaultFeature));
            }
        }

        public override bool IsValid
        {
            // The step is valid with any non-empty feature name, or with no name at all when new
            // features will be created.
            get { return (!string.IsNullOrEmpty(Feature) || IsCheckedCreateNewfetures); }
        }

        public Command NewFeatureCommand
        {
            get
            {
                return newFeatureCommand ??
                       (newFeatureCommand = new Command(CreatenNewFeature, o => CanChangeFeature));
            }
        }

        public override string StepHeader
        {
            get { return ResxTranslationProvider.TranslateFromResource("Settings"); }
        }

        public void Activate()
        {
            // Only the first activation acts. Later ones, such as a repeated Loaded event from the
            // view, return at once.
            if (isAlreadyActivated)
            {
                return;
            }

            isAlreadyActivated = true;

            // If the step is already valid when first shown, for example because a default feature
            // was preset, it calls WantsNextStep without waiting for input.
            if (IsValid)
            {
                WantsNextStep();
            }            
        }

        protected override void OnDispose()
        {
            CurrentMsi.LookupMaps.FeatureMapUpdated -= LookupMaps_FeatureMapUpdated;
        }

        private void CreatenNewFeature(object arg)
        {
            oldFeatures = new List<string>(Features);
            isFeatureRecentlyAdded = context.NewFeature();
        }

        private void LookupMaps_FeatureMapUpdated(object sender, UpdateEventArgs e)
        {
            if (isFeatureRecentlyAdded)
            {
                // Example: with a snapshot of {A, B} and an updated map of {A, B, C}, this selects
                // C. If nothing is new, Feature becomes null.
                Feature = Features.Except(oldFeatures).FirstOrDefault();
                OnPropertyChanged("Features");
                OnPropertyChanged("Feature");
                // Cleared so that later map updates from other edits leave the selection alone.
                isFeatureRecentlyAdded = false;
            }
        }
    }
}
