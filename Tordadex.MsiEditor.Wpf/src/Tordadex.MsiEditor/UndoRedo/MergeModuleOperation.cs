using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tordadex.MsiEditor.Exceptions;
using Tordadex.MsiEditor.MergeModules;

namespace Tordadex.MsiEditor.UndoRedo
{
    /// <summary>
    /// Merges merge modules into the package, each under its feature and directory, with Windows
    /// Installer's merge tool (MsmApply.Apply: mergemod.dll through COM, so on Windows
    /// only). Execute merges into a copy of the package, which then replaces the package the
    /// model works on; Undo puts back the package as it was before, Do the merged one.
    /// </summary>
    public class MergeModuleOperation : BaseUndoRedo
    {
        private readonly Msi msi;

        private readonly List<MergeModuleInfo> mergeModules;

        private string before;

        private string merged;

        public MergeModuleOperation(Msi msi, List<MergeModuleInfo> mergeModules)
            : base(OperationType.ReplaceMsiFile, string.Join(", ", mergeModules.Select(module => Path.GetFileName(module.FilePath))))
        {
            this.msi = msi;
            this.mergeModules = mergeModules;
            Description = string.Join(", ", mergeModules.Select(module => module.ModuleId));
        }

        /// <summary>
        /// Merges the modules; a module that cannot be merged throws MsiException, and the
        /// package stays as it was.
        /// </summary>
        public void Execute()
        {
            before = msi.CopyWorkFile();
            merged = msi.CopyWorkFile();
            foreach (var module in mergeModules)
            {
                var result = MsmApply.MsmApply.Apply(merged, module.FilePath, module.Feature, module.Directory);
                if (result != MsmApply.MsmApplyResult.Ok && result != MsmApply.MsmApplyResult.OkWithWarnings)
                {
                    throw new MsiException(string.Format("'{0}' cannot be merged: {1}.", module.FilePath, result));
                }
            }

            msi.ReplaceWorkFile(merged);
        }

        public override void Do()
        {
            msi.ReplaceWorkFile(merged);
        }

        public override void Undo()
        {
            msi.ReplaceWorkFile(before);
        }
    }
}
