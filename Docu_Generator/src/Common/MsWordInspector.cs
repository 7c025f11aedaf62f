using Microsoft.Win32;

namespace Docu_Generator.Common
{
    /// <summary>
    /// Tells whether Microsoft Word is installed (its automation class is registered); the save
    /// dialog then offers Word output first, else HTML.
    /// </summary>
    public class MsWordInspector
    {
        private static readonly MsWordInspector instance = new MsWordInspector();

        private MsWordInspector()
        {
            using (var key = Registry.ClassesRoot.OpenSubKey("Word.Application"))
            {
                this.IsAvailable = key != null;
            }
        }

        public static MsWordInspector Instance
        {
            get { return instance; }
        }

        public bool IsAvailable { get; private set; }
    }
}
