using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Tordadex.MsiEditor;
using Tordadex.MsiEditor.Plugins.API;
using Tordadex.MsiEditor.Plugins.API.Validation;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.PluginHost;
using Xunit;

namespace Tests.MsiEditor
{
    /// <summary>
    /// A plug-in that renames the product in its copy of the package and reports an ICE result.
    /// Without an access attribute it is read-only.
    /// </summary>
    public class RenamingPlugin : IEditorPlugin
    {
        public IEditorPluginHost PluginHost { get; set; }

        public void RunPlugin(object[] args)
        {
            // Edits and saves the host's writable copy, not the open package. The test shows the
            // change reaches the package only for the ReadWrite subclass.
            using (var copy = new Msi(PluginHost.OriginMsiWritableCopy))
            {
                // The origin file name makes the new value traceable: for the test package it
                // gives "Renamed editor.msi".
                copy.Tables["Property"].Rows.GetByKeys("ProductName")["Value"] = "Renamed " + Path.GetFileName(PluginHost.OriginMsiPath);
                copy.Save();
            }

            // Column comes before table in this call, but the result reads back as Ice, Table,
            // Column, Key. The type name becomes the result's Description.
            PluginHost.ValidationHost.SendIceError("ICE03", new[] { "ProductName" }, "Value", "Property", null, "plugin", IceValidationMessageType.Warning, GetType().Name);
            PluginHost.FinalizePlugin(this);
        }

        public void UpdatePluginState() { }

        public void ReactivatePlugin() { }

        public void StopPlugin() { }
    }

    /// <summary>
    /// Same behaviour as the base class. Only this attribute lets the plug-in's saved copy reach
    /// the package.
    /// </summary>
    [PluginAccess(PluginAccessMode.ReadWrite)]
    public class WritingRenamingPlugin : RenamingPlugin
    {
    }

    public class PluginHostTests
    {
        [Fact]
        public void RunsThePluginsOfThePluginsFolderAndTakesInOnlyTheChangesOfAWritingOne()
        {
            var folder = Path.Combine(GeneralConfig.PluginsPath, "HostTest");
            Directory.CreateDirectory(folder);
            // The host loads plug-ins from the plugins folder, so the test assembly is copied
            // there under the name the manifest gives.
            File.Copy(typeof(RenamingPlugin).Assembly.Location, Path.Combine(folder, "Tests.dll"), true);
            var manifest = Path.Combine(GeneralConfig.PluginsPath, "hosttest.plugin");
            // One manifest entry per plug-in. plugindir is relative to the plugins folder, type is
            // the full class name, and Information's name is what host.Plugins lists.
            File.WriteAllText(manifest, "<root>" + string.Concat(new[] { "RenamingPlugin", "WritingRenamingPlugin" }.Select(type =>
                "<Plugin><EntryPoint name=\"Tests.dll\" plugindir=\"HostTest\" type=\"Tests.MsiEditor." + type + "\"/><Information name=\"" + type + "\" version=\"1.0\"/></Plugin>")) + "</root>");
            try
            {
                using (var msi = new Msi(EditorPackage.Create()))
                {
                    var host = new EditorPluginHost(null, msi, Dispatcher.CurrentDispatcher);
                    var received = new List<MsiIceValidationResult>();
                    host.IceResultReceived += received.Add;
                    var product = msi.Tables["Property"].Rows.GetByKeys("ProductName");

                    host.LoadPlugin(host.Plugins.Single(p => p.Name == "RenamingPlugin"));
                    // The read-only plug-in saved a changed copy, yet the package keeps its value
                    // and is not marked changed.
                    Assert.Equal("Demo", product["Value"]);
                    Assert.False(msi.IsChanged);

                    host.LoadPlugin(host.Plugins.Single(p => p.Name == "WritingRenamingPlugin"));
                    Assert.Equal("Renamed editor.msi", msi.Tables["Property"].Rows.GetByKeys("ProductName")["Value"]);
                    Assert.True(msi.IsChanged);

                    // Both plug-ins reported, in load order, whatever their access. The result
                    // list and the event hold the same items.
                    Assert.Equal(new[] { "RenamingPlugin", "WritingRenamingPlugin" }, msi.IceValidationResults.Select(r => r.Description));
                    Assert.Equal(msi.IceValidationResults, received);
                    var result = received[1];
                    Assert.Equal(new[] { "ICE03", "Property", "Value", "ProductName" }, new[] { result.Ice, result.Table, result.Column }.Concat(result.Key));
                    Assert.Equal(IceValidationMessageType.Warning, result.Type);
                }
            }
            finally
            {
                // Removed so that later host starts do not list the test plug-ins.
                File.Delete(manifest);
            }
        }
    }
}
