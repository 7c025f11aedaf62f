/*
 * Converts registry value strings between host form and the tokenized form used in VRG files,
 * where known folder paths and some machine and user values are written as %KEY% placeholders. Two
 * lookup tables drive it: CommonParseItems, read from SpecialFolders.Folders, and ParseItems,
 * built once in the static constructor. GetStandardName expands placeholders against the folder
 * table first and then against ParseItems, and GetStandardValue also escapes the result.
 * GetSftValue works the other way, replacing matched folder paths with placeholders, and then
 * passes the string through ReplaceVrgString to tokenize ParseItems values.
 */
using System;
using System.Collections.Generic;
using Tordadex.Sft.Helpers;
using System.Linq;
using System.Security.Principal;

namespace Tordadex.Sft.Utils
{
    public class VrgParseItems
    {

        /// <summary>
        /// Boundary characters for a match: the character after a matched prefix, or the one before
        /// a match that starts at index 1.
        /// </summary>
        static List<char> SpecialsChars;

        private static Dictionary<string, string> ParseItems
        {
            get;
            set;
        }

        private static Dictionary<string, string> CommonParseItems
        {
            get
            {
                return SpecialFolders.Folders;
            }
        }

        /// <summary>
        /// Задает словарь подстановочных строк для параметра ValueName ключа VRG файла.
        /// </summary>
        static VrgParseItems()
        {
            // The SID of the account running the process, so that SID inside a value is tokenized
            // as %SFT_SID%.
            WindowsIdentity wid = WindowsIdentity.GetCurrent();
            string sid = wid.User.Value;
            ParseItems = new Dictionary<string, string>();
            ParseItems.Add("COMPUTERNAME", System.Environment.MachineName);
            ParseItems.Add("SFT_SID", sid);
            // These two values are literal placeholder text, so ReplaceVrgString renames a
            // %ProgramFiles% or %commonprogramfiles% token to its SFT_VREG key, and
            // GetStandardName maps the key back to that text.
            ParseItems.Add("SFT_VREG_PROGRAM_FILES_X64", @"%ProgramFiles%");
            ParseItems.Add("SFT_VREG_COMMON_PROGRAM_FILES_X64", @"%commonprogramfiles%");

            SpecialsChars = new List<char> { '#', '%', '\\', '/', '@', '!', '\'', '"', '.', ',', '?', '$', '*', ')', '(', '&', '>', '<' };
        }

