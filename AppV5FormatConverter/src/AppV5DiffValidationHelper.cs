using System;
using System.Linq;
using System.Collections.Generic;
using Tordadex.Sft.DiffSettings;
using TRegKey = Tordadex.Sft.DiffSettings.RegKey;

namespace AppV5FormatConverter
{
    public class AppV5DiffValidationHelper
    {
        public static DiffFile ValidateRegistry(DiffFile current)
        {
            // The same instance is modified in place and returned, not a copy.
            DiffFile returnObj = current;

            // Only the subkeys of each root key are walked, so values stored directly on a root
            // key are never converted.
            foreach (var registryKey in returnObj.Registry.Keys)
            {
                ValidateRegKeys(registryKey.Keys);
            }

            return returnObj;
        }

        /// <summary>
        /// Walks the registry keys recursively and converts a lower-case drive letter
        /// at the start of a registry value to upper case.
        /// </summary>
        /// <param name="key"></param>
        private static void ValidateRegKeys(List<TRegKey> key)
        {
            string path;
            int driveIndex;
            char driveToConvert;
            char[] rawData;

            foreach (var registryKey in key)
            {
                if (registryKey.Values.Any())
                {
                    foreach (var regValue in registryKey.Values)
                    {
                        path = regValue.Value ?? string.Empty;
                        driveIndex = IsContainDrive(path);
                        // IsContainDrive also returns indexes above 1 for a drive after a
                        // non-alphanumeric character, but only a drive letter at the very start of
                        // the value is converted here.
                        if (driveIndex == 1)
                        {
                            // The returned index points at the colon; stepping back one gives the
                            // drive letter itself, position 0.
                            driveIndex--;
                            driveToConvert = path[driveIndex];
                            if (char.IsLower(driveToConvert))
                            {
                                rawData = path.ToCharArray();
                                rawData[driveIndex] = char.ToUpper(driveToConvert);
                                path = new string(rawData);
                                regValue.Value = path;
                            }
                        }
                    }
                }

                // Recursion depth grows with the nesting depth of the registry tree.
                if (registryKey.Keys.Any())
                {
                    ValidateRegKeys(registryKey.Keys);
                }
            }
        }

        /// <summary>
        /// This function will find and drive lpart in path and returns index of driveletter to fix.
        /// </summary>
        /// <param name="path">original path</param>
        /// <returns>Index of driveletter to fix in path and -1 if it does not exist</returns>
        private static int IsContainDrive(string path)
        {
            // For "c:\Temp" the separator is found at 1, so the letter is path[0]; a separator at
            // 0 has no letter before it.
            int driveIndex = path.IndexOf(":\\");
            if (driveIndex <= 0)
                return -1;
            else
                if (driveIndex == 1 && char.IsLetter(path[0]))
                    return 1;
                else
                    if (driveIndex > 1 && !char.IsLetterOrDigit(path[driveIndex - 2]))
                        return driveIndex;
                    else
                        return -1;
        }
    }
}
