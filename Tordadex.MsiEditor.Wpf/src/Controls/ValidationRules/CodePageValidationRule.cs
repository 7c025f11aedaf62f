/*
 * Accepts a value only when its string form parses as an integer that matches the Code of an entry
 * in TableBase.SchemaStorage.CodePages.
 */
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using Tordadex.MsiEditor.Schema;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{

    public class CodePageValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int codePage;

            // A null or non-numeric value gets the same translated CodePageDoesNotExist message as
            // an unknown code page.
            if (value == null || !int.TryParse(value.ToString(), out codePage))
                return new ValidationResult(false, ResxTranslationProvider.TranslateFromResource("CodePageDoesNotExist"));

            // If the code page list is empty, All returns true, so every value is rejected.
            if (TableBase.SchemaStorage.CodePages.All(x => x.Code != codePage))
                return new ValidationResult(false, ResxTranslationProvider.TranslateFromResource("CodePageDoesNotExist"));

            return new ValidationResult(true, null);
        }
    }
}
