using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralvitra.Converters
{
    /// <summary>
    /// Colours the caption of a validated entry from UniqueNameBehavior.IsValid: the usual grey
    /// while the value is valid, red while it is empty or already taken.
    /// </summary>
    public class LabelValidationConverter : IValueConverter
    {
        /// <summary>
        /// Material Grey 500, the caption colour of the other labels (resource Grey500).
        /// </summary>
        public Color ValidColor { get; set; } = Color.FromHex("#9E9E9E");

        /// <summary>
        /// Material Red 500 (resource Red500).
        /// </summary>
        public Color InvalidColor { get; set; } = Color.FromHex("#F44336");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isValid && isValid ? ValidColor : InvalidColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
