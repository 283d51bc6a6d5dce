/*
 * Returns null for an empty string or any non-string value, so a binding sees null instead of an
 * empty string. A non-empty string like "abc" passes through unchanged, and converting back
 * returns the value as is.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace Zalvimex.Views.Converters
{
    public class NullIfEmptyStringConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not string stringValue || string.IsNullOrEmpty(stringValue))
            {
                return null;
            }
            return stringValue;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
