/*
 * Validates a database name entered through WPF binding. It fails on the first character that is
 * invalid in a file name, then on any space, and otherwise passes, including when the value is
 * null.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace Welletec.Pilot.Converter
{
    public class BaseNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if(value != null)
            {
                var invalidFileNameChars = Path.GetInvalidFileNameChars();
                var str = value.ToString();
                // The filter is lazy and the loop returns on its first element, so only the first
                // offending character, in GetInvalidFileNameChars order, is reported. For example,
                // "a b" has no invalid file-name character and fails the space check.
                var charsIn = invalidFileNameChars.Where(a => str.Contains(a));
                foreach (var ch in charsIn)
                {
                    return new ValidationResult(false, string.Format("Имя базы данных не должно содержать символ {0}", ch));
                }

                if (str.Contains(' '))
                {
                    return new ValidationResult(false, string.Format("Имя базы данных не должно содержать пробелов"));
                }
            }
            return ValidationResult.ValidResult;
        }
    }
}