        /// <summary>
        /// Заменяет сокращенные значения пересенных среды, используемые в VRG файле нейтрализации, на развернутые.
        /// </summary>
        /// <param name="specialPath">Сокращенное значение.</param>
        /// <returns>Развернутое значение.</returns>
        public static string GetStandardValue(string specialPath)
        {
            string res = GetStandardName(specialPath);
            // Backslashes are doubled before quotes are escaped, so the backslash added before a
            // quote is not doubled again. For example, C:\A"b becomes C:\\A\"b.
            return res.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Заменяет сокращенные значения пересенных среды, используемые в VRG файле нейтрализации, на развернутые.
        /// </summary>
        /// <param name="specialPath">Сокращенное значение.</param>
        /// <returns>Развернутое значение.</returns>
        public static string GetStandardName(string specialPath)
        {
            // A placeholder needs at least two '%' characters; a string with fewer is returned
            // unchanged.
            if (specialPath.ToCharArray().Count(r => r.Equals('%')) > 1)
            {
                while (true)
                {
                    // A count of 3 splits off only the first placeholder. For example,
                    // "%APPDATA%\x" gives "", "APPDATA", "\x". The loop stops at the first unknown
                    // name, so a known placeholder that comes after it stays unexpanded.
                    string[] paths = specialPath.Split(@"%".ToCharArray(), 3);
                    if (paths.Length < 3) break;
                    List<KeyValuePair<string, string>> pair = CommonParseItems.Where(r => r.Key.Equals(paths[1], StringComparison.CurrentCultureIgnoreCase)).ToList();
                    if (pair.Count == 0) break;
                    // The value is spliced in place of %name%, and the next pass rescans from the
                    // start, so an expanded value that begins with another placeholder is expanded
                    // too.
                    specialPath = String.Format(@"{0}{1}{2}", paths[0], pair[0].Value == null ? String.Format(@"%{0}%", pair[0].Key) : pair[0].Value, paths[2]);
                }
                // This second pass runs after the folder pass, so ParseItems tokens left in
                // expanded folder values are resolved here.
                while (true)
                {
                    string[] paths = specialPath.Split(@"%".ToCharArray(), 3);
                    if (paths.Length < 3) break;
                    List<KeyValuePair<string, string>> pair = ParseItems.Where(r => r.Key.Equals(paths[1], StringComparison.CurrentCultureIgnoreCase)).ToList();
                    if (pair.Count == 0) break;
                    specialPath = String.Format(@"{0}{1}{2}", paths[0], pair[0].Value == null ? String.Format(@"%{0}%", pair[0].Key) : pair[0].Value, paths[2]);
                }
            }
            return specialPath;
        }

        /// <summary>
        /// Преобразует значение ValueName по пути из реестра хоста в значение ValueName по пути в SoftGrid
        /// </summary>
        /// <param name="registerValue">Путь из реестра хоста.</param>
        /// <returns>Путь в SoftGrid.</returns>
        public static string GetSftValue(string registerValue)
        {
            bool replaceChecker = false;
            bool checker = false;
            if (String.IsNullOrEmpty(registerValue))
                return registerValue;
            // For a path like "C?\...", the '?' is swapped for ':' so the path can match
            // drive-letter folder values, and replaceChecker records the swap.
            if (registerValue.Length > 2 && registerValue[1] == '?' && registerValue[2] == '\\')
            {
                replaceChecker = true;
                char[] returnVal = registerValue.ToCharArray(); returnVal[1] = ':';
                registerValue = new string(returnVal);
            }
            KeyValuePair<string, string> matchItem = new KeyValuePair<string, string>();
            while (true)
            {
                // An entry matches when the whole value equals it, when it is a prefix followed by
                // a special character, or when it starts at index 1 after a special character. For
                // example, with a folder "C:\Windows", "C:\Windows\System32" matches but
                // "C:\WindowsOld" does not.
                List<KeyValuePair<string, string>> items = CommonParseItems.Where(
                    r => registerValue.Equals(r.Value, StringComparison.CurrentCultureIgnoreCase) ||
                        (registerValue.IndexOf(r.Value, StringComparison.CurrentCultureIgnoreCase) == 0 && registerValue.Length > r.Value.Length && checkSpecialChars(registerValue[r.Value.Length]) ||
                        registerValue.IndexOf(r.Value, StringComparison.CurrentCultureIgnoreCase) == 1 && checkSpecialChars(registerValue[0])))
                        .ToList();
                if (items.Count == 0) break;
                // The longest value wins, and ties go to the shortest key, so the most specific
                // folder is tokenized first.
                items.Sort((item1,item2) => item2.Value.Length.CompareTo(item1.Value.Length));
                matchItem = items.Where(i => i.Value.Length == items[0].Value.Length).OrderBy(i => i.Key.Length).First();
                // When the '?' form was used, "%?%" is written after the token to mark it.
                registerValue = StringHelper.ReplaceString(registerValue, matchItem.Value, "%" + matchItem.Key + "%" + ((replaceChecker) ? "%?%" : ""), StringComparison.CurrentCultureIgnoreCase);
                checker = true;
            }
            // If no folder matched, the ':' is turned back into '?', so the input keeps its
            // original form.
            if (replaceChecker && !checker)
            {
                char[] returnVal = registerValue.ToCharArray(); returnVal[1] = '?'; registerValue = new string(returnVal);
            }
            // Machine name, SID and the other ParseItems values are tokenized after the folder
            // paths.
            registerValue = ReplaceVrgString(registerValue);
            return registerValue;
        }

        /// <summary>
        /// Производит подстановку переменных среды, используемых в VRG файле.
        /// </summary>
        /// <param name="registerValue">Строка для подстановки.</param>
        /// <returns>Подставленная строка.</returns>
        public static string ReplaceVrgString(string registerValue)
        {
            if (String.IsNullOrEmpty(registerValue))
                return registerValue;
            KeyValuePair<string, string> matchItem = new KeyValuePair<string, string>();
            while (true)
            {
                // Uses the same matching and priority rules as GetSftValue, but against ParseItems
                // and without the "%?%" marker.
                List<KeyValuePair<string, string>> items = ParseItems.Where(
                    r => registerValue.Equals(r.Value, StringComparison.CurrentCultureIgnoreCase) ||
                        (registerValue.IndexOf(r.Value, StringComparison.CurrentCultureIgnoreCase) == 0 && registerValue.Length > r.Value.Length && checkSpecialChars(registerValue[r.Value.Length]) ||
                        registerValue.IndexOf(r.Value, StringComparison.CurrentCultureIgnoreCase) == 1 && checkSpecialChars(registerValue[0])))
                        .ToList();
                if (items.Count == 0) break;
                items.Sort((item1,item2) => item2.Value.Length.CompareTo(item1.Value.Length));
                matchItem = items.Where(i => i.Value.Length == items[0].Value.Length).OrderBy(i => i.Key.Length).First();
                registerValue = StringHelper.ReplaceString(registerValue, matchItem.Value, string.Format("%{0}%", matchItem.Key), StringComparison.CurrentCultureIgnoreCase);
            }
            return registerValue;
        }

        /// <summary>
        /// Linear search of SpecialsChars.
        /// </summary>
        private static bool checkSpecialChars(char p)
        {
            foreach(char c in SpecialsChars)
            {
                if (p.Equals(c)) return true;
            }
           return false;
        }

        /// <summary>
        /// Returns true when both strings are equal, ignoring case under the current culture.
        /// </summary>
        private static bool checkSpecialChars(string registerValue,string p)
        {
           
            if (registerValue.Equals(p, StringComparison.CurrentCultureIgnoreCase)) return true;
           return false;
        }

    }
}
