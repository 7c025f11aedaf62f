using System.Globalization;
using System.Resources;

namespace Tordadex.MsiEditor.Wpf.Properties
{
    /// <summary>
    /// The texts of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager ResourceManager = new ResourceManager("Tordadex.MsiEditor.Wpf.Properties.Resources", typeof(Resources).Assembly);

        internal static string ErrorOnSaveMsi
        {
            get { return ResourceManager.GetString("ErrorOnSaveMsi", CultureInfo.CurrentUICulture); }
        }

        internal static string MessageTitleError
        {
            get { return ResourceManager.GetString("MessageTitleError", CultureInfo.CurrentUICulture); }
        }
    }
}
