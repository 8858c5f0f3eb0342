/*
 * Shows a list of coordinates received through Prism navigation as pins on the page's map and
 * centres the map on the densest area. OnNavigatingTo reads the "coordinates" parameter and passes
 * it to SetCoordinates. SetCoordinates groups the points into coarse grid cells, picks the cell
 * with the most points and zooms to the mean position of that cell. Map errors are only written to
 * debug output.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using Prism.Navigation;
using Prism.Services;
using Ralvitra.Pages.Popup;
using Ralvitra.Pages.Popup.Location;
using Xamarin.Essentials;
using System.Linq;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Location
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationInfoPage : ContentPage, INavigationAware
    {
        public void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("coordinates"))
            {
                // The stored value must be exactly this list type, or the cast throws.
                var coord = (List<Com.OneSignal.Abstractions.OSLocationCoordinates>)parameters["coordinates"];
                SetCoordinates(coord); 
            }

        }

        public async void SetCoordinates(List<Com.OneSignal.Abstractions.OSLocationCoordinates> coord)
        {
            if (coord==null || coord.Count==0)
            {
                return;
            }

            List<Xamarin.Forms.Maps.Pin> pins = new List<Xamarin.Forms.Maps.Pin>();
            List<Tuple<int, int>> tuple = new List<Tuple<int, int>>();
            tuple.Clear();
            foreach (var t in coord)
            {
                var pos1 = new Xamarin.Forms.Maps.Position(t.Latitude, t.Longitude);

                pins.Add(new Xamarin.Forms.Maps.Pin() { Position = pos1 });
                // The cast truncates toward zero before integer division, so latitude -37.8 gives
                // -37/20 = -1 and longitude 144.9 gives 144/20 = 7; any value strictly between -40
                // and 40 lands in cell 0.
                tuple.Add(new Tuple<int, int>((int)t.Latitude / 20, (int)t.Longitude / 20));
            }

            // Ties go to the cell seen first, because GroupBy keeps first-appearance order and
            // OrderByDescending is stable.
            var query = tuple.GroupBy(p => p)
                             .Select(grp => new { Item = grp.Key, Count = grp.Count() })
                             .OrderByDescending(p => p.Count)
                             .ToList();
            // Fallback centre; with a non-empty list the query has at least one entry, so these
            // values get replaced.
            var longitude = 145.00;
            var latitude = -37.900;

            if (query.Count>0)
                {
                // Recomputes each point's cell key to gather the winning cell's points, whose mean
                // becomes the centre.
                var cell = coord.Where(t => new Tuple<int, int>((int)t.Latitude / 20, (int)t.Longitude / 20).Equals(query[0].Item)).ToList();
                latitude = cell.Average(t => t.Latitude);
                longitude = cell.Average(t => t.Longitude);
            }
            try

            {
                LocationInfoMap.Pins.Clear();
           

                foreach (var pin in pins)
                    LocationInfoMap.Pins.Add(pin);

                LocationInfoMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(latitude, longitude), Distance.FromMiles(30)), true);
           
           
                System.Diagnostics.Debug.WriteLine("Setting Pin"); 

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Error>> " + ex.Message );
            }

        }
        public void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {


        }


        public LocationInfoPage() 
        {
            InitializeComponent();
         

        }

    }

}
