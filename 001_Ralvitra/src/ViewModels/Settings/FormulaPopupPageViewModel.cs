/*
 * Serves formula popup pages, whose only action is a command that navigates back.
 */
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Prism.Navigation;
using System;

namespace Ralvitra.ViewModels.Settings
{
    public class FormulaPopupPageViewModel : BasePageViewModel, IFormulaPopupPageViewModel
    {
        private readonly INavigationService navigationService;

        public FormulaPopupPageViewModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            this.NavigateBackCommand = new DelegateCommand(OnNavigateBackCommand);
        }  

        /// <summary>
        /// Returns through GoBackAsync without a catch or a guard against repeated taps.
        /// </summary>
        private async void OnNavigateBackCommand()
        {
            await navigationService.GoBackAsync();
        }

        public DelegateCommand NavigateBackCommand { get; }
    }
}
