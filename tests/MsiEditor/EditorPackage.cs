using System.IO;
using System.Linq;
using Tests.MsiLayer;

namespace Tests.MsiEditor
{
    /// <summary>
    /// A small .msi for the editor's model, made by msibuild: features, a component, their link
    /// table, properties and the _Validation rows that tie them.
    /// </summary>
    static class EditorPackage
    {
        /// <summary>
        /// Tables are created before rows go into them. The _Validation rows make Feature and
        /// Component the key tables of FeatureComponents' two columns and mark Feature.Title as
        /// Formatted, which the editor's links depend on.
        /// </summary>
        static readonly string[] Sql =
        {
            "CREATE TABLE `Property` (`Property` CHAR(72) NOT NULL, `Value` LONGCHAR NOT NULL LOCALIZABLE PRIMARY KEY `Property`)",
            "INSERT INTO `Property` (`Property`, `Value`) VALUES ('ProductName', 'Demo')",
            "INSERT INTO `Property` (`Property`, `Value`) VALUES ('INSTALLLEVEL', '3')",
            "CREATE TABLE `Feature` (`Feature` CHAR(38) NOT NULL, `Feature_Parent` CHAR(38), `Title` CHAR(64) LOCALIZABLE, `Description` CHAR(255) LOCALIZABLE, `Display` SHORT, `Level` SHORT NOT NULL, `Directory_` CHAR(72), `Attributes` SHORT NOT NULL PRIMARY KEY `Feature`)",
            "INSERT INTO `Feature` (`Feature`, `Title`, `Level`, `Attributes`) VALUES ('Main', '[ProductName]', 1, 0)",
            "CREATE TABLE `Component` (`Component` CHAR(72) NOT NULL, `ComponentId` CHAR(38), `Directory_` CHAR(72) NOT NULL, `Attributes` SHORT NOT NULL, `Condition` CHAR(255), `KeyPath` CHAR(72) PRIMARY KEY `Component`)",
            "INSERT INTO `Component` (`Component`, `Directory_`, `Attributes`) VALUES ('Core', 'TARGETDIR', 0)",
            "CREATE TABLE `FeatureComponents` (`Feature_` CHAR(38) NOT NULL, `Component_` CHAR(72) NOT NULL PRIMARY KEY `Feature_`, `Component_`)",
            "INSERT INTO `FeatureComponents` (`Feature_`, `Component_`) VALUES ('Main', 'Core')",
            "CREATE TABLE `_Validation` (`Table` CHAR(32) NOT NULL, `Column` CHAR(32) NOT NULL, `Nullable` CHAR(4) NOT NULL, `MinValue` LONG, `MaxValue` LONG, `KeyTable` CHAR(255), `KeyColumn` SHORT, `Category` CHAR(32), `Set` CHAR(255), `Description` CHAR(255) PRIMARY KEY `Table`, `Column`)",
            "INSERT INTO `_Validation` (`Table`, `Column`, `Nullable`, `KeyTable`, `KeyColumn`) VALUES ('FeatureComponents', 'Feature_', 'N', 'Feature', 1)",
            "INSERT INTO `_Validation` (`Table`, `Column`, `Nullable`, `KeyTable`, `KeyColumn`) VALUES ('FeatureComponents', 'Component_', 'N', 'Component', 1)",
            "INSERT INTO `_Validation` (`Table`, `Column`, `Nullable`, `Category`) VALUES ('Feature', 'Title', 'Y', 'Formatted')",
        };

        /// <summary>
        /// The package, with these statements run after the standard ones.
        /// </summary>
        public static string Create(params string[] extraSql)
        {
            // Each package gets its own random folder, so tests never share a file. Tests also put
            // transforms, data files and modules beside the package there.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, "editor.msi");
            // Extra statements run after the standard ones, so they can insert into tables made
            // here. Each statement becomes one quoted " -q" argument, with a backslash before
            // every backtick.
            TestPackage.Run("msibuild", "\"" + path + "\"" + string.Concat(Sql.Concat(extraSql).Select(q => " -q \"" + q.Replace("`", "\\`") + "\"")));
            return path;
        }
    }
}
