/*
 * Backs a page that edits the stored UserDeviceSettings and shows its TrigLevel as a force string
 * in the user's measuring units. OnNavigatedTo loads the settings, creating a record and linking
 * it to the app system when none exists. It then reads the units and fills ForceLabel and
 * ForceValue, and the ForceValue setter converts edits back into TrigLevel. The object is saved by
 * the save command, which keeps the page open, and again when the user navigates away.
 */
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using System;

namespace Ralvitra.ViewModels.Settings
{
    public class DataAcquisitionSettingsPageViewModel : Base.BasePageViewModel, IDataAcquisitionSettingsPageViewModel
    {
        private readonly IModelProvider modelProvider;
        private bool savingsettigns;
        private UserDeviceSettings devSettings;
        private Ralvitra.Model.App.UnitSystem units;

        public DataAcquisitionSettingsPageViewModel(IModelProvider modelProvider)
        {
            this.modelProvider = modelProvider;

            this.SaveSettingsTapped = new DelegateCommand(OnSaveUserSettingsTapped, () => !SavingSettings);
            // Starts as Mertic, so the ForceValue setter has a unit system even before
            // OnNavigatedTo reads the application settings.
            this.units = Ralvitra.Model.App.UnitSystem.Mertic;
        }

        /// <summary>
        /// The flag is reset after the try/catch, so the command is re-enabled whether the save
        /// succeeds or fails; unlike the compaction page, no navigation follows.
        /// </summary>
        private async void OnSaveUserSettingsTapped()
        {
            if (!this.SavingSettings)
            {
                // set is saving settings
                SavingSettings = true;
                ((DelegateCommandBase)this.SaveSettingsTapped).RaiseCanExecuteChanged();

                try
                {
                    if (this.UserDeviceSettings != null)
                    {
                        await modelProvider.SaveRalvitraUserDeviceSettings(this.UserDeviceSettings);
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                SavingSettings = false;
                ((DelegateCommandBase)this.SaveSettingsTapped).RaiseCanExecuteChanged();
            }
        }

        public UserDeviceSettings UserDeviceSettings
        {
            get => devSettings;
            set
            {
                SetProperty(ref devSettings, value);
            }
        }

        public bool SavingSettings
        {
            get => savingsettigns;
            set { SetProperty(ref savingsettigns, value); }
        }

        public DelegateCommand SaveSettingsTapped { get; }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // base on navigated to
            base.OnNavigatedTo(parameters);
            try
            {
                UserDeviceSettings uSettings = await modelProvider.GetDeviceSettings();
                if (uSettings == null)
                {
                    var info = await modelProvider.GetApllicationInformation();
                    uSettings = new UserDeviceSettings()
                    {
                        AppSystemId = info.AppSystemId
                    };
                    // The id is read only after this call, so info.DeviceSettingsId gets whatever
                    // value the create leaves on uSettings.
                    await modelProvider.CreateRalvitraUserDeviceSettings(uSettings);

                    // link the settings to the app system
                    info.DeviceSettingsId = uSettings.UserDeviceSettingsId;
                    await modelProvider.SaveAppSystem(info);
                }

                // device setting
                UserDeviceSettings = uSettings;

                // measuring units
                var appSet = await modelProvider.GetApplicationSettings();
                units = appSet.MeasuringUnits;

                // ForceValue is set after UserDeviceSettings is assigned, so its setter writes the
                // converted-back value into TrigLevel during loading.
                ForceLabel = UnitsUtils.ForceLabel(units);
                ForceValue = UnitsUtils.ForceConvert(UserDeviceSettings.TrigLevel, units);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // save for the when the use navigates from the page
                if (this.UserDeviceSettings != null)
                {
                    await modelProvider.SaveRalvitraUserDeviceSettings(this.UserDeviceSettings);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            // base on navigated from
            base.OnNavigatedFrom(parameters);
        }

        public string ForceLabel { get => forceLabel; set { SetProperty(ref forceLabel, value); } }
        /// <summary>
        /// ForceConvertBack uses the units in effect at the time the value is set, so edits are
        /// stored in the model's own force unit.
        /// </summary>
        public string ForceValue
        {
            get => forceValue;
            set
            {
                SetProperty(ref forceValue, value);
                if (UserDeviceSettings != null)
                {
                    UserDeviceSettings.TrigLevel = UnitsUtils.ForceConvertBack(forceValue, units);
                }
            }
        }

        private string forceLabel;
        private string forceValue;
    }
}
