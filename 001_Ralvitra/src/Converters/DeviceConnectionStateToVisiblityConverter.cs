using System;
using System.Globalization;
using System.Linq;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Xamarin.Forms;

namespace Ralvitra.Converters
{
    /// <summary>
    /// IsVisible from a device's connection state. The ConverterParameter lists the states, space
    /// separated, in which the view shows, e.g. 'Connected Disconnecting'. The value is the
    /// selected IDevice (its ConnectState is used) or a DeviceState; no device counts as
    /// Disconnected.
    /// </summary>
    public class DeviceConnectionStateToVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DeviceState state;
            if (value is IDevice device)
                state = device.ConnectState;
            else if (value is DeviceState deviceState)
                state = deviceState;
            else
                state = DeviceState.Disconnected;

            var states = (parameter as string ?? string.Empty)
                .Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            return states.Any(s => string.Equals(s, state.ToString(), StringComparison.OrdinalIgnoreCase));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
