using System;
using System.Windows;
using AppvGenWpf.AdditionalForms;
using Tordadex.Sft.Threading;

namespace AppvGenWpf.Threading
{
    /// <summary>
    /// The running flags of the main window's background jobs and their shared cancel request.
    /// While a job runs, the progress window shows with InProgressTitle; its Cancel sets TreadCancel,
    /// which the package library also reads through BgWorkersSft.ThreadCancel. The flags are set
    /// from the worker threads, so the window is shown and hidden on the program's dispatcher.
    /// </summary>
    public class BgWorkers
    {
        public static readonly BgWorkers Instance = new BgWorkers();

        private static InProgressWindow window;

        private bool loadSftBgwRunning, loadDiffBgwRunning, loadOsdBgwRunning, loadOptExplorerBgwRunning;
        private bool saveOsdBgwRunning, savePkgBgwRunning, registryExtractDG, registryImportDG;
        private string inProgressTitle = string.Empty;

        private BgWorkers()
        {
            BgWorkersSft.ThreadCancel = () => TreadCancel;
        }

        /// <summary>
        /// The progress window, made on first use on the calling (user interface) thread.
        /// </summary>
        public static InProgressWindow wnd
        {
            get
            {
                if (window == null)
                {
                    window = new InProgressWindow { Owner = Application.Current.MainWindow };
                }
                return window;
            }
        }

        public bool TreadCancel { get; set; }

        /// <summary>
        /// Set when the user stops the extraction of the package's files, so a save waiting for
        /// them ends.
        /// </summary>
        public bool ExtractFilesTerminated { get; set; }

        /// <summary>
        /// The job's name in the progress window's title, until the window hides again.
        /// </summary>
        public string InProgressTitle
        {
            set { inProgressTitle = value ?? string.Empty; }
        }

        public bool LoadSftBgwRunning { get { return loadSftBgwRunning; } set { loadSftBgwRunning = value; Update(); } }
        public bool LoadDiffBgwRunning { get { return loadDiffBgwRunning; } set { loadDiffBgwRunning = value; Update(); } }
        public bool LoadOsdBgwRunning { get { return loadOsdBgwRunning; } set { loadOsdBgwRunning = value; Update(); } }
        public bool LoadOptExplorerBgwRunning { get { return loadOptExplorerBgwRunning; } set { loadOptExplorerBgwRunning = value; Update(); } }
        public bool SaveOsdBgwRunning { get { return saveOsdBgwRunning; } set { saveOsdBgwRunning = value; Update(); } }
        public bool SavePkgBgwRunning { get { return savePkgBgwRunning; } set { savePkgBgwRunning = value; Update(); } }
        public bool RegistryExtractDG { get { return registryExtractDG; } set { registryExtractDG = value; Update(); } }
        public bool RegistryImportDG { get { return registryImportDG; } set { registryImportDG = value; Update(); } }

        private bool AnyRunning
        {
            get
            {
                return loadSftBgwRunning || loadDiffBgwRunning || loadOsdBgwRunning || loadOptExplorerBgwRunning
                       || saveOsdBgwRunning || savePkgBgwRunning || registryExtractDG || registryImportDG;
            }
        }

        private void Update()
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (AnyRunning)
                {
                    if (!wnd.IsVisible)
                    {
                        wnd.SetAdditionalTitle(inProgressTitle);
                        wnd.Show();
                    }
                }
                else if (window != null && window.IsVisible)
                {
                    window.Hide();
                    inProgressTitle = string.Empty;
                }
            }));
        }
    }
}
