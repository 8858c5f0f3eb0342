/*
 * Keeps the map's pins in step with the view model's Locations while the page is shown. On arrival
 * the page takes its BindingContext as ProjectInfoPageViewModel once, subscribes to
 * PropertyChanged, and draws the current pins. Each later Locations change redraws them. Leaving
 * the page unsubscribes and drops the reference, so the next arrival subscribes again.
 */
using Ralvitra.ViewModels.Project;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;


namespace Ralvitra.Pages.Project
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectInfoPage : ContentPage, Prism.Navigation.INavigationAware
    {
        /// <summary>
        /// Null while unsubscribed; a non-null value marks the one live subscription and stops
        /// OnNavigatedTo from adding a second handler.
        /// </summary>
        private ProjectInfoPageViewModel binding;
        public ProjectInfoPage()
        {
            InitializeComponent();

            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        public void OnNavigatedFrom(Prism.Navigation.INavigationParameters parameters)
        {
            if(binding!=null)
            {
               // Unsubscribing before dropping the reference keeps the view model from holding
               // this page's handler.
               binding.PropertyChanged -= new PropertyChangedEventHandler(Binding_PropertyChanged);
               binding = null;
            }
        }

        /// <summary>
        /// Clearing the selection removes the highlight and lets the same row fire ItemSelected
        /// again.
        /// </summary>
        private void ListViewProjects_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }

        private void Binding_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(binding.Locations))
            {
                // Pins are rebuilt from scratch, so removed locations vanish too; an empty list
                // leaves no pins and the region unchanged.
                PojectInfoMap.Pins.Clear();
                if (binding.Locations.Any())
                {
                    foreach (var j in binding.Locations)
                    {
                        PojectInfoMap.Pins.Add(j);
                    }
                    // Centers on the last location with a 1000 m radius, e.g. the third of three.
                    PojectInfoMap.MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius((binding.Locations.Last()).Position, Xamarin.Forms.Maps.Distance.FromMeters(1000)));
                }
            }
        }
        public void OnNavigatedTo(Prism.Navigation.INavigationParameters parameters)
        {
            ProjectInfoPageViewModel tmp = BindingContext as ProjectInfoPageViewModel;
            // Skips when BindingContext is not this view model type or a subscription already
            // exists.
            if (tmp != null && binding == null)
            {
                binding = tmp;

                binding.PropertyChanged += new PropertyChangedEventHandler(Binding_PropertyChanged);
                // Draws the current locations now rather than waiting for a change notification.
                PojectInfoMap.Pins.Clear();
                if (binding.Locations.Any())
                {
                    foreach (var j in binding.Locations)
                    {
                        PojectInfoMap.Pins.Add(j);
                    }
                    PojectInfoMap.MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius((binding.Locations.Last()).Position, Xamarin.Forms.Maps.Distance.FromMeters(1000)));
                }
            }
        }

        public void OnNavigatingTo(Prism.Navigation.INavigationParameters parameters)
        {

        }
    }
}
