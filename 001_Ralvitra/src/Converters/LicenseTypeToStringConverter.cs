/*
 * Turns a LicenseType into its display text for one-way bindings, with a fallback for anything
 * that is not Free or Paid.
 */
using System;
using System.Globalization;
using Ralvitra.Model.User;
using Xamarin.Forms;

namespace Ralvitra.Converters
{
    /// <summary>
    /// Name of a licence type as shown in the licence list: "Free" or "Paid".
    /// </summary>
    public class LicenseTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is LicenseType type)
            {
                switch (type)
                {
                    case LicenseType.Free:
                        return "Free";
                    case LicenseType.Paid:
                        return "Paid";
                }
            }
            // Any other value, including an unnamed LicenseType, shows its ToString text; null
            // gives an empty string, so the label stays blank.
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Display text cannot be turned back into a LicenseType.
            throw new NotSupportedException();
        }
    }
}
