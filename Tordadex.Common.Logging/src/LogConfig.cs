using System;
using System.IO;

namespace Tordadex.Common.Logging
{
    /// <summary>
    ///Класс предназначен для конфигурации функциональности сохранения логов в файл
    /// </summary>
    public static class LogConfig
    {
        /// <summary>
        ///Переменная, в которой сохраняем путь до папки с логами
        /// </summary>
        private static string pathToLogFile;

        /// <summary>
        ///Конструктор, который создает дерикторию для сохранения файлов логирования
        /// </summary>
        static LogConfig()
        {
            // The folder sits under the user profile, so each Windows user gets their own log
            // directory.
            pathToLogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "MSI Editor", "logs");
            // The parent folder is checked and created before the logs subfolder.
            if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "MSI Editor")))
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "MSI Editor"));
            if (!Directory.Exists(PathToLog))
                Directory.CreateDirectory(pathToLogFile);
        }

        /// <summary>
        ///Путь до папки с логами
        /// </summary>
        public static string PathToLog
        {
            get { return pathToLogFile; }
            // The setter only changes the stored path. No folder is created for the new value, and
            // Logger reads this property once, when it first starts.
            set { pathToLogFile = value; }
        }
    }
}
