using System;
using System.Globalization;
using Ralvitra.Model.User;
using Xamarin.Forms;

namespace Ralvitra.Converters
{
    /// <summary>
    /// IsVisible from a licence type: true when the type is the one named by the
    /// ConverterParameter (Free or Paid).
    /// </summary>
    public class LicenseTypeToVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is LicenseType type && parameter is string name
                && Enum.TryParse(name.Trim(), true, out LicenseType wanted))
            {
                return type == wanted;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
