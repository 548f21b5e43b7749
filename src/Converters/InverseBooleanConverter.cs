/*
 * WPF converter that negates a bool in both directions; here it disables the connection group
 * during conversion. It throws when the target type is not bool and expects a non-null bool value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.Converter.Converters
{
    class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            return !(bool)value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            return !(bool)value;
        }
    }
}
