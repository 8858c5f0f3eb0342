/*
 * View model for a color picker page. The back command returns to the previous page and reports
 * any navigation error to App Center Crashes. FireColorchanged publishes the chosen hex string as
 * a ColorChangedEvent through the event aggregator, then navigates back, so subscribers get the
 * color before the page closes.
 */
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Ralvitra.Events;
using Ralvitra.Events.Args;

namespace Ralvitra.Pages.Component
{
    public class ColorPickerPageViewModel : BindableBase, IColorPickerPageViewModel
    {
        readonly INavigationService navigationService;
        private readonly IEventAggregator ea;

        public ColorPickerPageViewModel(INavigationService navigationService, IEventAggregator ea)
        {
            this.navigationService = navigationService;
            this.ea = ea;

            NavigateBackCommand = new DelegateCommand(OnNavigateBackCommand);
        }

        /// <summary>
        /// This is async void because DelegateCommand needs a void handler, so no caller can
        /// observe its exceptions; the try/catch keeps them from escaping.
        /// </summary>
        private async void OnNavigateBackCommand()
        {
            try
            {
                await navigationService.GoBackAsync();
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public DelegateCommand NavigateBackCommand { get; }
        
        public async Task FireColorchanged(string colorHex)
        {
            if (ea != null)
            {
                ea.GetEvent<ColorChangedEvent>().Publish(new ColorChangedEventArgs { Color = colorHex });
            }
            await navigationService.GoBackAsync();
        }
    }
}
