using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralvitra.Converters
{
    /// <summary>
    /// IsVisible from a reference: visible while the value is null (a hint or placeholder). With
    /// ConverterParameter=Not the result is reversed, visible only when the value is set.
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visible = value == null;
            if (IsNot(parameter))
                visible = !visible;
            return visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static bool IsNot(object parameter)
        {
            return parameter is string text && string.Equals(text.Trim(), "Not", StringComparison.OrdinalIgnoreCase);
        }
    }
}
