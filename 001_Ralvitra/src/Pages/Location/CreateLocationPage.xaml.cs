/*
 * Keeps the page's map centred on the location being created. On navigation to the page it
 * subscribes to property changes of the view model's created location, moves the map whenever
 * latitude or longitude changes, and unsubscribes on navigation away.
 */
using System;
using System.ComponentModel;
using Ralvitra.Behaviors;
using Ralvitra.Model.Location;
using Ralvitra.ViewModels.Location;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Location
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreateLocationPage : ContentPage, INavigationAware
    {
        RalvitraLocation binding;



        public CreateLocationPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the PicturesList field.
            PicturesList.ItemTemplate = CreatePictureTemplate();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

            // Clearing the reference lets the next OnNavigatedTo subscribe again.
            if (binding != null)
            {
                binding.PropertyChanged -= Binding_PropertyChanged;
                binding = null;
            }
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            var vm = (this.BindingContext as CreateLocationPageViewModel);
            // The null check on binding keeps repeated navigation from adding a second handler.
            if (vm != null && binding == null && vm.CreatedLocation != null)
            {
                binding = vm.CreatedLocation;
                binding.PropertyChanged += Binding_PropertyChanged;
            }
        }

        void Binding_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RalvitraLocation.Latitude) || e.PropertyName == nameof(RalvitraLocation.Longitude))
            {
                // 360 / 2^20 = 360 / 1048576, about 0.000343 degrees, used as both the latitude
                // and longitude span.
                double Zoom = 360 / Math.Pow(2, 20);
                CreatelocationMap.MoveToRegion(new MapSpan(new Position(binding.Latitude, binding.Longitude), Zoom, Zoom));
            }
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {

        }
    }
}
