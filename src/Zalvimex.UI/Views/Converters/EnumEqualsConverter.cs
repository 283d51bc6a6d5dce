using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace Zalvimex.Views.Converters
{
    /// <summary>
    /// One-way converter that compares an enum value with an enum member name given as parameter.
    /// </summary>
    public class EnumEqualsConverter : IValueConverter
    {
        /// <summary>Converter that returns true if value equals the parameter string.</summary>
        public static readonly EnumEqualsConverter Instance = new();

        /// <summary>Inverted converter (NOT).</summary>
        public static readonly EnumEqualsConverter NotEqual = new() { Negate = true };

        /// <summary>If true, converts to the boolean negation.</summary>
        public bool Negate { get; init; }

        /// <summary>
        /// Compares by enum member name with ordinal, case-sensitive matching, so the parameter
        /// must spell the member exactly.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // A null value, a non-enum value or a non-string parameter counts as not equal, so
            // NotEqual returns true for them.
            bool eq = value is Enum && parameter is string s && string.Equals(value.ToString(), s, StringComparison.Ordinal);
            // XOR with Negate: Instance returns eq, NotEqual returns !eq.
            return eq != Negate;
        }

        /// <summary>Not supported (binding is OneWay).</summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
