using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralvitra.Converters
{
    /// <summary>
    /// Turns a hex colour string such as "#2196F3" (the form AppColors.ColorPalette and the
    /// statistic colours are stored in) into a Color, and a Color back into "#RRGGBB".
    /// </summary>
    public class StringToColorConverter : IValueConverter
    {
        /// <summary>
        /// Null, empty or unparsable text gives Color.Default, so the view keeps its own colour.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string hex && !string.IsNullOrWhiteSpace(hex))
            {
                try
                {
                    return Color.FromHex(hex.Trim());
                }
                catch (Exception)
                {
                    return Color.Default;
                }
            }
            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Color color && color != Color.Default)
            {
                return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}",
                    (int)Math.Round(color.R * 255), (int)Math.Round(color.G * 255), (int)Math.Round(color.B * 255));
            }
            return null;
        }
    }
}
