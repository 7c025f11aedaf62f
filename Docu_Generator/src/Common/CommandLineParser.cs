using Docu_Generator.Common.Configuration;
using Docu_Generator.Common.Exceptions;

namespace Docu_Generator.Common
{
    /// <summary>
    /// Reads the command line into SessionConfiguration. The switches are case-insensitive.
    /// </summary>
    public static class CommandLineParser
    {
        private const string Usage = "Usage: \"Docu Generator.exe\" [/record [/nonekey] [/quietdelete] [/autoclose <file>]] [/convert <file.dscn>]";

        public static void Parse(string[] args)
        {
            var session = SessionConfiguration.Instance;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "/record":
                        session.RecordNewScenarion = true;
                        break;
                    case "/nonekey":
                        session.NoneKey = true;
                        break;
                    case "/quietdelete":
                        session.IsDeleteScreenshotQuite = true;
                        break;
                    case "/convert":
                        session.FileToConvert = ValueOf(args, ++i);
                        break;
                    case "/autoclose":
                        session.AutoCloseFilePath = ValueOf(args, ++i);
                        break;
                    default:
                        throw new CommnadLineArgumentsException("Unknown argument: " + args[i] + "\n" + Usage);
                }
            }
        }

        private static string ValueOf(string[] args, int index)
        {
            if (index >= args.Length)
            {
                throw new CommnadLineArgumentsException(args[index - 1] + " needs a file path\n" + Usage);
            }

            return args[index];
        }
    }
}
