using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralvitra.Converters
{
    /// <summary>
    /// Shows a date as text: the ConverterParameter is the format when given, otherwise the
    /// culture's short date. Null gives an empty string.
    /// </summary>
    public class DateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var format = parameter as string;
            if (string.IsNullOrEmpty(format))
                format = "d";

            switch (value)
            {
                case DateTime date:
                    return date.ToString(format, culture);
                case DateTimeOffset dateOffset:
                    return dateOffset.ToString(format, culture);
                case null:
                    return string.Empty;
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Text that is not a date converts to null, which leaves the source unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text && DateTime.TryParse(text, culture, DateTimeStyles.None, out var date))
                return date;
            return null;
        }
    }
}
