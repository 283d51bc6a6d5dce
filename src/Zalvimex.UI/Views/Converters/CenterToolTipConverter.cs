using System.Globalization;
using System;
using System.Linq;
using Avalonia;
using Avalonia.Data.Converters;

namespace Zalvimex.Views.Converters
{
    public class CenterToolTipConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns the horizontal offset that centres a tooltip over its control, or NaN while
        /// either width is missing or not a double.
        /// </summary>
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] = control width
            // values[1] = tooltip width
            if (values.Count < 2 || values.Any(v => v == AvaloniaProperty.UnsetValue || v is not double))
            {
                return double.NaN;
            }

            double controlWidth = (double)values[0];
            double tooltipWidth = (double)values[1];

            // Centering formula: half of the control width - half of the tooltip width
            return (controlWidth / 2) - (tooltipWidth / 2);
        }
    }
}
