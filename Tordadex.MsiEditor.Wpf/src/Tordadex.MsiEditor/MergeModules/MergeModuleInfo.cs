using System.Linq;
using MSILayer;
using Tordadex.MsiEditor.Exceptions;

namespace Tordadex.MsiEditor.MergeModules
{
    /// <summary>
    /// A merge module (.msm) to merge into a package: its signature, read from the module's
    /// ModuleSignature table, and the feature and directory it is merged under.
    /// </summary>
    public class MergeModuleInfo
    {
        /// <summary>
        /// Reads the module's signature; a file that is no merge module throws MsiException.
        /// </summary>
        public MergeModuleInfo(string filePath)
        {
            FilePath = filePath;
            var module = Facade.CreateFacade(filePath, true);
            if (module == null)
            {
                throw new MsiException(string.Format("'{0}' cannot be opened.", filePath));
            }

            using (module)
            {
                var signature = module.TablePersistent("ModuleSignature") ? module.Select("ModuleSignature").ToList().FirstOrDefault() : null;
                if (signature == null)
                {
                    throw new MsiException(string.Format("'{0}' is not a merge module.", filePath));
                }

                ModuleId = signature["ModuleID"].StringData;
                ModuleLanguage = (short)signature["Language"].IntegerData.GetValueOrDefault();
            }
        }

        public string FilePath { get; private set; }

        public string ModuleId { get; private set; }

        public short ModuleLanguage { get; private set; }

        public string Feature { get; set; }

        /// <summary>
        /// The Directory row the module's root directory goes under.
        /// </summary>
        public string Directory { get; set; }
    }

    /// <summary>
    /// Where the files of a merged module are kept: in a cabinet beside the package, or as plain
    /// files.
    /// </summary>
    public enum MergeModuleCompressionType
    {
        External,
        Uncompressed
    }
}
