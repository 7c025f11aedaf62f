/*
 * Configures log4net from log4net.config beside the application and then adjusts the rolling file
 * appender from GeneralConfig. Initialize should run after GeneralConfig has loaded. It points
 * log4net at the log folder, sets the size limit or disables the file output, and then logs a
 * block of machine and process details.
 */
using System;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using System.IO;
using System.Reflection;
using AppvGenWpf.Configurations;
using log4net.Util;
using log4net.Layout;
using log4net.Core;

namespace AppvGenWpf.log4netConfigurations
{
    public static class log4netConfig
    {
        private static readonly ILog Log =
            LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        public static void Initialize()
        {
            string dirPath = string.Empty;
            // Only the folder of LogFilePath is used. The default LocalAppData\App-V
            // Generator\log.txt gives LocalAppData\App-V Generator plus a trailing backslash.
            dirPath = Path.GetDirectoryName(GeneralConfig.LogFilePath);
            dirPath += @"\";
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            // The folder is stored as a global property before the XML is read, so it already
            // exists when the appenders are built.
            log4net.GlobalContext.Properties["PathToLog"] = dirPath;
            // LogFileSize is stored as text and must be numeric, or Parse throws. A value of 0
            // means no limit. Otherwise the value is kilobytes, so "512" becomes 524288 bytes.
            long temp = Int64.Parse(GeneralConfig.LogFileSize);
            if (temp == 0)
            {
                temp = Int64.MaxValue;
            }else
            {
                temp = temp * 1024;
            }
            var fInfo = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config"));
               

            // Watching reloads the XML when the file changes, which rebuilds the appenders without
            // the overrides applied below.
            XmlConfigurator.ConfigureAndWatch(fInfo);

            int idx = 0;
            IAppender[] appenders = Log.Logger.Repository.GetAppenders();
            foreach (IAppender appender in appenders)
            {
                // The appender is found by the name given in log4net.config.
                if (appender.Name == "RollingLogFileAppender")
                {
                    RollingFileAppender log = appender as RollingFileAppender;
                    if (!GeneralConfig.LogSaveToFile)
                    { 
                        // With saving disabled, the file appender is silenced and the loop ends.
                        log.Threshold = Level.Off;
                        break;
                    }
                    
                    log.MaxFileSize = temp;
                }
                idx++;
            }

            Log.InfoFormat("CommandLine: '{0}'", Environment.CommandLine);
            Log.InfoFormat("CurrentDirectory: '{0}'", Environment.CurrentDirectory);
            Log.InfoFormat("MachineName: '{0}'", Environment.MachineName);
            Log.InfoFormat("OSVersion: '{0}'", Environment.OSVersion);
            Log.InfoFormat("ProcessorCount: '{0}'", Environment.ProcessorCount);
            Log.InfoFormat("SystemDirectory: '{0}'", Environment.SystemDirectory);
            Log.InfoFormat("UserDomainName: '{0}'", Environment.UserDomainName);
            Log.InfoFormat("UserName: '{0}'", Environment.UserName);
            Log.InfoFormat("CLR Version: '{0}'", Environment.Version);
            // Working set bytes divided by 1024, shown with one decimal in invariant format, so
            // 52428800 prints "51,200.0".
            Log.InfoFormat("WorkingSet size: '{0} Kb'",
                Convert.ToInt64(Environment.WorkingSet/1024).ToString("N1", System.Globalization.CultureInfo.InvariantCulture));
            Log.InfoFormat("PROCESSOR_IDENTIFIER: '{0}'", Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER"));
            Log.InfoFormat("OS Language: '{0}'", System.Globalization.CultureInfo.InstalledUICulture.DisplayName);
            Log.InfoFormat("NumberDecimalSeparator: '{0}'",
                System.Globalization.CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator);
            Log.InfoFormat("NumberGroupSeparator: '{0}'",
                System.Globalization.CultureInfo.InstalledUICulture.NumberFormat.NumberGroupSeparator);
            // An 8-byte pointer means the process runs as 64-bit.
            Log.InfoFormat("Execution context: '{0}'\r\n",
                (IntPtr.Size == 8) ? "x64" : "x86");
        }
    }
}
