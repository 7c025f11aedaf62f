using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using log4net.Config;

namespace Tordadex.Common.Logging
{
    /// <summary>
    /// Класс отвечает за функциональность логирования 
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Источник событий логирования
        /// </summary>
        private const string EventLogSourceName = @"Msi Editor";

        /// <summary>
        /// Экземпляр логгер
        /// </summary>
        private static readonly ILog LoggerInstance;

        /// <summary>
        /// Переменная отвечает за включение настроек
        /// </summary>
        private static readonly bool IsDebugEnabled;
        /// <summary>
        /// Переменная отвечает за включение настроек
        /// </summary>
        private static readonly bool IsInfoEnabled;
        /// <summary>
        /// Переменная отвечает за включение настроек
        /// </summary>
        private static readonly bool IsWarnEnabled;
        /// <summary>
        /// Переменная отвечает за включение настроек
        /// </summary>
        private static readonly bool IsErrorEnabled;
        /// <summary>
        /// Переменная отвечает за включение настроек
        /// </summary>
        private static readonly bool IsFatalEnabled;

        /// <summary>
        /// Конструктор для Log4Net.
        /// </summary>
        static Logger()
        {
            try
            {
                // This must be set before Configure so that a log4net configuration that refers to
                // the PathToLog property sees the folder created by LogConfig.
                log4net.GlobalContext.Properties["PathToLog"] = LogConfig.PathToLog;
                XmlConfigurator.Configure();

                // Every call in this class goes through this single named logger.
                LoggerInstance = LogManager.GetLogger("msiEditor");

                // The level flags are read once. Later changes to the log4net configuration do not
                // change what this class filters. If setup throws before this point, all flags
                // stay false, so the Log methods never touch the unset LoggerInstance.
                IsDebugEnabled = LoggerInstance.IsDebugEnabled;
                IsInfoEnabled = LoggerInstance.IsInfoEnabled;
                IsWarnEnabled = LoggerInstance.IsWarnEnabled;
                IsErrorEnabled = LoggerInstance.IsErrorEnabled;
                IsFatalEnabled = LoggerInstance.IsFatalEnabled;

                // This runs inside the try, so any exception from the startup summary also goes to
                // the event log entry below.
                WriteInitialInfo();
            }
            catch (Exception)
            {
                // This fallback writes one error entry, with event id 1000, under the "Msi Editor"
                // source. If this write throws, the exception escapes the static constructor and
                // the type cannot be used.
                var log = new EventLog(EventLogSourceName) { Source = EventLogSourceName };
                log.WriteEntry(@"Failed to initialize logger", EventLogEntryType.Error, 1000);
            }
        }

