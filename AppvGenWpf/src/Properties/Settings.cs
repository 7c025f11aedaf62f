using System.Configuration;

namespace AppvGenWpf.Properties
{
    /// <summary>
    /// The per-user window size that the start restores (kept in the user's user.config).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double Heigth
        {
            get { return (double)this["Heigth"]; }
            set { this["Heigth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double Width
        {
            get { return (double)this["Width"]; }
            set { this["Width"] = value; }
        }
    }
}
