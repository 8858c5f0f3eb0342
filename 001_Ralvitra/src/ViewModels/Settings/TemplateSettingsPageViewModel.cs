/*
 * Backs a settings page whose only editable value is the measuring unit system, offered as a
 * two-entry list where index 0 is Metric and index 1 is Imperial. On navigation it loads the
 * application settings, creating a new record and linking it to the app system when none exists,
 * then maps its unit system onto SelectedUnitIndex. Setting the index writes the chosen unit
 * straight into the loaded AppSettings object. The save command stores that object and hands it to
 * the model provider as the current settings.
 */
using Ralvitra.Model.App;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;

namespace Ralvitra.ViewModels.Settings
{
    public class TemplateSettingsPageViewModel : BasePageViewModel, ITemplateSettingsPageViewModel
    {
        private readonly IModelProvider modelProvider;

        private bool savingsettigns;

        private AppSettings devSettings;

        private int selectedUnitIndex;

        private ObservableCollection<string> availableUnits;

        public TemplateSettingsPageViewModel(IModelProvider modelProvider)
        {
            this.modelProvider = modelProvider;
            // The save command's CanExecute reads SavingSettings, and the save handler re-queries
            // it around each save.
            SaveSettingsTapped = new DelegateCommand(OnSaveUserSettingsTapped, () => !SavingSettings);
            availableUnits = new ObservableCollection<string>() { "Metric", "Imperial" };
            selectedUnitIndex = 0;
        }
        
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }
        
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                var uSettings = await modelProvider.GetApplicationSettings();

                // When no settings are stored, a record defaulting to Mertic and LastProjectId 0
                // is created. The settings are created before the system is saved because
                // sys.AppSettingsId is copied from uSettings after the create call.
                if(uSettings == null)
                {
                    var sys = await modelProvider.GetApllicationInformation();
                    uSettings = new AppSettings
                    {
                        AppSystemId = sys.AppSystemId,
                        LastProjectId = 0,
                        MeasuringUnits = UnitSystem.Mertic
                    };

                    await modelProvider.CreateAppSettings(uSettings);
                    sys.AppSettingsId = uSettings.AppSettingsId;
                    await modelProvider.SaveAppSystem(sys);
                }

                // TemplateSettings is assigned before SelectedUnitIndex, so the index setter below
                // writes the same unit back into this object.
                TemplateSettings = uSettings;

                // Any unit other than Mertic maps to index 1.
                if (TemplateSettings.MeasuringUnits == UnitSystem.Mertic)
                    {
                        SelectedUnitIndex = 0;
                    }
                    else
                    {
                        SelectedUnitIndex = 1;
                    }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The flag and RaiseCanExecuteChanged disable the command for the whole save, and both are
        /// reset after the try block, so a failed save leaves the button usable again.
        /// </summary>
        private async void OnSaveUserSettingsTapped()
        {
            if (!SavingSettings)
            {
                SavingSettings = true;
                SaveSettingsTapped.RaiseCanExecuteChanged();

                try
                {
                    if (TemplateSettings != null)
                    {
                        await modelProvider.SaveAppSettings(TemplateSettings);
                        modelProvider.SetApplicationSettings(TemplateSettings);
                    }
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }

                SavingSettings = false;
                SaveSettingsTapped.RaiseCanExecuteChanged();
            }
        }

        public AppSettings TemplateSettings
        {
            get { return devSettings; }
            set { SetProperty(ref devSettings, value); }
        }

        public bool SavingSettings
        {
            get { return savingsettigns; }
            set { SetProperty(ref savingsettigns, value); }
        }

        public DelegateCommand SaveSettingsTapped { get; set; }

        /// <summary>
        /// Before settings load, or for an index other than 0 or 1, only the index is stored and
        /// MeasuringUnits is left unchanged; nothing is saved until the save command runs.
        /// </summary>
        public int SelectedUnitIndex
        {
            get { return selectedUnitIndex; }
            set { 
                SetProperty(ref selectedUnitIndex, value);


                if(devSettings != null)
                {
                    if (value == 0)
                    {
                        devSettings.MeasuringUnits = UnitSystem.Mertic;
                    }
                    else if(value == 1)
                    {
                        devSettings.MeasuringUnits = UnitSystem.Imperial;
                    }
                }
            }
        }


        public ObservableCollection<string> AvailableUnits
        {
            get { return availableUnits; }
            set
            {
                SetProperty(ref availableUnits, value);
            }
        }
    }
}
