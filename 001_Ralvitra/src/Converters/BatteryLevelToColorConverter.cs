using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralvitra.Converters
{
    /// <summary>
    /// Colour of the battery tile from the level, a fraction from 0 to 1 as the device services
    /// report it (values above 1 are read as percent): green from half charge, orange from a fifth,
    /// red below, and grey when the level is unknown (NaN or not a number).
    /// </summary>
    public class BatteryLevelToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double level;
            try
            {
                level = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return Color.FromHex("#9E9E9E");
            }

            if (double.IsNaN(level))
                return Color.FromHex("#9E9E9E");
            if (level > 1)
                level /= 100;

            if (level >= 0.5)
                return Color.FromHex("#4CAF50");
            if (level >= 0.2)
                return Color.FromHex("#FF9800");
            return Color.FromHex("#F44336");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
