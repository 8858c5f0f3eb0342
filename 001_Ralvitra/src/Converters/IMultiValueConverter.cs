/*
 * Contract for turning several bound input values into one target value.
 */
using System;
using System.Globalization;

namespace Ralvitra.Converters
{
    public interface IMultiValueConverter
    {
        object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);
    }
}
