/*
 * Shows an element only when its bound text has non-whitespace content. Null, non-string, empty or
 * blank values collapse it, so an empty error text hides its box. Converting back always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace Welletec.Pilot.Converter.Converters
{
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return string.IsNullOrWhiteSpace(value as string) ? Visibility.Collapsed : Visibility.Visible;
    }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

}
}
