using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Plugins;
using Tordadex.MsiEditor.Plugins.API;
using Tordadex.MsiEditor.Plugins.API.Validation;
using Xunit;

namespace Tests.Plugins
{
    /// <summary>
    /// The loader reads these attributes into AccessMode and WorkMode.
    /// </summary>
    [PluginAccess(PluginAccessMode.Full)]
    [PluginWorkMode(PluginWorkMode.MsiNotRequired)]
    public class DemoPlugin : IEditorPlugin
    {
        public IEditorPluginHost PluginHost { get; set; }

        public void RunPlugin(object[] args)
        {
            // The host must already be set when RunPlugin runs. Finalizing hands the plugin back
            // to the host.
            PluginHost.WriteLog(LogLevel.Info, "started with {0}", args[0]);
            PluginHost.FinalizePlugin(this);
        }

        public void UpdatePluginState() { }

        public void ReactivatePlugin() { }

        public void StopPlugin() { }
    }

    /// <summary>
    /// The test class is the host itself, recording log lines and the finalized plugin.
    /// </summary>
    public class PluginLoaderTests : IEditorPluginHost
    {
        private readonly List<string> log = new List<string>();
        private IEditorPlugin finalized;

        [Fact]
        public void LoadsAValidPluginFromAFolderAndRefusesOneNamingAMissingFile()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Directory.CreateDirectory(Path.Combine(folder, "Demo"));
            // The test assembly is copied as the plugin file, so DemoPlugin loads from the Demo
            // folder.
            File.Copy(typeof(DemoPlugin).Assembly.Location, Path.Combine(folder, "Demo", "Tests.dll"));
            const string entry = "<EntryPoint name=\"Tests.dll\" plugindir=\"Demo\" type=\"Tests.Plugins.DemoPlugin\"/>";
            // Both entries point at the same file. The second names a dependency, Missing.dll,
            // that is absent from Demo, so only the first may load.
            File.WriteAllText(Path.Combine(folder, "demo.plugin"),
                "<root><Plugin>" + entry + "<Information name=\"Demo\" author=\"me\" version=\"1.2\"/><Dependencies/><Resources/></Plugin>" +
                "<Plugin>" + entry + "<Information name=\"Broken\" version=\"1.0\"/>" +
                "<Dependencies><Dependency name=\"Missing.dll\" path=\"Demo\"/></Dependencies><Resources/></Plugin></root>");

            var loader = new PluginLoader(folder);
            loader.LoadPlugins();

            var item = loader.PluginList.Single();
            Assert.Equal(new[] { "Demo", "1.2", "Tests.Plugins.DemoPlugin" }, new[] { item.Name, item.Version, item.PluginType.FullName });
            Assert.Equal(PluginAccessMode.Full, item.AccessMode);
            Assert.Equal(PluginWorkMode.MsiNotRequired, item.WorkMode);

            // RunPlugin sets PluginHost before running the plugin.
            var plugin = item.RunPlugin(this, new object[] { "a.msi" });
            Assert.Same(this, plugin.PluginHost);
            Assert.Same(plugin, finalized);
            // Each log line is the level and the message, as formatted by this host.
            Assert.Equal(new[] { "Info: started with a.msi" }, log);
        }

        /// <summary>
        /// The demo plugin reads none of these members.
        /// </summary>
        public List<string> OriginMstPaths { get { return new List<string>(); } }

        public string OriginMsiPath { get { return null; } }

        public string WorkMsiPath { get { return null; } }

        public string WorkMstPath { get { return null; } }

        public string OriginMsiWritableCopy { get { return null; } }

        public IValidationHost ValidationHost { get { return null; } }

        void IEditorPluginHost.FinalizePlugin(IEditorPlugin plugin) { finalized = plugin; }

        void IEditorPluginHost.WriteLog(LogLevel logLevel, string message) { log.Add(logLevel + ": " + message); }

        void IEditorPluginHost.WriteLog(LogLevel logLevel, string format, params object[] parameters) { log.Add(logLevel + ": " + string.Format(format, parameters)); }

        void IEditorPluginHost.ShowCommonNotification(string messageTitle, string messageText, NotificationType notificationType) { }
    }
}
