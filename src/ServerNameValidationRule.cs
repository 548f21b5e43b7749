/*
 * WPF validation rule that rejects any value whose text contains a space. A null value passes as
 * valid.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Welletec.Pilot.Converter
{
    class ServerNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value != null && value.ToString().Contains(" "))
            {
                return new ValidationResult(false, "Строка подключения не должна содержать пробелов");
            }
            return ValidationResult.ValidResult;
        }
    }
}
