using System;
using System.Diagnostics;
using System.IO;
using AppvGenWpf.Configurations;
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
            public void SavePathToExtract(string path)
            {
                GeneralConfig.PathToExtract = path;
                GeneralConfig.Save();
            }

            public string PathToExtract()
            {
                return GeneralConfig.PathToExtract;
            }
        }
    }
}
