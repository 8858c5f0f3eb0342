/*
 * Maps connection-service states and device modes onto one UI state enum, then maps that UI state
 * to an icon colour and a display string. The two GetUiState extension methods feed
 * GetUiStateColor and FrendlyStringState, so a view gets from a service or device state to what it
 * shows in two calls. A value a switch does not list keeps the method's initial result instead of
 * failing.
 */
using Xamarin.Forms;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;

namespace Ralvitra.ViewModels.Common
{
    public static class DeviceStateUtils
    {
        /// <summary>
        /// Each listed service state maps to the UI state of the same name. Any other value yields
        /// Disconnected, as does the initial assignment.
        /// </summary>
        public static UiStateDevice GetUiState(this ServiceState servState)
        {
            UiStateDevice state = UiStateDevice.Disconnected;
            switch (servState)
            {
                case ServiceState.Disconnected:
                    state = UiStateDevice.Disconnected;
                    break;
                case ServiceState.Disconnecting:
                    state = UiStateDevice.Disconnecting;
                    break;
                case ServiceState.Scanning:
                    state = UiStateDevice.Scanning;
                    break;
                case ServiceState.Connected:
                    state = UiStateDevice.Connected;
                    break;
                case ServiceState.Connecting:
                    state = UiStateDevice.Connecting;
                    break;
                default:
                    state = UiStateDevice.Disconnected;
                    break;
            }
            return state;
        }
        /// <summary>
        /// Only Idle and Armed are mapped. Any other device mode leaves the result at Disconnected,
        /// so such a mode is shown like a lost connection.
        /// </summary>
        public static UiStateDevice GetUiState(this DeviceMode servState)
        {
            UiStateDevice state = UiStateDevice.Disconnected;
            switch (servState)
            {
                case DeviceMode.Idle:
                    state = UiStateDevice.Idle;
                    break;
                case DeviceMode.Armed:
                    state = UiStateDevice.Armed;
                    break;
            }
            return state;
        }
        /// <summary>
        /// Disconnected and any unlisted state keep the initial colour. Connecting and
        /// Disconnecting share one colour, and Connected and Idle share another, so transitional
        /// and ready states look alike in the icon.
        /// </summary>
        public static Color GetUiStateColor(UiStateDevice state)
        {
            var iconColor = Color.FromHex("#90A4AE");
            switch (state)
            {
                case UiStateDevice.Disconnected:
                    iconColor = Color.FromHex("#90A4AE");
                    break;
                case UiStateDevice.Disconnecting:
                    iconColor = Color.FromHex("#FFD54F");
                    break;
                case UiStateDevice.Scanning:
                    iconColor = Color.FromHex("#BA68C8");
                    break;
                case UiStateDevice.Connected:
                    iconColor = Color.FromHex("#81C784");
                    break;
                case UiStateDevice.Connecting:
                    iconColor = Color.FromHex("#FFD54F");
                    break;
                case UiStateDevice.Idle:
                    iconColor = Color.FromHex("#81C784");
                    break;
                case UiStateDevice.Armed:
                    iconColor = Color.FromHex("#4DB6AC");
                    break;
            }
            return iconColor;
        }
        /// <summary>
        /// Idle is shown as "Not Armed" so that it reads as the opposite of "Armed". A value
        /// outside the switch keeps the initial text.
        /// </summary>
        public static string FrendlyStringState(UiStateDevice state)
        {
            string txt = "Disconnecting";
            switch (state)
            {
                case UiStateDevice.Disconnected:
                    txt = "Disconnected";
                    break;
                case UiStateDevice.Disconnecting:
                    txt = "Disconnecting";
                    break;
                case UiStateDevice.Scanning:
                    txt = "Scanning";
                    break;
                case UiStateDevice.Connected:
                    txt = "Connected";
                    break;
                case UiStateDevice.Connecting:
                    txt = "Connecting";
                    break;
                case UiStateDevice.Idle:
                    txt = "Not Armed";
                    break;
                case UiStateDevice.Armed:
                    txt = "Armed";
                    break;
            }
            return txt;
        }
    }
}
