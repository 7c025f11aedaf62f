namespace Tordadex.Common.Logging
{
    /// <summary>
    /// Перечисляемый тип заметности логов
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Debug - уровень заметности
        /// </summary>
        Debug,
        /// <summary>
        /// Уровень заметности - информационное сообщение
        /// </summary>
        Info,
        /// <summary>
        /// Уровень заметности - предупреждение
        /// </summary>
        Warn,
        /// <summary>
        /// The name that the plug-in loader and the MSI editor use for Warn
        /// </summary>
        Warning = Warn,
        /// <summary>
        /// Уровень заметности - информация об ошибке
        /// </summary>
        Error,
        /// <summary>
        /// Уровень заметности - критическая ошибка
        /// </summary>
        Fatal
    }
}
