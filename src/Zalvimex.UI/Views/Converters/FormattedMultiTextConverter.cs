/*
 * Formats multi-binding text, using the first value as the format string and the rest as its
 * arguments, so "{0} of {1}" with 3 and 5 yields "3 of 5". Otherwise it returns null.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvimex.Views.Converters
{
    public class FormattedMultiTextConverter : IMultiValueConverter
    {
        public object? Convert(IList<object?> value, Type typeTarget,
            object? param, System.Globalization.CultureInfo culture)
        {
            if (value.Count > 1 && value[0] is string format)
            {
                object[] args = [.. value.Skip(1)];
                return string.Format(format, args);
            }
            return null;
        }
    }
}
