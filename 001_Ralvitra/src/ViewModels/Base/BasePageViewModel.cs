/*
 * Shared base for page view models. Title, SubTitle and Icon are bindable properties that notify
 * the view through SetProperty. The navigation callbacks are empty virtual methods, so a derived
 * page overrides only the ones it reacts to.
 */
using Prism;
using Prism.Events;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Ralvitra.Services.FileSharing;
using Xamarin.Essentials;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

namespace Ralvitra.ViewModels.Base
{
    public abstract class BasePageViewModel : BindableBase, IBasePageViewModel, INavigationAware
    {
        private string title;
        public string Title
        {
            get { return this.title; }
            // SetProperty stores the value and raises PropertyChanged only when the new value
            // differs from the old one, so bound labels refresh without redundant notifications.
            set { SetProperty(ref this.title, value); }
        }
        private string subTitle;
        public string SubTitle
        {
            get { return this.subTitle; }
            set { SetProperty(ref this.subTitle, value); }
        }
        private string icon;
        public string Icon
        {
            get { return this.icon; }
            set { SetProperty(ref this.icon, value); }
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
          
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {

        }
    }
}
