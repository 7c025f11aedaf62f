/*
 * Accepts a schema number only if it parses as a short and appears in
 * SchemaStorage.AvailableSchemas. Null, unparseable and unknown values all fail with the same
 * translated message.
 */
using System;
using System.Linq;
using System.Windows.Controls;


namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	/// <summary>
	/// Validation rule used for Schema value
	/// </summary>
	public class SchemaValidationRule : ValidationRule
	{
		#region Public implementation
		public override System.Windows.Controls.ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
		{
		    short schemaValue;
			if ((value == null) || !short.TryParse(value.ToString(), out schemaValue))
			{
				return new ValidationResult(false, TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("SchemaDoesNotExist"));
			}

			// All(x != value) is true when no available schema matches, and also when the list is
			// empty, so an empty list rejects every value.
			if (Tordadex.MsiEditor.Schema.TableBase.SchemaStorage.AvailableSchemas.All(x => (x != schemaValue)))
			{
				return new ValidationResult(false, TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("SchemaDoesNotExist"));
			}

			return new ValidationResult(true, null);
		}
		#endregion
	}
}
