using System;
using System.Text;

namespace Tordadex.Sft.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// Line break between the strings of a REG_MULTI_SZ value as the editor shows them.
        /// </summary>
        public const string NewLine = "\r\n";

        /// <summary>
        /// Replaces every occurrence of oldValue, found with the given comparison; a null newValue
        /// removes them.
        /// </summary>
        public static string ReplaceString(this string str, string oldValue, string newValue, StringComparison comparison)
        {
            if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(oldValue))
                return str;

            var result = new StringBuilder();
            int previous = 0;
            int index = str.IndexOf(oldValue, comparison);
            while (index != -1)
            {
                result.Append(str, previous, index - previous).Append(newValue);
                previous = index + oldValue.Length;
                index = str.IndexOf(oldValue, previous, comparison);
            }
            return result.Append(str, previous, str.Length - previous).ToString();
        }

        /// <summary>
        /// The name without the characters a file name may not hold: "a:b?.ico" gives "ab.ico".
        /// </summary>
        public static string TrimIllegalCharsFromFileName(string fileName)
        {
            var result = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
                if (Array.IndexOf(System.IO.Path.GetInvalidFileNameChars(), c) < 0)
                    result.Append(c);
            return result.ToString();
        }

        /// <summary>
        /// Two upper-case hex digits per byte, no separators: { 0x0A, 0xFF } gives "0AFF".
        /// </summary>
        public static string ByteArrayToHexString(byte[] bytes)
        {
            var result = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                result.Append(b.ToString("X2"));
            return result.ToString();
        }
    }
}
