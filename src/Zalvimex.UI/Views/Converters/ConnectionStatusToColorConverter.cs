/*
 * Maps a bool connection flag to a brush, with true giving dark green and false dark red. Any
 * non-bool value, including null, is returned unchanged, and converting back throws
 * NotSupportedException.
 */
using System.Globalization;
using System;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace Zalvimex.Views.Converters
{
    public class ConnectionStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not bool b)
                return value;
            if (!b)
                return new SolidColorBrush(Colors.DarkRed);
            else
                return new SolidColorBrush(Colors.DarkGreen);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
