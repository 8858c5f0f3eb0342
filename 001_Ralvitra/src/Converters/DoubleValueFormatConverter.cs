using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralvitra.Converters
{
    /// <summary>
    /// Formats a number with the ConverterParameter, either a composite format such as
    /// PercentageFormatString ("{0:P0}") or a plain numeric format such as "F2". Without a
    /// parameter the number is shown as it is; NaN, meaning no value, is shown as "-".
    /// </summary>
    public class DoubleValueFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            double number;
            try
            {
                number = System.Convert.ToDouble(value, culture);
            }
            catch (Exception)
            {
                return value.ToString();
            }

            if (double.IsNaN(number))
                return "-";

            var format = parameter as string;
            if (string.IsNullOrEmpty(format))
                return number.ToString(culture);
            if (format.Contains("{"))
                return string.Format(culture, format, number);
            return number.ToString(format, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text && double.TryParse(text, NumberStyles.Any, culture, out var number))
                return number;
            return null;
        }
    }
}
