/*
 * Upper-cases the first character of a non-empty string under the current culture, so "ready"
 * becomes "Ready". Any other value passes through unchanged, and converting back returns the value
 * as is.
 */
using System.Globalization;
using System;
using Avalonia.Data.Converters;

namespace Zalvimex.Views.Converters
{
    public class CapitalizeFirstLetterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string s && s.Length > 0)
            {
                return char.ToUpper(s[0]) + s[1..];
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value;
    }
}
