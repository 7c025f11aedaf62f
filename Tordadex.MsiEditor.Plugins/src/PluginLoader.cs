/*
 * Finds plugins by reading each *.plugin XML file in one folder and checking that every declared
 * entry point, dependency and resource exists. It then loads the assemblies and records each
 * usable plugin type in PluginList. LoadPlugins is the only public operation; it clears and
 * rebuilds both lists, so a later call replaces earlier results. Entries are handled in file-path
 * order, then in their order inside each file. An entry with a missing file or an unknown type is
 * skipped silently, and one whose assembly fails to load is skipped with a logged warning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Plugins.API;
using Tordadex.MsiEditor.Plugins.Schema;

namespace Tordadex.MsiEditor.Plugins
{
    public class PluginLoader
    {
        /// <summary>
        /// Only stores the folder and creates empty lists; nothing is read until LoadPlugins.
        /// </summary>
        public PluginLoader(string pluginsFolderPath)
        {
            // Created with new, so the assemblies it loads go into the current application domain.
            PluginsDomain = new PluginDomain();
            PluginList = new List<PluginListItem>();
            AvailablePlugins = new List<EditorPluginConfigItem>();
            PluginsFolderPath = pluginsFolderPath;
        }

        public string PluginsFolderPath { get; private set; }

        /// <summary>
        /// After LoadPlugins it holds one item per entry whose files exist, whose assemblies load
        /// and whose entry type is found.
        /// </summary>
        public List<PluginListItem> PluginList { get; private set; }

        /// <summary>
        /// Every entry from every *.plugin file, before any check; it only serves as the work list
        /// inside LoadPlugins.
        /// </summary>
        private List<EditorPluginConfigItem> AvailablePlugins { get; set; }

        private PluginDomain PluginsDomain { get; set; }
        

        public void LoadPlugins()
        {
            // Clearing first keeps a repeated call from duplicating entries.
            AvailablePlugins.Clear();
            PluginList.Clear();

            // A missing folder adds nothing, so PluginList ends up empty.
            LoadFiles(PluginsFolderPath, "*.plugin", LoadPluginFile);

            if (AvailablePlugins.Any())
            {
                AvailablePlugins.ForEach(x =>
                {
                    // Each entry is checked on its own, so a failing entry does not stop the ones
                    // after it.
                    if (IsPluginNotCorrupted(x))
                    {
                        InitializePlugin(x);
                    }
                });
            }
        }

        /// <summary>
        /// Runs f on each file in dir itself (not subfolders) that matches filter, sorted by full
        /// path so the load order is repeatable; does nothing if dir does not exist.
        /// </summary>
        private void LoadFiles(string dir, string filter, Action<string> f)
        {
            if (Directory.Exists(dir))
            {
                var files = Directory.GetFiles(dir, filter);
                var sortedFiles = files.OrderBy(x => x);
                sortedFiles.ToList().ForEach(f);
            }
        }

        private void LoadPluginFile(string pluginPath)
        {
            // Deserialize returns null for a missing or unparsable file, which is then skipped;
            // one file may declare several Plugin entries.
            var plugin = PluginSchemaHelper.Deserialize(pluginPath);
            if (plugin != null)
            {
                plugin.Plugin.ForEach(x => AvailablePlugins.Add(x));
            }
        }

        /// <summary>
        /// Returns false at the first missing item. The entry point and dependencies are looked up
        /// under the plugins folder, while resource paths are used as written, so a relative one
        /// resolves against the process's current directory.
        /// </summary>
        private bool IsPluginNotCorrupted(EditorPluginConfigItem pluginConfig)
        {
            // check entrypoint
            if (!File.Exists(GetPluginFilePath(pluginConfig.EntryPoint.Plugindir, pluginConfig.EntryPoint.Name)))
            {
                return false;
            }

            // check dependencies
            if (
                pluginConfig.Dependencies.Any(
                        dependency =>
                            !File.Exists(GetPluginFilePath(dependency.Path, dependency.Name))))
            {
                return false;
            }

            // check resources
            foreach (var resource in pluginConfig.Resources)
            {
                switch (resource.Type)
                {
                    case ResourceType.File:
                        if (!File.Exists(resource.Path))
                        {
                            return false;
                        }
                        break;
                    case ResourceType.Folder:
                        if (!Directory.Exists(resource.Path))
                        {
                            return false;
                        }
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Dependencies load first, in declared order. The first one that fails logs a warning and
        /// abandons the plugin, but any assemblies already loaded stay in the domain.
        /// </summary>
        private void InitializePlugin(EditorPluginConfigItem pluginConfig)
        {
            foreach (var dependency in pluginConfig.Dependencies)
            {
                try
                {
                    LoadAssembly(GetPluginFilePath(dependency.Path, dependency.Name));
                    
                }
                catch (InvalidOperationException e)
                {
                    Logger.Log(LogLevel.Warning, "Plugin '{0}' was not loaded: " + e.Message, pluginConfig.Information.Name);
                    return;
                }

            }
            Assembly assembly;
            try
            {
                // Path is plugins folder + plugindir + entry point name; a load failure drops the
                // plugin with a warning.
                assembly = LoadAssembly(GetPluginFilePath(pluginConfig.EntryPoint.Plugindir, pluginConfig.EntryPoint.Name));
            }
            catch (InvalidOperationException e)
            {
                Logger.Log(LogLevel.Warning, "Plugin '{0}' was not loaded: " + e.Message, pluginConfig.Information.Name);
                return;
            }

            // The configured type name is looked up only in the entry assembly; if it is not
            // found, GetType returns null and the plugin is dropped without a log entry.
            var type = assembly.GetType(pluginConfig.EntryPoint.Type);
            if (type == null)
            {
                return;
            }

            var name = pluginConfig.Information.Name;
            var version = pluginConfig.Information.Version;
            // Defaults used when the type carries no matching attribute.
            var accessMode = PluginAccessMode.ReadOnly;
            var workMode = PluginWorkMode.MsiRequired;

            // Passing true also returns attributes inherited from base classes; when several of
            // one kind are present, the last one in the loop wins.
            var attributes = type.GetCustomAttributes(true);
            if (attributes.Any())
            {
                foreach (var attribute in attributes)
                {
                    if (attribute.GetType() == typeof(PluginAccessAttribute))
                    {
                        accessMode = ((PluginAccessAttribute)attribute).AccessMode;
                    }
                    else if (attribute.GetType() == typeof(PluginWorkModeAttribute))
                    {
                        workMode = ((PluginWorkModeAttribute)attribute).WorkMode;
                    }
                }
            }
            
            // Name and version come from the config's Information element, not from the assembly's
            // own metadata.
            PluginList.Add(new PluginListItem
                           {
                               Name = name,
                               PluginType = type,
                               Version = version,
                               AccessMode = accessMode,
                               WorkMode = workMode
                           });
        }

        /// <summary>
        /// Joins the plugins folder, a subfolder and a file name; a missing part is left out.
        /// </summary>
        private string GetPluginFilePath(string dir, string name)
        {
            // With PluginsFolderPath C:\p, dir "x" and name "a.dll" this gives C:\p\x\a.dll; if
            // dir or name is a rooted path, Path.Combine drops the parts before it.
            return Path.Combine(PluginsFolderPath, dir ?? string.Empty, name ?? string.Empty);
        }

        private Assembly LoadAssembly(string assemblyPath)
        {
            try
            {
                // A message "m" from PluginDomain becomes "Error loading assembly: m", which
                // InitializePlugin catches and adds to its own warning.
                return PluginsDomain.GetAssembly(assemblyPath);
            }
            catch (InvalidOperationException exception)
            {
                Logger.Log(LogLevel.Warning, "Error loading assembly '{0}'", exception.Message);
                throw new InvalidOperationException("Error loading assembly: " + exception.Message);
            }
        }
    }
}
