using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace BusinessLayer.Common.Configurations
{
    /// <summary>
    /// Snapshot settings, read once from the appSettings of the program's .config file:
    /// "SnapShotFolder" (the temp folder when absent), one "WmiSelect.&lt;Name&gt;" key per WQL query
    /// (e.g. WmiSelect.WQLServices) and one "IniFileRegExp.&lt;AppliedTo&gt;" key per regular expression
    /// that replaces one of the INI parser's own (ContentCommentStart, ContentCommentInside,
    /// ContentSection, ContentKey, ContentValue).
    /// </summary>
    public static class SnapshotConfiguration
    {
        public class WmiSelect
        {
            public string Name { get; set; }
            public string Select { get; set; }
        }

        public class IniFileRegExp
        {
            public string AppliedTo { get; set; }
            public string Value { get; set; }
        }

        public static readonly string SnapShotFolder =
            ConfigurationManager.AppSettings["SnapShotFolder"] ?? Path.GetTempPath();

        public static readonly IEnumerable<WmiSelect> WmiSelects =
            Settings("WmiSelect.").Select(s => new WmiSelect { Name = s.Key, Select = s.Value }).ToList();

        public static readonly IEnumerable<IniFileRegExp> IniFileRegExps =
            Settings("IniFileRegExp.").Select(s => new IniFileRegExp { AppliedTo = s.Key, Value = s.Value }).ToList();

        private static IEnumerable<KeyValuePair<string, string>> Settings(string prefix)
        {
            return from key in ConfigurationManager.AppSettings.AllKeys
                   where key.StartsWith(prefix)
                   select new KeyValuePair<string, string>(key.Substring(prefix.Length), ConfigurationManager.AppSettings[key]);
        }
    }
}
