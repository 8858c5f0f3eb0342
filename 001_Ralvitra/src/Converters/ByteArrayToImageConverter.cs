using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace Ralvitra.Converters
{
    /// <summary>
    /// Shows stored picture bytes (a location file's ThumbnailImage or a loaded photo) as an image
    /// source; null or empty data gives no image.
    /// </summary>
    public class ByteArrayToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is byte[] bytes && bytes.Length > 0)
            {
                // The stream factory can run more than once, so each call gets its own stream.
                return ImageSource.FromStream(() => new MemoryStream(bytes));
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
