using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Plugins;
using Tordadex.MsiEditor.Plugins.API;
using Tordadex.MsiEditor.Plugins.API.Validation;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Notifications;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.PluginHost
{
    /// <summary>
    /// Runs the editor's plug-ins (Tordadex.MsiEditor.Plugins) against the open package: the plug-ins that the *.plugin
    /// files of the plug-ins folder (GeneralConfig.PluginsPath) describe. A plug-in reads the
    /// package as the editor shows it (WorkMsiPath); it may change a writable copy of it
    /// (OriginMsiWritableCopy), which the editor takes in when a plug-in with ReadWrite or Full
    /// access finalizes. The host is the plug-ins' validation host too: ICE validation of the
    /// package, and the results a plug-in sends, go to the package's validation results.
    /// </summary>
    public class EditorPluginHost : IEditorPluginHost, IValidationHost
    {
        private readonly MsiViewModel msiViewModel;

        private readonly Msi msi;

        private readonly Dispatcher dispatcher;

        private List<PluginListItem> plugins;

        private ActiveScriptingViewModel activeScripting;

        private string writableCopy;

        private DateTime writableCopyTime;

        private int reportedResults;

        private bool isIceValidationStopped;

        public EditorPluginHost(MsiViewModel msiViewModel, Msi msi, Dispatcher dispatcher)
        {
            this.msiViewModel = msiViewModel;
            this.msi = msi;
            this.dispatcher = dispatcher;
            msi.IceValidationResultsChanged += OnIceValidationResultsChanged;
        }

        public event ValidationHostIceResultReceived IceResultReceived;

        public event ValidationHostIceValidationFinished IceValidationFinished;

        /// <summary>
        /// The plug-ins of the plug-ins folder, read by Tordadex.MsiEditor.Plugins' PluginLoader when first asked for.
        /// </summary>
        public List<PluginListItem> Plugins
        {
            get
            {
                if (plugins == null)
                {
                    var loader = new PluginLoader(GeneralConfig.PluginsPath);
                    loader.LoadPlugins();
                    plugins = loader.PluginList;
                }

                return plugins;
            }
        }

        /// <summary>
        /// The scriptlets run against this package.
        /// </summary>
        public ActiveScriptingViewModel ActiveScripting
        {
            get { return activeScripting ?? (activeScripting = new ActiveScriptingViewModel(this)); }
        }

        /// <summary>
        /// The transform applied when the package was opened, if one was.
        /// </summary>
        public List<string> OriginMstPaths
        {
            get { return string.IsNullOrEmpty(msiViewModel.FirstAppliedTransfrom) ? new List<string>() : new List<string> { msiViewModel.FirstAppliedTransfrom }; }
        }

        public string OriginMsiPath
        {
            get { return msi.OriginalMsiFilePath; }
        }

        /// <summary>
        /// The package as the editor shows it; plug-ins only read it.
        /// </summary>
        public string WorkMsiPath
        {
            get { return msi.WorkMsiFilePath; }
        }

        /// <summary>
        /// The transform the editor saves its changes to, when it edits one.
        /// </summary>
        public string WorkMstPath
        {
            get { return msiViewModel.PathToSaveTransform; }
        }

        /// <summary>
        /// A copy of the package, made when it is first asked for after a plug-in started.
        /// </summary>
        public string OriginMsiWritableCopy
        {
            get { return writableCopy ?? MakeWritableCopy(); }
        }

        public IValidationHost ValidationHost
        {
            get { return this; }
        }

        public bool IsValidating
        {
            get { return msi.IsValidating; }
        }

        /// <summary>
        /// Runs a new instance of the plug-in.
        /// </summary>
        public void LoadPlugin(PluginListItem plugin)
        {
            writableCopy = null;
            plugin.RunPlugin(this, new object[0]);
        }

        /// <summary>
        /// Stops the plug-in; the writable copy that a plug-in with write access changed becomes
        /// the package the editor works on.
        /// </summary>
        public void FinalizePlugin(IEditorPlugin plugin)
        {
            plugin.StopPlugin();
            var item = Plugins.FirstOrDefault(p => p.PluginType == plugin.GetType());
            if (item != null && item.AccessMode != PluginAccessMode.ReadOnly)
            {
                TakeInWritableCopy();
            }
        }

        public void WriteLog(LogLevel logLevel, string message)
        {
            Logger.Log(logLevel, (Exception)null, message);
        }

        public void WriteLog(LogLevel logLevel, string format, params object[] parameters)
        {
            Logger.Log(logLevel, format, parameters);
        }

        public void ShowCommonNotification(string messageTitle, string messageText, NotificationType notificationType)
        {
            var iconType = notificationType == NotificationType.Error ? IconType.Error : notificationType == NotificationType.Warning ? IconType.Warning : IconType.Notification;
            Invoke(() => NotificationSupervisor.ShowCommonNotification(messageTitle, messageText, iconType));
        }

        /// <summary>
        /// Validates the package with the ICEs of the .cub file on a worker thread; each result is
        /// reported through IceResultReceived, the end through IceValidationFinished.
        /// </summary>
        public void ValidateWithIce(string pathToCub)
        {
            isIceValidationStopped = false;
            Task.Factory.StartNew(() => msi.Validate(pathToCub)).ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        Logger.Log(LogLevel.Error, task.Exception, "ICE validation failed.");
                    }

                    var handler = IceValidationFinished;
                    if (handler != null)
                    {
                        handler(isIceValidationStopped ? IceValidationStatus.Cancel : task.IsFaulted ? IceValidationStatus.Fail : IceValidationStatus.Success);
                    }
                });
        }

        /// <summary>
        /// Windows Installer runs the ICEs to their end; the results that follow are no longer
        /// reported, and the validation finishes as cancelled.
        /// </summary>
        public void StopIceValidation()
        {
            isIceValidationStopped = true;
        }

        public void ClearValidationResults()
        {
            msi.UnsetValidationResults();
        }

        /// <summary>
        /// Adds a result to the package's validation results, as an ICE would.
        /// </summary>
        public void SendIceError(string iceName, string[] keys, string column, string table, string help, string cub, IceValidationMessageType type, string description)
        {
            string typeNumber = type == IceValidationMessageType.Error ? "1" : type == IceValidationMessageType.Warning ? "2" : type == IceValidationMessageType.Info ? "3" : string.Empty;
            msi.AddIceValidationResult(string.Join("\t", new[] { iceName, typeNumber, description, help, table, column }.Concat(keys ?? new string[0])), cub);
        }

        /// <summary>
        /// A new copy of the package, for a plug-in or a scriptlet to change.
        /// </summary>
        internal string MakeWritableCopy()
        {
            writableCopy = msi.CopyWorkFile();
            writableCopyTime = File.GetLastWriteTimeUtc(writableCopy);
            return writableCopy;
        }

        /// <summary>
        /// Makes the writable copy the package the editor works on, when it was changed.
        /// </summary>
        internal void TakeInWritableCopy()
        {
            if (writableCopy != null && File.GetLastWriteTimeUtc(writableCopy) != writableCopyTime)
            {
                string changed = writableCopy;
                Invoke(() => msi.ReplaceWorkFile(changed));
            }
        }

        private void Invoke(Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(DispatcherPriority.Normal, action);
            }
        }

        private void OnIceValidationResultsChanged(Msi sender)
        {
            var results = msi.IceValidationResults;
            if (results.Count < reportedResults)
            {
                reportedResults = 0;
            }

            var handler = IceResultReceived;
            for (; reportedResults < results.Count; reportedResults++)
            {
                if (handler != null && !isIceValidationStopped)
                {
                    handler(results[reportedResults]);
                }
            }
        }
    }
}
