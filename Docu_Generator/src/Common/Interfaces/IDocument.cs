using System;
using System.Collections.Generic;
using Docu_Generator.Common.Model;

namespace Docu_Generator.Common.Interfaces
{
    /// <summary>
    /// A Word or HTML document made from a template, which the scenario is written into. The
    /// screenshots go into the first table row whose cells are all empty, else in place of the
    /// paragraph that holds the ScrMark text, else at the end.
    /// </summary>
    public interface IDocument : IDisposable
    {
        /// <summary>
        /// Finds the table row that the screenshots fill; false when there is none.
        /// </summary>
        bool GetTable(ref TableInsertPosition position);

        bool ContainsText(string text);

        /// <summary>
        /// True for a read-only template file, or a Word template whose editing is restricted.
        /// </summary>
        bool IsWriteProtected();

        /// <summary>
        /// Writes each screenshot with its text lines where the template marks them.
        /// </summary>
        void InsertScreenshots(IList<ScreenshotItem> screenshots);

        void Save(string path);
    }
}
