using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Tordadex.MsiEditor.FileOperations
{
    /// <summary>
    /// A registry value that a COM file of an import writes when it registers itself, as a row of
    /// the Registry table: Root (0 HKCR, 1 HKCU, 2 HKLM), Key, Name and Value, the file's path
    /// given as [#File]. Extract lets the file register (DllRegisterServer) into a scratch key
    /// that stands in for the hives (Windows only).
    /// </summary>
    public class ExtractedRegistryInformation
    {
        private static readonly UIntPtr[] Hives = { new UIntPtr(0x80000000u), new UIntPtr(0x80000001u), new UIntPtr(0x80000002u) };

        private delegate int DllRegisterServer();

        public FileInfoContainer File { get; private set; }

        public int Root { get; private set; }

        public string Key { get; private set; }

        public string Name { get; private set; }

        public string Value { get; private set; }

        /// <summary>
        /// The values the file registers; none when it has no DllRegisterServer or cannot be
        /// loaded by this process.
        /// </summary>
        public static List<ExtractedRegistryInformation> Extract(FileInfoContainer file)
        {
            var values = new List<ExtractedRegistryInformation>();
            string scratchPath = @"Software\Tordadex\MsiEditor\ComCapture\" + Guid.NewGuid().ToString("N");
            var library = LoadLibrary(file.SourcePath);
            var register = library == IntPtr.Zero ? IntPtr.Zero : GetProcAddress(library, "DllRegisterServer");
            if (register == IntPtr.Zero)
            {
                FreeLibrary(library);
                return values;
            }

            var scratch = Enumerable.Range(0, Hives.Length).Select(root => Registry.CurrentUser.CreateSubKey(scratchPath + "\\" + root)).ToArray();
            try
            {
                for (int root = 0; root < Hives.Length; root++)
                {
                    RegOverridePredefKey(Hives[root], scratch[root].Handle.DangerousGetHandle());
                }

                ((DllRegisterServer)Marshal.GetDelegateForFunctionPointer(register, typeof(DllRegisterServer)))();
            }
            finally
            {
                foreach (var hive in Hives)
                {
                    RegOverridePredefKey(hive, IntPtr.Zero);
                }

                FreeLibrary(library);
            }

            for (int root = 0; root < Hives.Length; root++)
            {
                Collect(file, root, scratch[root], string.Empty, values);
                scratch[root].Close();
            }

            Registry.CurrentUser.DeleteSubKeyTree(scratchPath);
            return values;
        }

        private static void Collect(FileInfoContainer file, int root, RegistryKey key, string path, List<ExtractedRegistryInformation> values)
        {
            foreach (var name in key.GetValueNames())
            {
                values.Add(new ExtractedRegistryInformation { File = file, Root = root, Key = path, Name = name.Length == 0 ? null : name, Value = Format(file, key, name) });
            }

            foreach (var subKeyName in key.GetSubKeyNames())
            {
                using (var subKey = key.OpenSubKey(subKeyName))
                {
                    Collect(file, root, subKey, path.Length == 0 ? subKeyName : path + "\\" + subKeyName, values);
                }
            }
        }

        /// <summary>
        /// A value as the Registry table writes it: #n for a DWORD, #x and hex for binary, #% for an
        /// expandable string, [~] between the strings of a multi-string.
        /// </summary>
        private static string Format(FileInfoContainer file, RegistryKey key, string name)
        {
            var value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            switch (key.GetValueKind(name))
            {
                case RegistryValueKind.DWord:
                    return "#" + (int)value;
                case RegistryValueKind.Binary:
                    return "#x" + BitConverter.ToString((byte[])value).Replace("-", string.Empty);
                case RegistryValueKind.ExpandString:
                    return "#%" + InPackage(file, (string)value);
                case RegistryValueKind.MultiString:
                    return "[~]" + string.Join("[~]", (string[])value) + "[~]";
                default:
                    return InPackage(file, Convert.ToString(value));
            }
        }

        /// <summary>
        /// The text with the file's path as [#File] and its folder as [Directory].
        /// </summary>
        private static string InPackage(FileInfoContainer file, string text)
        {
            string folder = Path.GetDirectoryName(file.SourcePath);
            return text.Replace(file.SourcePath, "[#" + file.KeyName + "]").Replace(folder + "\\", "[" + file.DirectoryKey + "]").Replace(folder, "[" + file.DirectoryKey + "]");
        }

        [DllImport("advapi32.dll")]
        private static extern int RegOverridePredefKey(UIntPtr key, IntPtr newKey);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr module);
    }
}
