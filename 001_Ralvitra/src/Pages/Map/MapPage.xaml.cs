/*
 * Builds map pins for the last-used project when the page is navigated to. The bound view model's
 * provider supplies the application settings, then that project's sessions, then each session's
 * locations. The locations become place pins, which are stored on the view model and also added
 * straight to the map. The map then centres on the first pin.
 */
using System.Collections.Generic;
using System.Linq;
using Ralvitra.ViewModels.Map;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage, INavigationAware
    {
        public MapPage()
        {
            InitializeComponent();

        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        { }

        /// <summary>
        /// Nothing happens unless the BindingContext implements IMapPageViewModel.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (BindingContext is IMapPageViewModel vm)
            {
                var appSettings = await vm.ModelProvider.GetApplicationSettings();
                var session =
                    await vm.ModelProvider.GetRalvitraSessions(appSettings.LastProjectId.GetValueOrDefault());
                if (session != null && session.Any() == true)
                {
                    var locations = new List<Model.Location.RalvitraLocation>();
                    foreach(var ralvitraSession in session)
                    {
                        var locationsquert = await vm.ModelProvider.GetRalvitraLocations(ralvitraSession.RalvitraSessionId);
                        // A null result for one session is skipped, and the remaining sessions are
                        // still queried.
                        if (locationsquert != null)
                        {
                            locations.AddRange(locationsquert);
                        }
                    }
                    if (locations.Any())
                    {
                        var pins = locations.Select((l) => new Pin
                        {
                            Type = PinType.Place,
                            Label = !string.IsNullOrEmpty(l.Name) ? l.Name : "N/A",
                            Position = new Position(l.Latitude, l.Longitude)
                        }).ToList();
                        vm.MapPins = new System.Collections.ObjectModel.ObservableCollection<Pin>(pins);
                        foreach (var pin in pins)
                        {
                            MapPageMap.Pins.Add(pin);
                        }

                        // Pins has one entry per location and locations is non-empty here, so
                        // First() always finds a pin; the view covers a 10 km radius.
                        MapPageMap.MoveToRegion(MapSpan.FromCenterAndRadius(pins.First().Position, Distance.FromKilometers(10)));
                    }
                }

               
            }
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        { }
        
    }
}
