/*
 * Declares what the editor offers a running plugin: the original and working MSI and MST paths, a
 * writable copy of the original MSI, an ICE validation host, logging, notifications and a
 * FinalizePlugin call that takes the plugin. It also holds the three enums for notifications and
 * plugin capabilities.
 */
using System.Collections.Generic;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Plugins.API.Validation;

namespace Tordadex.MsiEditor.Plugins.API
{
    public interface IEditorPluginHost
    {
        List<string> OriginMstPaths { get; }
 
        string OriginMsiPath { get; }

        string WorkMsiPath { get; }

        string WorkMstPath { get; }

        string OriginMsiWritableCopy { get; }

        IValidationHost ValidationHost { get; }

        void FinalizePlugin(IEditorPlugin plugin);

        void WriteLog(LogLevel logLevel, string message);

        void WriteLog(LogLevel logLevel, string format, params object[] parameters);

        void ShowCommonNotification(string messageTitle, string messageText, NotificationType notificationType);
        
    }

    public enum NotificationType
    {
        Error,
        Warning,
        Information
    }

    /// <summary>
    /// PluginLoader takes this from a PluginAccessAttribute on the plugin type and uses ReadOnly
    /// when the type has none.
    /// </summary>
    public enum PluginAccessMode
    {
        ReadOnly,
        ReadWrite,
        Full
    }

    /// <summary>
    /// PluginLoader takes this from a PluginWorkModeAttribute and uses MsiRequired when the type
    /// has none.
    /// </summary>
    public enum PluginWorkMode
    {
        MsiRequired,
        MsiNotRequired
    }
}
