using System;
using System.Collections.Generic;
using System.Linq;

namespace BusinessLayer.Common.Utils
{
    /// <summary>
    /// Tidies the text that MsiFormatRecord makes of an error record for the log.
    /// </summary>
    public static class ErrorFormatter
    {
        /// <summary>
        /// "1: 1615 2: text 3: query " becomes "Error 1615: text; query"; other text is only trimmed.
        /// </summary>
        public static string Format(string formattedRecord)
        {
            var values = new List<string>();
            string rest = formattedRecord ?? string.Empty;
            for (int n = 1; rest.StartsWith(n + ": ", StringComparison.Ordinal); n++)
            {
                rest = rest.Substring((n + ": ").Length);
                int next = rest.IndexOf(" " + (n + 1) + ": ", StringComparison.Ordinal);
                values.Add((next < 0 ? rest : rest.Substring(0, next)).Trim());
                rest = next < 0 ? string.Empty : rest.Substring(next + 1);
            }
            if (values.Count == 0)
            {
                return (formattedRecord ?? string.Empty).Trim();
            }
            return "Error " + values[0] + ": " + string.Join("; ", values.Skip(1).Where(v => v.Length > 0));
        }
    }
}
