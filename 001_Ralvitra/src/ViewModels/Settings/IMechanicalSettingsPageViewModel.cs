/*
 * Declares a mechanical-settings view model with the UserDeviceSettings object, a saving flag, a
 * save command, a load plate diameter chosen from a list, and three radial offsets held as strings
 * with labels.
 */
using Ralvitra.Model.Settings;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using System.Collections.Generic;

namespace Ralvitra.ViewModels.Settings
{
    public interface IMechanicalSettingsPageViewModel : IBasePageViewModel
    {
        UserDeviceSettings UserDeviceSettings { get; set; }
        bool SavingSettings { get; set; }
        DelegateCommand SaveSettingsTapped { get; }
        /// <summary>
        /// LoadPlateDiameters holds the options and LoadPlateDiameter the chosen string, and
        /// nothing here requires the choice to appear in the list.
        /// </summary>
        List<string> LoadPlateDiameters { get; set; }
        string LoadPlateDiameter { get; set; }
        string LoadPlateDiameterLabel { get; set; }
        string RadialOffsetD1Value { get; set; }
        string RadialOffsetD1Label { get; set; }
        string RadialOffsetD2Value { get; set; }
        string RadialOffsetD2Label { get; set; }
        string RadialOffsetD3Value { get; set; }
        string RadialOffsetD3Label { get; set; }
    }
}
