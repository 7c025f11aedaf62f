/*
 * Treats two merge module entries as the same when both ModuleId and ModuleLanguage match, hashing
 * those same fields; AddMergeModules uses it to report an already listed module instead of adding
 * it.
 */
using System;
using System.Collections.Generic;
using Tordadex.MsiEditor.MergeModules;


namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportMergeModule
{
    public class MergeModuleComparer : IEqualityComparer<MergeModuleInfo>
    {
        #region IEqualityComparer<MsmInfo> Members

        public bool Equals(MergeModuleInfo x, MergeModuleInfo y)
        {
            // Both fields must match, so one module id in two languages counts as two separate
            // modules.
            return x.ModuleId.Equals(y.ModuleId) && x.ModuleLanguage.Equals(y.ModuleLanguage);
        }

        public int GetHashCode(MergeModuleInfo obj)
        {
            // The hash comes from the same fields compared in Equals.
            return unchecked((obj.ModuleId.GetHashCode() * 397) ^ obj.ModuleLanguage.GetHashCode());
        }

        #endregion
    }
}
