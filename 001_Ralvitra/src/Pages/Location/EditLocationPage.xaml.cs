/*
 * Keeps the page's map centred on the view model's location as its coordinates change. On arrival
 * the page subscribes once to that location's PropertyChanged event. On leaving it unsubscribes
 * and drops the reference, so the next arrival attaches to whichever location the view model then
 * holds.
 */
using Ralvitra.Model.Location;
using Ralvitra.ViewModels.Location;
using Microsoft.AppCenter.Analytics;
using Prism;
using Prism.Ioc;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using static System.Math;
using ContentPage = Xamarin.Forms.ContentPage;
using Prism.Navigation;

namespace Ralvitra.Pages.Location
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditLocationPage : ContentPage, INavigationAware
    {
        /// <summary>
        /// Location whose events are currently handled; null means no handler is attached.
        /// </summary>
        private RalvitraLocation binding;
        public EditLocationPage()
        {
            
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (binding != null)
            {
                binding.PropertyChanged -= Binding_PropertyChanged;
                binding = null;
            }
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            var vm = this.BindingContext as EditLocationPageViewModel;
            // Requiring binding to be null stops a second subscription when OnNavigatedTo repeats
            // without OnNavigatedFrom; a null Location leaves the map unmoved.
            if (vm != null && binding == null && vm.Location != null)
            {
                binding = vm.Location;
                binding.PropertyChanged += Binding_PropertyChanged;
            }
        }

        private void Binding_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Latitude" || e.PropertyName == "Longitude")
            {
                // Max zoom level
                double zoom = 360 / Pow(2, 20);
                // The span is 360 / 2^20, about 0.00034 degrees, used for both latitude and
                // longitude around the new centre.
                EditLocationMap.MoveToRegion(new MapSpan(new Position(binding.Latitude, binding.Longitude), zoom, zoom));
            }
        }


        public void OnNavigatingTo(INavigationParameters parameters)
        {
     
        }
    }

}
