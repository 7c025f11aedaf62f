using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Lookup.ConfigurationXmlStructure;

namespace Tordadex.MsiEditor.Wpf.Configuration
{
    /// <summary>
    /// Settings of the editor. A setting is read from the user's settings file, else from the
    /// program's config (appSettings), else it takes the default written here; Save writes the
    /// user's choices back to the settings file.
    /// </summary>
    public static partial class GeneralConfig
    {
        private static Mutex documentMutex;

        private static readonly Dictionary<string, string> userSettings = new Dictionary<string, string>();

        private static LookupConfig lookupConfiguration;

        static GeneralConfig()
        {
            Load();
        }

        /// <summary>
        /// The editor's folder in the user profile: settings, recent files and (LogConfig) logs.
        /// </summary>
        public static readonly string UserFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "MSI Editor");

        /// <summary>
        /// The user's settings: &lt;Settings&gt;&lt;Setting Name="..." Value="..."/&gt;&lt;/Settings&gt;.
        /// </summary>
        public static readonly string SettingsFilePath = Path.Combine(UserFolder, "Settings.xml");

        public static readonly string RecentFilesPath = Path.Combine(UserFolder, "RecentFiles.xml");

        public static Window MainWindow
        {
            get { return Application.Current == null ? null : Application.Current.MainWindow; }
        }

        public static LanguageType Language { get; set; }

        public static bool? IsAutoSaveHistory { get; set; }

        public static string SerialKey { get; set; }

        public static bool IsProcessLinkedRows { get; private set; }

        public static bool EnableHighlighting { get; private set; }

        public static string BuyNowLink { get; private set; }

        public static string DownloadProductUrl { get; private set; }

        public static string ProductPage { get; private set; }

        public static string SupportEmailAddress { get; private set; }

        public static string SupportPortalUrl { get; private set; }

        /// <summary>
        /// The licence agreement, relative to the program's folder.
        /// </summary>
        public static string EditorLicenseFilePath { get; private set; }

        public static string SoftValidationConfigXmlPath { get; private set; }

        public static string ActiveScriptingScriptletsPath { get; private set; }

        public static string PluginsPath { get; private set; }

        /// <summary>
        /// The lookup configuration of no particular package (its standard folders).
        /// </summary>
        public static LookupConfig LookupConfiguration
        {
            get { return lookupConfiguration ?? (lookupConfiguration = new LookupConfig()); }
        }

        public static string PathToLog
        {
            get { return LogConfig.PathToLog; }
        }

        public static string GetPathInAppFolder(string relativePath)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath ?? string.Empty);
        }

        /// <summary>
        /// Reads the settings again. A missing or unreadable settings file leaves every setting at
        /// the program's value.
        /// </summary>
        internal static void Load()
        {
            userSettings.Clear();
            try
            {
                if (File.Exists(SettingsFilePath))
                {
                    foreach (var setting in XDocument.Load(SettingsFilePath).Root.Elements("Setting"))
                    {
                        userSettings[(string)setting.Attribute("Name") ?? string.Empty] = (string)setting.Attribute("Value");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "The settings file cannot be read.");
            }

            LanguageType language;
            Language = Enum.TryParse(Read("Language"), out language) ? language : LanguageType.English;
            IsAutoSaveHistory = ReadFlag("IsAutoSaveHistory", false);
            SerialKey = Read("SerialKey") ?? string.Empty;
            IsProcessLinkedRows = ReadFlag("IsProcessLinkedRows", true);
            EnableHighlighting = ReadFlag("EnableHighlighting", true);
            BuyNowLink = Read("BuyNowLink");
            DownloadProductUrl = Read("DownloadProductUrl");
            ProductPage = Read("ProductPage");
            SupportEmailAddress = Read("SupportEmailAddress");
            SupportPortalUrl = Read("SupportPortalUrl");
            EditorLicenseFilePath = Read("EditorLicenseFile") ?? "License.rtf";
            SoftValidationConfigXmlPath = GetPathInAppFolder(Read("SoftValidationConfig") ?? "SoftValidationConfig.xml");
            ActiveScriptingScriptletsPath = GetPathInAppFolder(Read("ActiveScriptingScriptlets") ?? "Scriptlets");
            PluginsPath = GetPathInAppFolder(Read("Plugins") ?? "Plugins");
        }

        /// <summary>
        /// Writes the user's choices (language, history auto-save, product key) to the settings
        /// file, keeping the other settings that it holds.
        /// </summary>
        public static void Save()
        {
            userSettings["Language"] = Language.ToString();
            userSettings["IsAutoSaveHistory"] = (IsAutoSaveHistory ?? false).ToString();
            userSettings["SerialKey"] = SerialKey;
            try
            {
                Directory.CreateDirectory(UserFolder);
                new XDocument(new XElement("Settings", userSettings.Select(s => new XElement("Setting", new XAttribute("Name", s.Key), new XAttribute("Value", s.Value ?? string.Empty))))).Save(SettingsFilePath);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "The settings file cannot be written.");
            }
        }

        private static string Read(string name)
        {
            string value;
            return userSettings.TryGetValue(name, out value) && !string.IsNullOrEmpty(value) ? value : ConfigurationManager.AppSettings[name];
        }

        private static bool ReadFlag(string name, bool defaultValue)
        {
            bool value;
            return bool.TryParse(Read(name), out value) ? value : defaultValue;
        }

        /// <summary>
        /// Moves this editor's lock to a document: a package path, or "transform|package". The
        /// named mutex of the new document is held before the old one is let go. Returns false,
        /// keeping the old lock, when another editor holds the new document; null keeps the lock
        /// as it is.
        /// </summary>
        public static bool ChangeMutex(string documentName)
        {
            if (documentName == null)
            {
                return true;
            }

            bool createdNew;
            var mutex = new Mutex(false, MutexName(documentName), out createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }

            ReleaseMutex();
            documentMutex = mutex;
            return true;
        }

        /// <summary>
        /// Lets go of this editor's lock, when its document is closed.
        /// </summary>
        public static void ReleaseMutex()
        {
            if (documentMutex != null)
            {
                documentMutex.Dispose();
                documentMutex = null;
            }
        }

        /// <summary>
        /// Paths may hold '\', which a mutex name may not, and be longer than one: the name is a
        /// hash of the upper-case document name.
        /// </summary>
        private static string MutexName(string documentName)
        {
            using (var sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(documentName.ToUpperInvariant()));
                return "Tordadex.MsiEditor." + BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }
    }
}
