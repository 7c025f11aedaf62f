using System.IO;
using System.Linq;
using Tests.MsiLayer;
using Tordadex.MsiEditor;
using Tordadex.MsiEditor.Exceptions;
using Tordadex.MsiEditor.MergeModules;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportMergeModule;
using TranslationByMarkupExtension;
using Xunit;

namespace Tests.MsiEditor
{
    public class MergeModuleTests
    {
        /// <summary>
        /// A merge module of the id and language, made by msibuild.
        /// </summary>
        private static string Module(string id, int language)
        {
            // The package is made only for its fresh folder. The name joins id and language, so
            // each pair gets its own file.
            var path = Path.Combine(Path.GetDirectoryName(EditorPackage.Create()), id + language + ".msm");
            // ModuleSignature is keyed by ModuleID and Language, which MergeModuleInfo reads back.
            TestPackage.Run("msibuild", "\"" + path + "\" -q \"CREATE TABLE \\`ModuleSignature\\` (\\`ModuleID\\` CHAR(72) NOT NULL, \\`Language\\` SHORT NOT NULL, \\`Version\\` CHAR(32) NOT NULL PRIMARY KEY \\`ModuleID\\`, \\`Language\\`)\"" +
                                " -q \"INSERT INTO \\`ModuleSignature\\` (\\`ModuleID\\`, \\`Language\\`, \\`Version\\`) VALUES ('" + id + "', " + language + ", '1.0')\"");
            return path;
        }

        [Fact]
        public void ListsModulesByTheirSignatureOnceForEachLanguage()
        {
            using (var msi = new Msi(EditorPackage.Create()))
            {
                var context = new ImportMergeModuleContext(msi, "TARGETDIR", "Main", MergeModuleCompressionType.External);
                var english = new MergeModuleInfo(Module("Runtime.1A2B", 1033));
                Assert.Equal(new object[] { "Runtime.1A2B", (short)1033 }, new object[] { english.ModuleId, english.ModuleLanguage });

                // The same id and language twice is refused with one error. The first one is kept,
                // and the list keeps the order added.
                var errors = context.AddMergeModules(new[] { english, new MergeModuleInfo(Module("Runtime.1A2B", 1031)), new MergeModuleInfo(Module("Runtime.1A2B", 1033)) });
                Assert.Equal(new short[] { 1033, 1031 }, context.MergeModules.Select(m => m.ModuleLanguage));
                Assert.Single(errors);
                Assert.True(context.CanInportMergeModules);
                // A package without a ModuleSignature table is not a module.
                Assert.Throws<MsiException>(() => new MergeModuleInfo(EditorPackage.Create()));
            }
        }

        [Fact]
        public void TheWizardsTitleAndStepShipInTheEditorsTranslations()
        {
            // The strings come from resources in the editor's own assembly.
            var translations = new ResxTranslationProvider("Tordadex.MsiEditor.Wpf.Resources.Translations", typeof(Msi).Assembly);
            Assert.Equal("Import merge modules", translations.Translate("WizardMergeModuleTitle"));
            Assert.Equal("Merge modules", translations.Translate("MergeModulesStep"));
        }
    }
}
