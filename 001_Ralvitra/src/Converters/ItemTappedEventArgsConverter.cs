using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralvitra.Converters
{
    /// <summary>
    /// Hands a list's tapped item to a command: EventToCommandBehavior passes the ItemTapped event
    /// arguments, and the command receives their Item.
    /// </summary>
    public class ItemTappedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ItemTappedEventArgs tapped)
                return tapped.Item;
            if (value is SelectedItemChangedEventArgs selected)
                return selected.SelectedItem;
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
