using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.FileOperations;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles
{
    /// <summary>
    /// Wizard step that shows the registry values the COM files (.dll, .ocx) of the import write
    /// when they register themselves; with IsImportComInfo they go to the Registry table. Each
    /// file is read once, when the step is shown.
    /// </summary>
    public class DetectedComStep : WizardStepViewModelBase, IActivateable
    {
        private static readonly string[] ComExtensions = { ".dll", ".ocx" };

        private readonly ImportFilesWizardContext context;

        /// <summary>
        /// Files already read, so showing the step again adds no second set of values. A file whose
        /// read failed is not tried again either.
        /// </summary>
        private readonly HashSet<FileInfoContainer> readFiles = new HashSet<FileInfoContainer>();

        public DetectedComStep(ImportFilesWizardContext context)
        {
            this.context = context;
            // Importing COM values is on unless the user turns it off.
            context.IsImportComInfo = true;
        }

        public override string DisplayName
        {
            get { return "Detected COM"; }
        }

        public override string StepHeader
        {
            get { return "Registry values of COM files"; }
        }

        public List<ExtractedRegistryInformation> ExtractedRegistryInfo
        {
            // Only values of files still in the import; those of removed files drop out.
            get { return context.ExtractedRegistryInfo.Where(value => context.Files.Contains(value.File)).ToList(); }
        }

        public bool IsImportComInfo
        {
            get
            {
                return context.IsImportComInfo;
            }

            set
            {
                context.IsImportComInfo = value;
                OnPropertyChanged("IsImportComInfo");
            }
        }

        public void Activate()
        {
            // The extension is lowercased, so ".DLL" matches. Add in the filter makes each file be
            // read at most once.
            foreach (var file in context.Files.Where(file => !file.IsIgnored && ComExtensions.Contains(Path.GetExtension(file.Name).ToLowerInvariant()) && readFiles.Add(file)))
            {
                try
                {
                    context.ExtractedRegistryInfo.AddRange(ExtractedRegistryInformation.Extract(file));
                }
                catch (Exception exception)
                {
                    // A file that cannot be read is logged and skipped; the other files are still
                    // read.
                    Logger.Log(LogLevel.Warning, exception, "The registration of '" + file.SourcePath + "' cannot be read.");
                }
            }

            // Stores the pruned list back, so values of removed files leave the context too.
            context.ExtractedRegistryInfo = ExtractedRegistryInfo;
            OnPropertyChanged("ExtractedRegistryInfo");
        }
    }
}
