using System;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Component
{
    /// <summary>
    /// Lists AppColors.ColorPalette; tapping a colour hands its hex string to the view model, which
    /// publishes ColorChangedEvent and goes back to the statistic being edited.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorPickerPage : ContentPage
    {
        public ColorPickerPage()
        {
            InitializeComponent();
            // Keeps the list clear of the iOS notch and home indicator.
            On<iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// Async void event handler, so a failure is reported to App Center instead of being lost.
        /// </summary>
        private async void ColorList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same colour be tapped again.
            ((Xamarin.Forms.ListView)sender).SelectedItem = null;

            if (e.Item is string colorHex && BindingContext is IColorPickerPageViewModel viewModel)
            {
                try
                {
                    await viewModel.FireColorchanged(colorHex);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }
    }
}