        /// <summary>
        /// Выгружает начальную информацию при инициализации файла логирования
        /// </summary>
        private static void WriteInitialInfo()
        {
            // Командная строка и текущая папка.
            Log(LogLevel.Info, "CommandLine: '{0}'", Environment.CommandLine);
            Log(LogLevel.Info, "CurrentDirectory: '{0}'", Environment.CurrentDirectory);
            // Имя машины
            Log(LogLevel.Info, "MachineName: '{0}'", Environment.MachineName);
            // Операционная система
            Log(LogLevel.Info, "OSVersion: '{0}'", Environment.OSVersion);

            // Версия сборки
            Log(LogLevel.Info, "MSI Editor version: '{0}'", Assembly.GetExecutingAssembly().GetName().Version);

            // Количество процессоров
            Log(LogLevel.Info, "ProcessorCount: '{0}'", Environment.ProcessorCount);
            Log(LogLevel.Info, "SystemDirectory: '{0}'", Environment.SystemDirectory);
            Log(LogLevel.Info, "UserDomainName: '{0}'", Environment.UserDomainName);
            Log(LogLevel.Info, "UserName: '{0}'", Environment.UserName);

            // Версия CLR
            Log(LogLevel.Info, "CLR Version: '{0}'", Environment.Version);

            // Объем физической памяти, используемой процессом
            Log(LogLevel.Info, "WorkingSet size: '{0} Kb'",
                Convert.ToInt64(Environment.WorkingSet / 1024)
                .ToString("N1", CultureInfo.InvariantCulture));

            Log(LogLevel.Info, "PROCESSOR_IDENTIFIER: '{0}'", Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER"));

            // Язык операционной системы
            Log(LogLevel.Info, "OS Language: '{0}'", CultureInfo.InstalledUICulture.DisplayName);
            
            // The installed UI culture's separators are logged next to the invariant-formatted
            // numbers, so a reader can tell which separators the user's system uses.
            Log(LogLevel.Info, "NumberDecimalSeparator: '{0}'",
                CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator);
            
            Log(LogLevel.Info, "NumberGroupSeparator: '{0}'",
                CultureInfo.InstalledUICulture.NumberFormat.NumberGroupSeparator);

            // An 8-byte pointer means a 64-bit process, whatever the OS bitness is.
            Log(LogLevel.Info, "Execution context: '{0}'", (IntPtr.Size == 8) ? "x64" : "x86");
            // Ширина экрана
            Log(LogLevel.Info, "Screen width: '{0}'", SystemInformation.VirtualScreen.Width);
            // Высота экрана
            Log(LogLevel.Info, "Screen height: '{0}'", SystemInformation.VirtualScreen.Height);

            // Путь до временной папки.
            var tempPath = Path.GetTempPath();

            Log(LogLevel.Info, "Path to temp: '{0}'.", tempPath);
            // Размер свободного места на диске с временной папкой.
            try
            {
                // For a temp path like "C:\Users\x\AppData\Local\Temp\" the root is "C:\", the
                // same form that DriveInfo.Name uses.
                var rootTemp = Path.GetPathRoot(tempPath);
                var drives = DriveInfo.GetDrives();
                // The match is an exact, case-sensitive string comparison. If no drive matches,
                // nothing is logged for free space.
                var tempDrvie = drives.FirstOrDefault(x => x.Name == rootTemp);

                // A missing drive is skipped silently. Exceptions other than the two caught below
                // escape to the constructor's fallback.
                if (tempDrvie != null)
                    Log(LogLevel.Info, "Free space on temp drive: '{0, 15}' Kb.\r\n",
                        Convert.ToInt64(tempDrvie.TotalFreeSpace / 1024)
                            .ToString("N1",CultureInfo.InvariantCulture));
            }
            catch (UnauthorizedAccessException systemDriverAccessException)
            {
                // These failures are logged at Info so that the startup summary still completes.
                Log(LogLevel.Info, "No access to system drives: '{0}'.\r\n", systemDriverAccessException.Message);
            }
            catch (IOException systemDriverIoException)
            {
                Log(LogLevel.Info, "Unknown I/O error while getting system drives info '{0}'.\r\n", systemDriverIoException.Message);
            }
        }

        /// <summary>
        /// Метод логирования с определенными уровнем заметности, форматом записи и аргументами вывода
        /// </summary>
        /// <param name="level">Перечисляемый тип логов</param>
        /// <param name="provider">Объект содержит методы для форматирования строки</param>
        /// <param name="format">Формат записи строки в лог</param>
        /// <param name="args">Отображаемый аргумент</param>
        public static void Log(LogLevel level, IFormatProvider provider, string format, params object[] args)
        {
            // A message is sent to log4net only when its level was enabled at initialization.
            switch (level)
            {
                case LogLevel.Debug:
                    if (IsDebugEnabled)
                        LoggerInstance.DebugFormat(provider, format, args);
                    break;
                case LogLevel.Info:
                    if (IsInfoEnabled)
                        LoggerInstance.InfoFormat(provider, format, args);
                    break;
                case LogLevel.Warn:
                    if (IsWarnEnabled)
                        LoggerInstance.WarnFormat(provider, format, args);
                    break;
                case LogLevel.Error:
                    if (IsErrorEnabled)
                        LoggerInstance.ErrorFormat(provider, format, args);
                    break;
                case LogLevel.Fatal:
                    if (IsFatalEnabled)
                        LoggerInstance.FatalFormat(provider, format, args);
                    break;
                default:
                    // Values outside the defined LogLevel members are dropped without any output.
                    return;
            }
        }

        /// <summary>
        /// Метод логирования с определенными уровнем заметности, форматом записи и аргументами вывода
        /// </summary>
        /// <param name="level">Перечисляемый тип логов</param>       
        /// <param name="format">Формат записи строки в лог</param>
        /// <param name="args">Отображаемый аргумент</param>
        public static void Log(LogLevel level, string format, params object[] args)
        {
            // The invariant culture keeps numbers and dates in the same format in every log,
            // whatever the user's locale is.
            Log(level, CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Метод отвечает за запись сообщения вместе с объектом исключения
        /// </summary>
        /// <param name="level">Перечисляемый тип логов</param>
        /// <param name="exception">Объект класса - исключение </param>
        /// <param name="message">Формат вывода сообщений </param>
        public static void Log(LogLevel level, Exception exception, string message)
        {
            // In this overload the message is written as it is. It is not treated as a format
            // string, so braces in it need no escaping.
            switch (level)
            {
                case LogLevel.Debug:
                    if (IsDebugEnabled)
                        LoggerInstance.Debug(message, exception);
                    break;
                case LogLevel.Info:
                    if (IsInfoEnabled)
                        LoggerInstance.Info(message, exception);
                    break;
                case LogLevel.Warn:
                    if (IsWarnEnabled)
                        LoggerInstance.Warn(message, exception);
                    break;
                case LogLevel.Error:
                    if (IsErrorEnabled)
                        LoggerInstance.Error(message, exception);
                    break;
                case LogLevel.Fatal:
                    if (IsFatalEnabled)
                        LoggerInstance.Fatal(message, exception);
                    break;
                default:
                    return;
            }
        }
    }
}
