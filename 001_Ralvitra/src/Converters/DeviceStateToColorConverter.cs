using System;
using System.Globalization;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;
using Ralvitra.ViewModels.Common;
using Xamarin.Forms;

namespace Ralvitra.Converters
{
    /// <summary>
    /// Colour of the device-state tile for a UiStateDevice, the same colours DeviceStateUtils gives
    /// the state icons; anything else gets the Disconnected grey.
    /// </summary>
    public class DeviceStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var state = value is UiStateDevice uiState ? uiState : UiStateDevice.Disconnected;
            return DeviceStateUtils.GetUiStateColor(state);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
