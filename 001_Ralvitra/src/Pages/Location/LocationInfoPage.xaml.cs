/*
 * Shows a map with one pin at the view model's location and keeps that pin in step with the view
 * model. When navigation supplies a LocationInfoPageViewModel as the binding context, the page
 * stores it, subscribes to its property changes, and on each Location change replaces the pin and
 * recentres the map on a 50 metre radius. Leaving the page detaches that handler. List rows come
 * from a cell factory, and list selection is cleared as soon as it happens.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Ralvitra.ViewModels.Location;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Location {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationInfoPage : ContentPage, INavigationAware {
        /// <summary>
        /// Set only while still null in OnNavigatedTo, so later navigations keep the first view
        /// model seen.
        /// </summary>
        private LocationInfoPageViewModel binding;

        public LocationInfoPage() {
            InitializeComponent();
            // Cells are built in code by CreateLocationAggregationCell instead of from a XAML
            // template.
            AggregationsList.ItemTemplate = new DataTemplate(CreateLocationAggregationCell);

            // Keeps the page content inside the iOS safe area.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        public void OnNavigatedFrom(INavigationParameters parameters) {

            if (binding != null) {
                binding.PropertyChanged -= Binding_PropertyChanged;
            }
        }

        /// <summary>
        /// Resetting the selection at once leaves no row highlighted and lets the same row raise
        /// ItemSelected again.
        /// </summary>
        private void ListViewProjects_ItemSelected(object sender, SelectedItemChangedEventArgs e) {

            ((ListView)sender).SelectedItem = null;
        }

        public void OnNavigatedTo(INavigationParameters parameters) {

            if (BindingContext is LocationInfoPageViewModel vm && binding == null) {
                binding = vm;
                binding.PropertyChanged += Binding_PropertyChanged;

                // add location pin
                if (vm.Location != null) {
                    var mapPosition = new Pin {
                        Type = PinType.Place,
                        Position = new Position(binding.Location.Latitude, binding.Location.Longitude),
                        Label = "Position",
                    };
                    // Pins are cleared first so the map holds only the current position.
                    LocationInfoMap.Pins.Clear();
                    LocationInfoMap.Pins.Add(mapPosition);
                    LocationInfoMap.MoveToRegion(MapSpan.FromCenterAndRadius(mapPosition.Position, Distance.FromMeters(50.0)));

                    binding.PropertyChanged += Binding_PropertyChanged;
                }
            }
        }

        private void Binding_PropertyChanged(object sender, PropertyChangedEventArgs e) {

            if (e.PropertyName == nameof(LocationInfoPageViewModel.Location)) {
                var mapPosition = new Pin {
                    Type = PinType.Place,
                    Position = new Position(binding.Location.Latitude, binding.Location.Longitude),
                    Label = "Position",
                };
                LocationInfoMap.Pins.Clear();
                LocationInfoMap.Pins.Add(mapPosition);
                LocationInfoMap.MoveToRegion(MapSpan.FromCenterAndRadius(mapPosition.Position, Distance.FromMeters(50.0)));
            }

        }

        public void OnNavigatingTo(INavigationParameters parameters) { }
    }
}
