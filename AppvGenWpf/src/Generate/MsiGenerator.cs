using System;
using System.Collections.Generic;
using System.IO;
using MSILayer;
using Tordadex.Sft.Process;

namespace AppvGenWpf.Generate
{
    /// <summary>
    /// Writes "&lt;package&gt;.msi" beside the saved package: a copy of the template whose tables list
    /// the .sft, the manifest, the .osd files and the icons, so that installing it copies them into
    /// [ProgramFilesFolder]&lt;package&gt;. The files are not compressed into the .msi: it installs them
    /// from the folder it stands in, where the save wrote them.
    /// </summary>
    public class MsiGenerator
    {
        private readonly SftGenerator sftGen;
        private readonly OsdGenerator osdGen;
        private readonly string template;

        public MsiGenerator(SftGenerator sftGen, OsdGenerator osdGen, string template)
        {
            this.sftGen = sftGen;
            this.osdGen = osdGen;
            this.template = template;
        }

        /// <summary>
        /// Folder of the package's files, where the .msi is written; empty means the current directory.
        /// </summary>
        public string ParentFolder { get; set; }

        public string MsiFileName
        {
            get { return Path.Combine(ParentFolder ?? string.Empty, osdGen.PackageName + ".msi"); }
        }

        public void Generate()
        {
            File.Copy(template, MsiFileName, true);
            using (var facade = Facade.CreateFacade(MsiFileName))
            {
                if (facade == null)
                    throw new FileLoadException("The MSI template cannot be opened.", MsiFileName);

                const string property = "INSERT INTO `Property` (`Property`, `Value`) VALUES (?, ?)";
                Execute(facade, property, "ProductName", osdGen.PackageName);
                Execute(facade, property, "ProductCode", NewGuid());
                Execute(facade, property, "UpgradeCode", sftGen.SftFile.GetSection<INDX>().PackageID.ToString("B").ToUpper());
                const string directory = "INSERT INTO `Directory` (`Directory`, `Directory_Parent`, `DefaultDir`) VALUES (?, ?, ?)";
                Execute(facade, directory, "INSTALLDIR", "ProgramFilesFolder", "PACKAGE|" + osdGen.PackageName + ":.");
                Execute(facade, directory, "ICONS", "INSTALLDIR", "ICONS|" + osdGen.IconDirectory);

                // osdGen lists the icons as "<package> Icons\x.ico".
                var files = new List<string> { sftGen.SftFileName };
                files.AddRange(osdGen.FileNames);
                for (int n = 1; n <= files.Count; n++)
                {
                    string name = files[n - 1];
                    string key = "F" + n, component = "C" + n;
                    Execute(facade, "INSERT INTO `Component` (`Component`, `ComponentId`, `Directory_`, `Attributes`, `KeyPath`) VALUES (?, ?, ?, 0, ?)",
                        component, NewGuid(), string.Equals(Path.GetDirectoryName(name), osdGen.IconDirectory, StringComparison.OrdinalIgnoreCase) ? "ICONS" : "INSTALLDIR", key);
                    Execute(facade, "INSERT INTO `FeatureComponents` (`Feature_`, `Component_`) VALUES ('Complete', ?)", component);
                    string extension = Path.GetExtension(name);
                    Execute(facade, "INSERT INTO `File` (`File`, `Component_`, `FileName`, `FileSize`, `Attributes`, `Sequence`) VALUES (?, ?, ?, ?, 0, ?)",
                        key, component, key + extension.Substring(0, Math.Min(4, extension.Length)).ToUpper() + "|" + Path.GetFileName(name),
                        (int)new FileInfo(Path.Combine(ParentFolder ?? string.Empty, name)).Length, n);
                }
                Execute(facade, "INSERT INTO `Media` (`DiskId`, `LastSequence`) VALUES (1, ?)", files.Count);

                // Every .msi gets a package code of its own.
                IntPtr summary;
                var time = new FILETIME();
                var err = MSIAPI.MsiGetSummaryInformation(facade.Handle, null, 1, out summary);
                if (err == MSIERROR.ERROR_SUCCESS)
                {
                    err = MSIAPI.MsiSummaryInfoSetProperty(summary, StandardSummaryProperty.PID_REVNUMBER, PropertyDataTypes.VT_LPSTR, 0, ref time, NewGuid());
                    if (err == MSIERROR.ERROR_SUCCESS)
                        err = MSIAPI.MsiSummaryInfoPersist(summary);
                    MSIAPI.MsiCloseHandle(summary);
                }
                if (err != MSIERROR.ERROR_SUCCESS)
                    throw new InvalidOperationException("Summary information: " + err);
            }
        }

        private static string NewGuid()
        {
            return Guid.NewGuid().ToString("B").ToUpper();
        }

        /// <summary>
        /// Runs one SQL statement whose ? markers take the values in order (int or string).
        /// </summary>
        private static void Execute(Facade facade, string sql, params object[] values)
        {
            IntPtr view;
            IntPtr record = MSIAPI.MsiCreateRecord((uint)values.Length);
            for (uint i = 0; i < values.Length; i++)
            {
                if (values[i] is int)
                    MSIAPI.MsiRecordSetInteger(record, i + 1, (int)values[i]);
                else
                    MSIAPI.MsiRecordSetString(record, i + 1, (string)values[i]);
            }
            var err = MSIAPI.MsiDatabaseOpenView(facade.Handle, sql, out view);
            if (err == MSIERROR.ERROR_SUCCESS)
            {
                err = MSIAPI.MsiViewExecute(view, record);
                MSIAPI.MsiViewClose(view);
                MSIAPI.MsiCloseHandle(view);
            }
            MSIAPI.MsiCloseHandle(record);
            if (err != MSIERROR.ERROR_SUCCESS)
                throw new InvalidOperationException(sql + ": " + err);
        }
    }
}
