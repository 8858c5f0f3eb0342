/*
 * Code-behind for a Xamarin.Forms page that builds its XAML-defined layout, then keeps iOS content
 * inside the safe area.
 */
namespace Ralvitra.Pages.Hardware
{
  using Xamarin.Forms;
  using Xamarin.Forms.PlatformConfiguration;
  using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
  using Xamarin.Forms.Xaml;

  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class DeviceDataCollectionControlPage : ContentPage
  {
    public DeviceDataCollectionControlPage()
    {
      InitializeComponent();
      // Only affects iOS; pads content away from the notch and status bar.
      On<iOS>().SetUseSafeArea(true);
    }
  }
}
