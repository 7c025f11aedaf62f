using log4net;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace BusinessLayer.Snapshots.Snapshots
{
    public static class RebootManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string keyName = "AppVGenStartup";
        // C:\Users\%username%\AppData\Local\Temp
        private static string perUserTempFolder = Environment.GetEnvironmentVariable("TEMP");
        // C:\Users\%username%\AppData\Local\Temp\AppVGen_rebootData.xml
        private static string backupPath = perUserTempFolder + @"\AppVGen_rebootData.xml";
        private static XmlSerializer serializer = new XmlSerializer(typeof(BackupData));

        public static bool IsBackUpAvaliable { get { return File.Exists(backupPath); } }

        public static void RemoveRunOnceKey()
        {
            try
            {
                RegistryKey runOnce = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce", true);
                if (runOnce != null && runOnce.GetValueNames().Contains(keyName))
                {
                    runOnce.DeleteValue(keyName);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Save the backup data to file.
        /// </summary>
        public static void SaveBackupData(BackupData data)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(backupPath))
                {
                    serializer.Serialize(sw, data);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        /// <summary>
        ///  Load the backup data from file.
        /// </summary>
        /// <returns>BackupData/Null</returns>
        public static BackupData LoadBackupData()
        {
            try
            {
                using (StreamReader sr = new StreamReader(backupPath))
                {
                    return serializer.Deserialize(sr) as BackupData;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            return new BackupData();
        }

        public static void DeleteBackupData()
        {
            try
            {
                File.Delete(backupPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        public static void CreateRunOnceKey(string packageName, string assetDir, string comment)
        {
            BackupData data = new BackupData();
            data.PackageName = packageName;
            data.AssetDir = assetDir;
            data.Comment = comment;
            SaveBackupData(data);

            RegistryKey runOnce = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce", true);
            string keyValue = "\"" + AppDomain.CurrentDomain.BaseDirectory + "App-V Generator.exe\" /s2";
            if (runOnce != null)
            {
                runOnce.SetValue(keyName, keyValue, RegistryValueKind.String);
            }
            else
            {
                runOnce = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce");
                runOnce.SetValue(keyName, keyValue, RegistryValueKind.String);
            }
        }
    }
}
