/*
 * Exposes the schema's code pages as a list that is built on first read by copying
 * TableBase.SchemaStorage.CodePages. After that the same list is returned, even if it was left
 * empty because the schema was not loaded yet, so later schema changes do not show up in it.
 */
using System.Collections.Generic;
using Tordadex.MsiEditor.Schema;

namespace Tordadex.MsiEditor.Wpf.Helpers
{
    public static class CodePagesHelper
    {
        private static List<CodePage> codePages;

        public static List<CodePage> CodePages
        {
            get
            {
                if (codePages != null)
                {
                    return codePages;
                }
                codePages = new List<CodePage>();

                if (TableBase.SchemaStorage != null && TableBase.SchemaStorage.CodePages != null)
                {
                    codePages.AddRange(TableBase.SchemaStorage.CodePages);
                }

                return codePages;
            }
        }
    }
}
