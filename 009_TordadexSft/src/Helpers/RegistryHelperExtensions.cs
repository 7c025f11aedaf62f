using System;

namespace Tordadex.Sft.Helpers
{
    /// <summary>
    /// RegistryHelper members that the package library calls (RegistryHelper.cs holds the editor's).
    /// </summary>
    public static class RegistryHelperExtensions
    {
        extension(RegistryHelper)
        {
            /// <summary>
            /// The virtual registry root of a hive named in a capture diff: HKEY_LOCAL_MACHINE gives
            /// MACHINE, HKEY_CURRENT_USER USER, HKEY_USERS USERS; other names stay as they are.
            /// </summary>
            public static string GetRegisterKeyName(string path)
            {
                string hive = path.Split('\\')[0];
                if (hive.Equals("HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase))
                    return "MACHINE";
                if (hive.Equals("HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
                    return "USER";
                if (hive.Equals("HKEY_USERS", StringComparison.OrdinalIgnoreCase))
                    return "USERS";
                return hive;
            }
        }
    }
}
