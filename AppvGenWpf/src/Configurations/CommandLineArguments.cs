using System;
using System.IO;
using Tordadex.Sft.Configuration;

namespace AppvGenWpf.Configurations
{
    /// <summary>
    /// The command line, read once at the start:
    /// "App-V Generator.exe" [file.sft|file.osd|diff.xml] [/save] [/name &lt;package name&gt;] [/assetdir &lt;folder&gt;] [/test]
    /// or "App-V Generator.exe" /s2 (the snapshot wizard resumes after a reboot).
    /// Switches are not case-sensitive and may also start with '-'.
    /// </summary>
    public static class CommandLineArguments
    {
        /// <summary>The package, OSD or capture diff file to open at the start; null for none.</summary>
        public static string InputFile { get; private set; }

        /// <summary>/save: the opened input is saved under GeneralConfig.PathToExtract, then the program ends.</summary>
        public static bool SaveAfterLoad { get; private set; }

        /// <summary>/name: the package name that replaces the one read from the package.</summary>
        public static string PackageName { get; private set; }

        /// <summary>/assetdir: the asset folder that replaces the one read from the package.</summary>
        public static string AssetDir { get; private set; }

        /// <summary>/test: the program ends after a save, and the package library dumps what it parses.</summary>
        public static bool TestingMode { get; private set; }

        /// <summary>/s2: the snapshot wizard resumes at its second snapshot.</summary>
        public static bool ResumeSnapshot { get; private set; }

        /// <exception cref="CommnadLineArgumentsException">The command line is wrong; the message says why.</exception>
        public static void Fill(string[] args)
        {
            InputFile = null;
            PackageName = null;
            AssetDir = null;
            SaveAfterLoad = TestingMode = ResumeSnapshot = false;

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                // A path that starts with '/' (Mono) is a file when one is there.
                if (File.Exists(arg) || (!arg.StartsWith("/") && !arg.StartsWith("-")))
                {
                    if (InputFile != null)
                        throw new CommnadLineArgumentsException("Only one file can be opened: " + arg);
                    if (!File.Exists(arg))
                        throw new CommnadLineArgumentsException("The file does not exist: " + arg);
                    InputFile = Path.GetFullPath(arg);
                    continue;
                }
                switch (arg.Substring(1).ToLowerInvariant())
                {
                    case "save":
                        SaveAfterLoad = true;
                        break;
                    case "test":
                        TestingMode = true;
                        break;
                    case "s2":
                        ResumeSnapshot = true;
                        break;
                    case "name":
                        PackageName = Value(args, ref i);
                        break;
                    case "assetdir":
                        AssetDir = Value(args, ref i);
                        break;
                    default:
                        throw new CommnadLineArgumentsException("Unknown option: " + arg + Environment.NewLine + Usage);
                }
            }

            if (InputFile == null && (SaveAfterLoad || PackageName != null || AssetDir != null))
                throw new CommnadLineArgumentsException("/save, /name and /assetdir need a file to open." + Environment.NewLine + Usage);
            if (SaveAfterLoad && Path.GetExtension(InputFile).Equals(".osd", StringComparison.OrdinalIgnoreCase))
                throw new CommnadLineArgumentsException("/save needs a package (.sft) or a capture diff, not an OSD file." + Environment.NewLine + Usage);
            if (ResumeSnapshot && InputFile != null)
                throw new CommnadLineArgumentsException("/s2 takes no file." + Environment.NewLine + Usage);

            SftConfig.TestingMode = TestingMode;
        }

        private static string Value(string[] args, ref int i)
        {
            if (i + 1 >= args.Length || string.IsNullOrEmpty(args[i + 1]) || args[i + 1].StartsWith("/"))
                throw new CommnadLineArgumentsException(args[i] + " needs a value." + Environment.NewLine + Usage);
            return args[++i];
        }

        private const string Usage =
            "Usage: \"App-V Generator.exe\" [file.sft|file.osd|diff.xml] [/save] [/name <package name>] [/assetdir <folder>] [/test]" +
            "\n       \"App-V Generator.exe\" /s2";
    }

    /// <summary>
    /// A wrong command line; the message is shown to the user.
    /// </summary>
    public class CommnadLineArgumentsException : Exception
    {
        public CommnadLineArgumentsException(string message) : base(message)
        {
        }
    }
}
