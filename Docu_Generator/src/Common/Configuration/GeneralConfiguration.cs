using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Docu_Generator.Common.Configuration
{
    /// <summary>
    /// The user's settings. They are read from Settings.xml in StorageManager.DataFolder at first use;
    /// a setting missing there has its default. Changes stay in memory until Save.
    /// </summary>
    public static class GeneralConfiguration
    {
        private static Dictionary<string, string> values;

        public static string FilePath
        {
            get { return Path.Combine(StorageManager.DataFolder, "Settings.xml"); }
        }

        /// <summary>
        /// The folder of the program's files.
        /// </summary>
        public static string AssemblyDirectory
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// The culture name of the user interface.
        /// </summary>
        public static string Language { get { return Get("en-US"); } set { Set(value); } }

        public static string ApsLink { get { return Get(string.Empty); } set { Set(value); } }

        public static string PurchaseLink { get { return Get(string.Empty); } set { Set(value); } }

        public static string LicenseAgreement { get { return Get(Path.Combine(AssemblyDirectory, "LicenseAgreement.rtf")); } set { Set(value); } }

        public static string UserGuide { get { return Get(Path.Combine(AssemblyDirectory, "UserGuide.pdf")); } set { Set(value); } }

        /// <summary>
        /// The text that marks in a template where the screenshots go.
        /// </summary>
        public static string ScrMark { get { return Get("ScrMark"); } set { Set(value); } }

        // Hot keys: the begin keys are modifiers ("Alt + Ctrl"), the end keys key names ("F9").
        public static string HotKeysBkStartRecord { get { return Get("Alt + Ctrl"); } set { Set(value); } }

        public static string HotKeysEkStartRecord { get { return Get("F9"); } set { Set(value); } }

        public static string HotKeysBkStopRecord { get { return Get("Alt + Ctrl"); } set { Set(value); } }

        public static string HotKeysEkStopRecord { get { return Get("F12"); } set { Set(value); } }

        public static string HotKeysBkPauseRecord { get { return Get("Alt + Ctrl"); } set { Set(value); } }

        public static string HotKeysEkPauseRecord { get { return Get("F10"); } set { Set(value); } }

        public static string HotKeysBkScrn { get { return Get("Alt + Ctrl"); } set { Set(value); } }

        public static string HotKeysEkScrn { get { return Get("F11"); } set { Set(value); } }

        public static string HotKeysBkAnnotation { get { return Get("Alt + Ctrl"); } set { Set(value); } }

        public static string HotKeysEkAnnotation { get { return Get("F8"); } set { Set(value); } }

        /// <summary>
        /// The modifier held while clicking to take a screenshot; with IsNoneKeySnapshotOn every click
        /// takes one.
        /// </summary>
        public static string HotKeysMakeFreeSnapshot { get { return Get("Ctrl"); } set { Set(value); } }

        public static bool IsNoneKeySnapshotOn { get { return GetBool(false); } set { SetBool(value); } }

        public static bool IsLastWordTemplateEmpty { get { return GetBool(false); } set { SetBool(value); } }

        public static bool IsLastHtmlTemplateEmpty { get { return GetBool(false); } set { SetBool(value); } }

        public static bool IsRecordFirstStart { get { return GetBool(true); } set { SetBool(value); } }

        public static bool IsSaveUserAction { get { return GetBool(true); } set { SetBool(value); } }

        public static bool IsShowContentOfEditFields { get { return GetBool(false); } set { SetBool(value); } }

        public static bool IsShowMousePosition { get { return GetBool(true); } set { SetBool(value); } }

        public static bool IsShowStartedApplicationInfo { get { return GetBool(false); } set { SetBool(value); } }

        /// <summary>
        /// Reads the settings file anew; changes not saved are lost.
        /// </summary>
        public static void Load()
        {
            var loaded = new Dictionary<string, string>();
            if (File.Exists(FilePath))
            {
                foreach (var setting in XDocument.Load(FilePath).Root.Elements("Setting"))
                {
                    loaded[(string)setting.Attribute("Name")] = (string)setting.Attribute("Value");
                }
            }

            values = loaded;
        }

        /// <summary>
        /// Writes the settings that were read or changed to the settings file.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(StorageManager.DataFolder);
            new XDocument(new XElement("Settings", Values.Select(pair => new XElement("Setting", new XAttribute("Name", pair.Key), new XAttribute("Value", pair.Value))))).Save(FilePath);
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    Load();
                }

                return values;
            }
        }

        private static string Get(string defaultValue, [CallerMemberName] string name = null)
        {
            string value;
            return Values.TryGetValue(name, out value) ? value : defaultValue;
        }

        private static void Set(string value, [CallerMemberName] string name = null)
        {
            Values[name] = value ?? string.Empty;
        }

        private static bool GetBool(bool defaultValue, [CallerMemberName] string name = null)
        {
            bool value;
            return bool.TryParse(Get(null, name), out value) ? value : defaultValue;
        }

        private static void SetBool(bool value, [CallerMemberName] string name = null)
        {
            Set(value.ToString(), name);
        }
    }
}
