/*
 * Edits the user's device settings. The chosen load plate diameter is kept as a display string,
 * and its millimetre value is written back into the settings object, which the save command stores
 * as a whole. Nothing is saved until that command runs, and failures in loading or saving are only
 * logged.
 */
using System;
using System.Collections.Generic;
using Ralvitra.Model.App;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Ralvitra.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;

namespace Ralvitra.ViewModels.Settings
{
    /// <summary>
    /// Loads the user's device settings and saves them with SaveUserDeviceSettings. The load
    /// plate diameter is picked from the fixed sizes, in millimetres.
    /// </summary>
    public class UserSettingsPageViewModel : BasePageViewModel
    {
        private readonly IModelProvider modelProvider;
        private UserDeviceSettings userDeviceSettings;
        private string loadPlateDiameter;

        public UserSettingsPageViewModel(IModelProvider modelProvider)
        {
            this.modelProvider = modelProvider;
            SaveUserDeviceSettings = new DelegateCommand(OnSaveUserDeviceSettings);
        }

        public UserDeviceSettings UserDeviceSettings
        {
            get => userDeviceSettings;
            set => SetProperty(ref userDeviceSettings, value);
        }

        /// <summary>
        /// Four choices, built for each view model from 100, 150, 200 and 300 mm in the Mertic
        /// system. A stored diameter of another size still becomes a string, but one that matches
        /// none of these entries.
        /// </summary>
        public List<string> LoadPlateDiameters { get; } = new List<string>
        {
            UnitsUtils.DistaceMmConvert(100, UnitSystem.Mertic),
            UnitsUtils.DistaceMmConvert(150, UnitSystem.Mertic),
            UnitsUtils.DistaceMmConvert(200, UnitSystem.Mertic),
            UnitsUtils.DistaceMmConvert(300, UnitSystem.Mertic)
        };

        public string LoadPlateDiameter
        {
            get => loadPlateDiameter;
            set
            {
                SetProperty(ref loadPlateDiameter, value);
                // Converting back needs a settings object. A diameter picked before the load
                // finishes, or a null value, changes only the string.
                if (UserDeviceSettings != null && value != null)
                {
                    UserDeviceSettings.LoadPlateDiameter = UnitsUtils.DistaceMmConvertBack(value, UnitSystem.Mertic);
                }
            }
        }

        public DelegateCommand SaveUserDeviceSettings { get; }

        private async void OnSaveUserDeviceSettings()
        {
            try
            {
                await modelProvider.SaveRalvitraUserDeviceSettings(UserDeviceSettings);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // The settings must be assigned before LoadPlateDiameter below, because that
                // setter writes the converted value back into them. With the order swapped, the
                // write-back would be skipped.
                UserDeviceSettings = await modelProvider.GetDeviceSettings();
                LoadPlateDiameter = UnitsUtils.DistaceMmConvert(UserDeviceSettings.LoadPlateDiameter, UnitSystem.Mertic);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
    }
}
