using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace Tests.AppvGen
{
    /// <summary>
    /// The settings as two starts of the program see them: each start is a domain of its own with
    /// the program's config file, and the per-user file in a folder of the test's own (Mono takes
    /// the local application data folder from XDG_DATA_HOME).
    /// </summary>
    public class GeneralConfigTests
    {
        [Fact]
        public void APathSavedByOneStartIsReadByTheNext()
        {
            var folder = Path.Combine(Path.GetTempPath(), "AppvGenConfig" + Process.GetCurrentProcess().Id);
            var extract = Directory.CreateDirectory(Path.Combine(folder, "Extract")).FullName;
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            try
            {
                InStart(settings => settings.SavePathToExtract(extract));
                string read = null;
                InStart(settings => read = settings.PathToExtract());

                Assert.Equal(extract, read);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                Directory.Delete(folder, true);
            }
        }

        private static void InStart(Action<Settings> run)
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var domain = AppDomain.CreateDomain("App-V Generator", null, new AppDomainSetup
            {
                ApplicationBase = bin,
                ConfigurationFile = Path.Combine(bin, "App-V Generator.exe.config")
            });
            try
            {
                run((Settings)domain.CreateInstanceAndUnwrap(typeof(Settings).Assembly.FullName, typeof(Settings).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public class Settings : MarshalByRefObject
        {
            // The MSI editor compiles a GeneralConfig of the same name for the App-V Generator's licensing classes, so
            // the program's is taken from its own assembly.
            private static readonly Type GeneralConfig =
                typeof(AppvGenWpf.Configurations.CommandLineArguments).Assembly.GetType("AppvGenWpf.Configurations.GeneralConfig");

            public void SavePathToExtract(string path)
            {
                GeneralConfig.GetProperty("PathToExtract").SetValue(null, path);
                GeneralConfig.GetMethod("Save", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
            }

            public string PathToExtract()
            {
                return (string)GeneralConfig.GetProperty("PathToExtract").GetValue(null);
            }
        }
    }
}
