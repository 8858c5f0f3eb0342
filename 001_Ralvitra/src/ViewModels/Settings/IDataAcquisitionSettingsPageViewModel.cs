/*
 * Declares a data-acquisition settings view model with the UserDeviceSettings object, a saving
 * flag, a save command, and a force value held as a string with its label.
 */
using Ralvitra.Model.Settings;
using Ralvitra.ViewModels.Base;
using Prism.Commands;

namespace Ralvitra.ViewModels.Settings
{
    public interface IDataAcquisitionSettingsPageViewModel : IBasePageViewModel
    {
        UserDeviceSettings UserDeviceSettings { get; set; }
        bool SavingSettings { get; set; }
        DelegateCommand SaveSettingsTapped { get; }
        string ForceLabel { get; set; }
        string ForceValue { get; set; }
    }
}
