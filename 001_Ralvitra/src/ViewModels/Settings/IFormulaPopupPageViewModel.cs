/*
 * Declares a popup page view model with a single back-navigation command.
 */
using Ralvitra.ViewModels.Base;
using Prism.Commands;

namespace Ralvitra.ViewModels.Settings
{
    public interface IFormulaPopupPageViewModel : IBasePageViewModel
    {
        DelegateCommand NavigateBackCommand { get; }
    }
}
