using System.Collections.Generic;

namespace Docu_Generator.Common
{
    /// <summary>
    /// The Word and the HTML templates used last, each kind in its own list (RecentWordTemplates.txt,
    /// RecentHtmlTemplates.txt) kept as RecentFilesManager keeps the scenarios.
    /// </summary>
    public static class RecentTemplateManager
    {
        public static List<string> GetRecentFiles(bool isHtml)
        {
            return RecentFilesManager.GetRecentFiles(ListName(isHtml));
        }

        public static void Add(string path, bool isHtml)
        {
            RecentFilesManager.Add(ListName(isHtml), path);
        }

        private static string ListName(bool isHtml)
        {
            return isHtml ? "RecentHtmlTemplates.txt" : "RecentWordTemplates.txt";
        }
    }
}
