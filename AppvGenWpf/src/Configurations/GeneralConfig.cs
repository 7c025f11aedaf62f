using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Tordadex.Sft.Debug;
using Tordadex.Sft.Utils;
using log4net;
using Tordadex.Sft.Configuration;
using BusinessLayer.Common.Messaging;
using log4net.Appender;
using log4net.Core;

namespace AppvGenWpf.Configurations
{

    /// <summary>
    /// Holds per-user settings as static properties. The static constructor loads them once, before
    /// first use, and Save writes them back to the per-user config file.
    /// </summary>
    public class GeneralConfig
    {

        #region Common fields
        private static readonly ILog Log =
            LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Main program config
        /// </summary>
        private static System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        #endregion Common fields


        #region Local Config
        public static readonly string LocalAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "App-V Generator");
        public static readonly string AppVConfig = LocalAppData + @"\App-V Generator.config";

        public static readonly string UserProfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @"App-V Generator");


        /// <summary>
        /// Load settings from the local config file
        /// </summary>
        static GeneralConfig()
        {
            // Every property is filled here, so reading any member of this class first runs
            // LoadConfiguration. Missing folders are created and default files are copied at that
            // point.
            LoadConfiguration();
        }

        private static void LoadConfiguration()
        {
            // Both per-user folders must exist before the config file and the resource folders are
            // copied into them.
            if (!Directory.Exists(UserProfile))
            {
                Directory.CreateDirectory(UserProfile);
            }
            if (!Directory.Exists(LocalAppData))
            {
                Directory.CreateDirectory(LocalAppData);
            }

            // The per-user config is seeded once from the application's own config. Later runs
            // read only the per-user copy, so new keys added to the application config never reach
            // an existing user file.
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = AppVConfig };
            //Check if file exists
            if (File.Exists(AppVConfig))
            {
                config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            }
            //Create new file
            else
            {
                config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // File.Copy does not overwrite, and the branch only runs when AppVConfig is
                // absent.
                File.Copy(config.FilePath, AppVConfig);
                config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            }
            // Reading Settings[key].Value throws if the key is absent from the file. Only the
            // try-wrapped keys below fall back to a default when missing.
            string tmpVar = config.AppSettings.Settings["ResourcesFolder"].Value;
            ResourcesFolder = string.IsNullOrEmpty(tmpVar) ? "Resources" : tmpVar;

            try
            {
                string tmpVar2 = config.AppSettings.Settings["IsFilestTabInfoShow"].Value;
                // An empty or missing value means true. A value that is not a valid bool is caught
                // and also gives true.
                IsFilestTabInfoShow = string.IsNullOrEmpty(tmpVar2) || bool.Parse(tmpVar2);

            }
            catch (Exception e)
            {
                IsFilestTabInfoShow = true;
            }

            try
            {
                string tmpVar2 = config.AppSettings.Settings["IsLogExpanderShow"].Value;
                IsLogExpanderShow = string.IsNullOrEmpty(tmpVar2) || bool.Parse(tmpVar2);

            }
            catch (Exception e)
            {
                IsLogExpanderShow = true;
            }

            string tmpVar1 = config.AppSettings.Settings["ActionsPoolFolder"].Value;
            ActionsPoolFolder = string.IsNullOrEmpty(tmpVar1) ? "ActionsPool" : tmpVar1;

            string tmpVar3 = config.AppSettings.Settings["ActionsPoolXml"].Value;
            ActionsPoolXml = string.IsNullOrEmpty(tmpVar3) ? "ActionsPool.xml" : tmpVar3;

            try
            {
                string tmpValOf1 = config.AppSettings.Settings["ApsPage"].Value;
                ApsPage = string.IsNullOrEmpty(tmpValOf1) ? "http://aps.example/" : config.AppSettings.Settings["ApsPage"].Value;
            }
            catch (Exception)
            {
                ApsPage = "http://aps.example/";
            }

            // The path settings come from the per-user file loaded above (what Save writes); the
            // default is used unless it holds a value whose directory exists.
            PathToExtract = getPathValue("PathToExtract", UserProfile + @"\Packages");
            TempFolder = getPathValue("TempFolder", UserProfile + @"\Temp");

            AppSettingsRuleset = getPathValue("AppSettingsRuleset", LocalAppData + "\\" + ResourcesFolder + "\\OptionsExplorer.xml");
            // Resources are copied only when the whole per-user folder is absent. Files added
            // later to the startup folder are not copied over an existing folder.
            if (!Directory.Exists(LocalAppData + "\\" + ResourcesFolder))
            {
                // The source folder is found through the application config's "AppSettingsRuleset"
                // key (never the user's ruleset). When it is empty, the source is
                // StartupPath\ResourcesFolder.
                CopyDirectory(getPathValue("AppSettingsRuleset", Application.StartupPath + @"\" + ResourcesFolder, true), LocalAppData + "\\" + ResourcesFolder, false);
            }
            FiltersPath = getPathValue("FiltersPath", LocalAppData + "\\Filters");
            if (!Directory.Exists(FiltersPath))
            {
                CopyDirectory(getPathValue("FiltersPath", Application.StartupPath + @"\Filters", true), FiltersPath, false);
            }
            string tmpValOf5 = config.AppSettings.Settings["Language"].Value;
            // Enum.Parse throws on an unknown name and is not caught here. An empty value gives
            // English.
            Language = string.IsNullOrEmpty(tmpValOf5) ? LanguageType.English : (LanguageType)Enum.Parse(typeof(LanguageType), tmpValOf5);
            string tmpValOf6 = config.AppSettings.Settings["AutoOpenOSD"].Value;
            AutoOpenOSD = string.IsNullOrEmpty(tmpValOf6) || bool.Parse(tmpValOf6);
            string tmpValOf7 = config.AppSettings.Settings["ExpertMode"].Value;
            ExpertMode = string.IsNullOrEmpty(tmpValOf7) || bool.Parse(tmpValOf7);

            string tmpValOf8 = config.AppSettings.Settings["RememberWSize"].Value;
            // Unlike most flags, these two default to false when the value is empty.
            RememberWSize = !string.IsNullOrEmpty(tmpValOf8) && bool.Parse(tmpValOf8);
            string tmpValOf9 = config.AppSettings.Settings["RememberSSize"].Value;
            RememberSSize = !string.IsNullOrEmpty(tmpValOf9) && bool.Parse(tmpValOf9);

            string tmpValOf10 = config.AppSettings.Settings["BuildDiffFile"].Value;
            BuildDiffFile = string.IsNullOrEmpty(tmpValOf10) || bool.Parse(tmpValOf10);
            string tmpValOf11 = config.AppSettings.Settings["MSIGenerate"].Value;
            MSIGenerate = string.IsNullOrEmpty(tmpValOf11) || bool.Parse(tmpValOf11);
            MSITemplate = getPathValue("MSITemplate", Application.StartupPath + @"\" + ResourcesFolder + @"\template.msi");

            string tmpValOf12 = config.AppSettings.Settings["LogLevel"].Value;
            LogLevel = string.IsNullOrEmpty(tmpValOf12) ? DebugInfoType.INFO : (DebugInfoType)Enum.Parse(typeof(DebugInfoType), tmpValOf12);
            string tmpValOf13 = config.AppSettings.Settings["LogSaveToFile"].Value;
            LogSaveToFile = string.IsNullOrEmpty(tmpValOf13) || bool.Parse(tmpValOf13);
            string tmpValOf14 = config.AppSettings.Settings["LogAutoScroll"].Value;
            LogAutoScroll = string.IsNullOrEmpty(tmpValOf14) || bool.Parse(tmpValOf14);
            LogFilePath = getPathValue("LogFilePath", LocalAppData + "\\log.txt");
            string tmpValOf15 = config.AppSettings.Settings["LogFileSize"].Value;
            // "0" means no size limit; log4netConfig turns it into Int64.MaxValue. Any other value
            // is in kilobytes and must parse as Int64.
            LogFileSize = string.IsNullOrEmpty(tmpValOf15) ? "0" : tmpValOf15;
            string tmpValOf20 = config.AppSettings.Settings["Sft_mntDrive"].Value;
            Sft_mntDrive = string.IsNullOrEmpty(tmpValOf20) ? @"Q:\" : tmpValOf20;

            Default_Schema = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Default_Schema.xml");

            //License keys
            try
            {
                var serialKeyStringBuilder = config.AppSettings.Settings["SerialKey"].Value ?? string.Empty;
                SerialKey = string.IsNullOrEmpty(serialKeyStringBuilder) ? "" : serialKeyStringBuilder;
            }
            catch
            {
                SerialKey = string.Empty;
            }
            var buyNowlink = config.AppSettings.Settings["BuyNowLink"].Value;
            BuyNowLink = string.IsNullOrEmpty(buyNowlink) ? "" : buyNowlink;
            var productPageLink = config.AppSettings.Settings["ProductPageLink"].Value;
            ProductPageLink = string.IsNullOrEmpty(productPageLink) ? "" : productPageLink;
            var supportEmail = config.AppSettings.Settings["SupportEmail"].Value;
            SupportEmail = string.IsNullOrEmpty(supportEmail) ? "" : supportEmail;
            var evaluationLicense = config.AppSettings.Settings["EvaluationLicense"].Value;
            // Empty stays empty. Otherwise the file name is made relative to the startup folder.
            EvaluationLicense = string.IsNullOrEmpty(evaluationLicense) ? "" : AssemblyDirectory + "\\" +
                                    evaluationLicense;
            var licenseAgreement = config.AppSettings.Settings["LicenseAgreement"].Value;
            LicenseAgreement = string.IsNullOrEmpty(licenseAgreement) ? "" : AssemblyDirectory + "\\" +
                                    licenseAgreement;
            var currentUi = config.AppSettings.Settings["CurrentUICulture"].Value;
            try
            {
                // An unparsable or missing value falls back to English, unlike Language above,
                // which throws.
                CurrentUICulture = (LanguageType)Enum.Parse(typeof (LanguageType), currentUi);
            }
            catch (Exception)
            {

                CurrentUICulture = LanguageType.English;
            }
        }

        /// <summary>
        /// Writes every property back to the per-user config, creating the file from the
        /// application config if it is gone.
        /// </summary>
        public static void Save()
        {
            if (!Directory.Exists(LocalAppData))
            {
                Directory.CreateDirectory(LocalAppData);
            }
            if (!File.Exists(AppVConfig))
            {
                var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                configuration.SaveAs(AppVConfig);
            }
            var fileMap = new ExeConfigurationFileMap {ExeConfigFilename = AppVConfig};
            // The file is reopened so that values are set on the current file contents rather than
            // on the copy loaded at startup.
            config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

            setValue("ResourcesFolder", ResourcesFolder);

            setValue("PathToExtract", PathToExtract);
            setValue("TempFolder", TempFolder);
            setValue("AppSettingsRuleset", AppSettingsRuleset);
            setValue("FiltersPath", FiltersPath);
            setValue("Language", Language.ToString());
            setValue("AutoOpenOSD", AutoOpenOSD.ToString());
            setValue("AutoOpenOSD", AutoOpenOSD.ToString());
            setValue("ExpertMode", ExpertMode.ToString());

            setValue("RememberWSize", RememberWSize.ToString());
            setValue("RememberSSize", RememberSSize.ToString());

            setValue("BuildDiffFile", BuildDiffFile.ToString());
            setValue("MSIGenerate", MSIGenerate.ToString());
            setValue("MSITemplate", MSITemplate);

            setValue("LogLevel", LogLevel.ToString());
            setValue("LogAutoScroll", LogAutoScroll.ToString());
            setValue("LogSaveToFile", LogSaveToFile.ToString());
            setValue("LogFilePath", LogFilePath);
            setValue("LogFileSize", LogFileSize);
            setValue("Sft_mntDrive", Sft_mntDrive);

            setValue("ResourcesFolder", ResourcesFolder);

            setValue("ActionsPoolFolder", ActionsPoolFolder);
            setValue("ActionsPoolXml", ActionsPoolXml);
            setValue("ApsPage", ApsPage);
            setValue("SerialKey", SerialKey);
            setValue("CurrentUICulture", CurrentUICulture.ToString());

            setValue("IsFilestTabInfoShow", IsFilestTabInfoShow.ToString());
            setValue("IsLogExpanderShow", IsLogExpanderShow.ToString());

            try
            {
                // A save failure is logged and not rethrown, so callers cannot tell that it
                // failed.
                config.Save(ConfigurationSaveMode.Full);
            }
            catch (ConfigurationErrorsException)
            {
                Log.Error(Messages.GetText("ERROR_SAVING_CONFIG"));
            }

            // Reloads the cached appSettings so that later ConfigurationManager.AppSettings reads
            // see the new values.
            ConfigurationManager.RefreshSection("appSettings");
        }

        private static string getValue(string key, string defaultValue)
        {
            string settingValue = ConfigurationManager.AppSettings[key];
            return settingValue ?? defaultValue;
        }

        /// <summary>
        /// Reads the per-user file, or with installed the application config (where the folders
        /// that the first start copies come from). Returns the default when the key is empty or
        /// when the directory part of the stored path does not exist. The file itself is not checked.
        /// </summary>
        private static string getPathValue(string key, string defaultValue, bool installed = false)
        {
            var setting = config.AppSettings.Settings[key];
            string settingValue = installed ? ConfigurationManager.AppSettings[key] : setting == null ? null : setting.Value;
            if (string.IsNullOrEmpty(settingValue)) return defaultValue;
            string dirVarName = Path.GetDirectoryName(settingValue);
            if (!Directory.Exists(dirVarName)) return defaultValue;
            return settingValue;
        }

        /// <summary>
        /// Adds the key when it is absent, so Save also works on a config that lacks some keys.
        /// </summary>
        private static void setValue(string key, string value)
        {
            if (config.AppSettings.Settings[key] == null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            else
            {
                config.AppSettings.Settings[key].Value = value;
            }
        }

        #endregion Local Config


        #region Property
        /// <summary>
        /// Sets the schema to be used for generating App-V package
        /// </summary>
        public static string Default_Schema { get; set; }

        /// <summary>
        /// Url of APS page
        /// </summary>
        public static string ApsPage { get; set; }

        /// <summary>
        /// Path to the folder containing the extracted package
        /// </summary>
        public static string PathToExtract { get; set; }

        /// <summary>
        /// UI localization
        /// </summary>
        public static LanguageType CurrentUICulture { get; set; }

        private static string tempFolder;

        /// <summary>
        /// Path to the folder where temporary files are created
        /// </summary>
        public static string TempFolder
        {
            get { return tempFolder; }
            // Keeps SftConfig.TempFolder in step with this property on every assignment.
            set
            {
                tempFolder = value;
                SftConfig.TempFolder = value;
            }
        }

        /// <summary>
        /// Path to schema for building the ruleset
        /// </summary>
        public static string AppSettingsRuleset { get; set; }

        /// <summary>
        /// Path to schema for building the ruleset for accept Filters
        /// </summary>
        public static string FiltersPath { get; set; }

        /// <summary>
        /// Is Filst tab info show
        /// </summary>
        public static bool IsFilestTabInfoShow { get; set; }

        /// <summary>
        /// Is log expander show
        /// </summary>
        public static bool IsLogExpanderShow { get; set; }

        /// <summary>
        /// Program language
        /// </summary>
        public static LanguageType Language { get; set; }

        /// <summary>
        /// Auto open configuration dialog
        /// </summary>
        public static bool AutoOpenOSD { get; set; }

        /// <summary>
        /// Expert mode: YES | NO
        /// </summary>
        public static bool ExpertMode { get; set; }

        /// <summary>
        /// Remember Main Form Size: YES | NO
        /// </summary>
        public static bool RememberWSize { get; set; }

        /// <summary>
        /// Remember Operational Steps Dialog Size: YES | NO
        /// </summary>
        public static bool RememberSSize { get; set; }

        /// <summary>
        /// Build difference file: YES | NO
        /// </summary>
        public static bool BuildDiffFile { get; set; }

        /// <summary>
        /// Generate *.msi: YES | NO
        /// </summary>
        public static bool MSIGenerate { get; set; }

        /// <summary>
        /// Path to template for building .msi
        /// </summary>
        public static string MSITemplate { get; set; }

        /// <summary>
        /// Log level
        /// </summary>
        public static DebugInfoType LogLevel { get; set; }

        /// <summary>
        /// Log window autoscrol: YES/NO
        /// </summary>
        public static bool LogAutoScroll { get; set; }

        /// <summary>
        /// Save log in file: YES/NO
        /// </summary>
        public static bool LogSaveToFile { get; set; }

        /// <summary>
        /// Path to log file
        /// </summary>
        public static string LogFilePath { get; set; }

        /// <summary>
        /// Sets the maximum size of log file
        /// </summary>
        public static string LogFileSize { get; set; }

        /// <summary>
        /// Sets drive for mounting FS of packet
        /// </summary>
        public static string Sft_mntDrive { get; set; }

        /// <summary>
        /// Application startup path
        /// </summary>
        public static string AssemblyDirectory { get { return Application.StartupPath; } }
        static bool? is64BitOS = null;

        /// <summary>
        /// Flag indicator if running OS is 64 bit
        /// </summary>
        public static bool Is64BitOS
        {
            // Computed on first access only, then cached for the rest of the process.
            get
            {
                if (!is64BitOS.HasValue)
                {
                    is64BitOS = Win32Api.Is64BitOperatingSystem();
                }
                return is64BitOS.Value;
            }

        }

        /// <summary>
        /// Get name folder contains resources files
        /// </summary>
        public static string ResourcesFolder { get; set; }

        /// <summary>
        /// Get name folder contains actions of applied in User Tab
        /// </summary>
        public static string ActionsPoolFolder { get; set; }

        /// <summary>
        /// Get name xml file contains actions of applied in User Tab
        /// </summary>
        public static string ActionsPoolXml { get; set; }

        /// <summary>
        /// Get the directory of the executing assembly.
        /// </summary>
        /// 
        /// <returns>
        /// Returns the path to the location of the executing assembly.
        /// </returns>
        public static string ExePath
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// Get date creation file.
        /// </summary>
        /// 
        /// <returns>
        /// Returns the date creation.
        /// </returns>
        public static DateTime CreationDate
        {
            get
            {
                // Returns the last write time of the executable's directory, not of a file.
                return File.GetLastWriteTime(ExePath);
            }
        }

        /// <summary>
        /// Get or setup License Serial Keys.
        /// </summary>
        public static string SerialKey { get; set; }

        /// <summary>
        /// Get or setup Buy Now Link.
        /// </summary>
        public static string BuyNowLink { get; set; }

        /// <summary>
        /// Get or setup Product Page Link.
        /// </summary>
        public static string ProductPageLink { get; set; }

        /// <summary>
        /// Get or setup Eula file Path.
        /// </summary>
        public static string LicenseAgreement { get; set; }

        /// <summary>
        /// Get or setup Evaluation License file Path.
        /// </summary>
        public static string EvaluationLicense { get; set; }

        /// <summary>
        /// Get or setup support mail.
        /// </summary>
        public static string SupportEmail { get; set; }

        #region Menu
        private static string diffFileName;
        public static string DiffFileName
        {
            get
            {
                return diffFileName;
            }
            set
            {
                diffFileName = value;
            }
        }
        #endregion
        #endregion Property

        /// <summary>
        /// Copies files and subfolders recursively. A file that already exists in the destination
        /// throws unless overwriteexisting is true. Any exception is swallowed and makes the result
        /// false.
        /// </summary>
        private static bool CopyDirectory(string SourcePath, string DestinationPath, bool overwriteexisting)
        {
            bool ret = false;
            try
            {
                // Trailing backslashes are added so that names can be appended by simple
                // concatenation.
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";

                if (Directory.Exists(SourcePath))
                {
                    if (Directory.Exists(DestinationPath) == false)
                        Directory.CreateDirectory(DestinationPath);

                    foreach (string fls in Directory.GetFiles(SourcePath))
                    {
                        var flinfo = new FileInfo(fls);
                        flinfo.CopyTo(DestinationPath + flinfo.Name, overwriteexisting);
                    }
                    foreach (string drs in Directory.GetDirectories(SourcePath))
                    {
                        var drinfo = new DirectoryInfo(drs);
                        if (CopyDirectory(drs, DestinationPath + drinfo.Name, overwriteexisting) == false)
                            ret = false;
                    }
                }
                // True is returned even when SourcePath does not exist. A failed subfolder copy
                // does not change the result either, because ret is set to true after the loop.
                ret = true;
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

    }

}
