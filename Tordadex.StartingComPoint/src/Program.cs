namespace Tordadex.StartingComPoint
{
    using Tordadex.MsiEditor.Utils;
    using System;

    internal class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                // With no arguments, args[0] throws, and the catch below turns that into exit code
                // 1.
                string str = args[0];
                char[] separator = new char[] { ';' };
                string[] strArray = str.Split(separator);
                // Split always returns at least one element, so an empty argument still passes as
                // one empty string.
                if (strArray.Length > 0)
                {
                    ShortcutMain shortcutMain = new ShortcutMain();
                    shortcutMain.BuildShortcuts(strArray);
                    shortcutMain.Serialize();
                }
            }
            catch (Exception)
            {
                // Any failure in parsing, building or serializing exits with code 1; success
                // returns with code 0.
                Environment.Exit(1);
            }
        }

    }
}
