/*
 * Keeps a map's pins in step with the page's session view model. On navigation to the page it
 * subscribes to the view model's property changes, and each change of Locations replaces the pins
 * and centres the map on the last location. Navigating away unsubscribes. The page also clears
 * list selection and turns on the iOS safe area.
 */
using Ralvitra.ViewModels.Sessions;
using Prism.Navigation;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Session
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionInfoPage : ContentPage, INavigationAware
    {
        private SessionInfoPageViewModel binding;

        public SessionInfoPage()
        {
            InitializeComponent();
            // DataTemplate calls LoadDataTemplate whenever the list needs content for a new cell.
            AggregationsList.ItemTemplate = new DataTemplate(LoadDataTemplate);

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Unsubscribing drops the view model's hold on this page's handler, and clearing
            // binding lets OnNavigatedTo subscribe again when the page is revisited.
            if (binding != null)
            {
                binding.PropertyChanged -= Binding_PropertyChanged;
                binding = null;
            }
        }

        /// <summary>
        /// Resetting SelectedItem keeps no row highlighted, so tapping the same row again changes
        /// the selection once more.
        /// </summary>
        private void ListViewProjects_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            var tempBinding = BindingContext as SessionInfoPageViewModel;

            // Checking binding stops a second subscription, so the handler runs once per change.
            if (tempBinding != null && binding == null)
            {
                binding = tempBinding;
                binding.PropertyChanged += Binding_PropertyChanged;
            }
        }

        private void Binding_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SessionInfoPageViewModel.Locations))
            {
                // Clearing first makes the pins match the current Locations exactly; an empty list
                // leaves no pins and the map region unchanged.
                SessionInfoMap.Pins.Clear();
                if (binding.Locations.Any())
                {
                    foreach (var item in binding.Locations)
                    {
                        SessionInfoMap.Pins.Add(item);
                    }
                    // A 1000 m radius around the last location gives a view about 2 km across.
                    SessionInfoMap.MoveToRegion(MapSpan.FromCenterAndRadius(binding.Locations.Last().Position, Distance.FromMeters(1000)));
                }
            }
        }
        public void OnNavigatingTo(INavigationParameters parameters)
        {
        }
    }
}
