/*
 * Declares a welcome page view model with three bool status flags and no commands.
 */
using Ralvitra.ViewModels.Base;

namespace Ralvitra.ViewModels.Login
{
    public interface IWelcomePageViewModel : IBasePageViewModel
    {
        bool ShowDatabaseUpdate { get; set; }
        bool UpdatingDatabaseModel { get; set; }
        bool SettingUp { get; set; }
    }
}
