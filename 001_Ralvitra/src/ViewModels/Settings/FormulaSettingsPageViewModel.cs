/*
 * Backs the page that edits calculation settings: the calculation type (Field or Lab), the field
 * Poisson's ratio, the field stress distribution and the lab mold height. OnNavigatedTo loads the
 * device and calculation settings records, creating and linking each one to the application record
 * if it is missing, and then fills the bound properties. The property setters write each edit
 * straight into those same record objects. The records are saved when the save command runs and
 * again when the page is left. Errors from storage calls are reported to App Center Crashes rather
 * than rethrown.
 */
using System;
using Ralvitra.Model.Settings;
using Ralvitra.ViewModels.Base;
using Ralvitra.Services.DataAccess;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Microsoft.AppCenter.Crashes;
using Ralvitra.Model.App;
using Ralvitra.ViewModels.Common;

namespace Ralvitra.ViewModels.Settings
{
    /// <summary>
    /// The page binds to its properties rather than to the records, so the records are only changed
    /// through the setters and the two calculation-type commands.
    /// </summary>
    public class FormulaSettingsPageViewModel : BasePageViewModel, IFormulaSettingsPageViewModel
    {
        #region == Fields ===

        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;
        private readonly IPageDialogService dialogService;
        /// <summary>
        /// Backs SavingSettings, which both the save command's CanExecute and the save handler
        /// check, so a second tap cannot start an overlapping save.
        /// </summary>
        private bool savingsettigns;
        private UserDeviceSettings devSettings;
        private UserCalculationSettings calculationSettings;
        /// <summary>
        /// Together with fieldStressDistribution, this holds the value shown on the page, while the
        /// setters copy the same value into both settings records.
        /// </summary>
        private double fieldRatio;
        private double fieldStressDistribution;
        private CalculationType calculation;
        /// <summary>
        /// Read from the application settings on every OnNavigatedTo. The MoldHeightValue setter
        /// uses it to turn the text back into a number, so it must be set before MoldHeightValue is
        /// assigned.
        /// </summary>
        private UnitSystem units;
        /// <summary>
        /// Paired with lablTapped as selection flags for the two calculation-type buttons. The
        /// Calculation setter keeps them opposite for Field and Lab.
        /// </summary>
        private bool filedTapped;
        private bool lablTapped;
        private string moldHeightValue;
        private string moldHeightLabel;
        /// <summary>
        /// Starts true so the Lab notice shows on the first Lab tap only, once for each instance of
        /// this view model.
        /// </summary>
        private bool warningShown = true;

        #endregion

        #region == Constructors ===

        public FormulaSettingsPageViewModel(INavigationService navigationService, 
                                            IModelProvider modelProvider,
                                            IPageDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;

            // Disabled while SavingSettings is true. Each change to that flag is followed by
            // RaiseCanExecuteChanged so the bound button re-reads this predicate.
            this.SaveSettingsTapped = new DelegateCommand(this.OnSaveUserSettingsTapped, () => !this.SavingSettings);

            this.FieldCalculationTypeTapped = new DelegateCommand(OnFieldCalculationTypeTapped);
            this.LabCalculationTypeTapped = new DelegateCommand(OnLabCalculationTypeTapped);

            this.FormulaInfoTapped = new DelegateCommand(OnFormulaInfoTapped);
        }

        private async void OnFormulaInfoTapped()
        {
            await this.navigationService.NavigateAsync("FormulaPopupPage");
        }

        private async void OnLabCalculationTypeTapped()
        {
            this.Calculation = CalculationType.Lab;
            // Assumes CalculationSettings is already loaded. If the button is tapped before
            // OnNavigatedTo has assigned it, this line throws.
            this.CalculationSettings.Calculation = this.Calculation;

            // The type is switched and written before the alert is awaited, so the choice stands
            // whatever the user does with the dialog.
            if (this.warningShown)
            {
                await this.dialogService.DisplayAlertAsync("Information", "This calculation will only use Geophone 1", "OK");
                this.warningShown = false;
            }
        }

        private void OnFieldCalculationTypeTapped()
        {
            this.Calculation = CalculationType.Field;
            this.CalculationSettings.Calculation = this.Calculation;
        }

        private async void OnSaveUserSettingsTapped()
        {
            // Repeats the CanExecute check, because the handler can still be called directly while
            // a save is running.
            if (!SavingSettings)
            {

                SavingSettings = true;
                // Sets the flag first and then raises the event, so the button is disabled before
                // the first await gives control back to the UI.
                SaveSettingsTapped.RaiseCanExecuteChanged();

                try
                {
                    if (UserDeviceSettings != null)
                    {
                        await modelProvider.SaveRalvitraUserDeviceSettings(UserDeviceSettings);
                    }

                    if (CalculationSettings != null)
                    {
                        await modelProvider.SaveRalvitraUserCalculationSettings(CalculationSettings);
                    }

                }
                catch (Exception ex)
                {
                    // Swallowing the error here means the lines below always run, so
                    // SavingSettings is reset even when a save fails.
                    Crashes.TrackError(ex);
                }

                SavingSettings = false;
                SaveSettingsTapped.RaiseCanExecuteChanged();
            }
        }


        /// <summary>
        /// Persists any edits when the user leaves without tapping save. async void means the
        /// caller does not wait, and base.OnNavigatedFrom runs only after both saves finish or
        /// fail.
        /// </summary>
        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                if (UserDeviceSettings != null)
                {
                    await modelProvider.SaveRalvitraUserDeviceSettings(UserDeviceSettings);
                }

                if (CalculationSettings != null)
                {
                    await modelProvider.SaveRalvitraUserCalculationSettings(CalculationSettings);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            base.OnNavigatedFrom(parameters);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // The application record is read every time because both creation branches below
                // write the new record's id into it.
                var info = await modelProvider.GetApllicationInformation();
                var uSettings = await modelProvider.GetDeviceSettings();

                // First run: a device settings record is created, its generated
                // UserDeviceSettingsId is stored in the application record, and that record is
                // saved so the link persists.
                if (uSettings == null)
                {
                    uSettings = new UserDeviceSettings
                    {
                        AppSystemId = info.AppSystemId
                    };

                    await modelProvider.CreateRalvitraUserDeviceSettings(uSettings);

                    info.DeviceSettingsId = uSettings.UserDeviceSettingsId;
                    await modelProvider.SaveAppSystem(info);
                }

                UserDeviceSettings = uSettings;


                var cs = await modelProvider.GetCalculationSettings();

                // Same pattern for calculation settings. The defaults are Field type, 0.35 for
                // both Poisson's ratios, 2.0 stress distribution and 114.0 mold height, and
                // CalculationSettingsId is linked back the same way.
                if (cs == null)
                {
                    cs = new UserCalculationSettings
                    {
                        AppSystemId = info.AppSystemId,
                        Calculation = CalculationType.Field,
                        FieldPoissonsRatio = 0.35d,
                        FieldStressDistribution = 2.0d,
                        LabMoldHight = 114.0d,
                        LabPoissonsRatio = 0.35
                    };

                    await modelProvider.CreateRalvitraUserCalculationSettings(cs);

                    info.CalculationSettingsId = cs.UserCalculationSettingsId;
                    await modelProvider.SaveAppSystem(info);
                }

                var set = await this.modelProvider.GetApplicationSettings();

                this.units = set.MeasuringUnits;

                // The mold height shows as text in the user's units. Because CalculationSettings
                // is still null on a first visit, this assignment writes nothing back into cs at
                // that point.
                MoldHeightValue = UnitsUtils.DistaceMmConvert(cs.LabMoldHight, this.units);
                MoldHeightLabel = UnitsUtils.DistanceMmLabel(this.units);

                // Must be assigned before Calculation, FieldRatio and FieldStressDistribution
                // below, because those setters write into CalculationSettings only when it is not
                // null.
                CalculationSettings = cs;

                Calculation = calculationSettings.Calculation;

                // UserDeviceSettings is already set, so this also copies the ratio into its
                // PoissonsRatio, and the next line does the same for StressDistribution.
                this.FieldRatio = CalculationSettings.FieldPoissonsRatio;
                this.FieldStressDistribution = CalculationSettings.FieldStressDistribution;


            }
            catch (Exception e)
            {

                Crashes.TrackError(e);
            }
        }

        #endregion

        #region == Public Properties ===

        public UserCalculationSettings CalculationSettings
		{
			get => this.calculationSettings;
			set => this.SetProperty(ref this.calculationSettings, value);
		}

        public UserDeviceSettings UserDeviceSettings
		{
			get => this.devSettings;
			set => this.SetProperty(ref this.devSettings, value);
		}

		public bool SavingSettings
		{
			get => this.savingsettigns;
			set => this.SetProperty(ref this.savingsettigns, value);
		}

        public DelegateCommand SaveSettingsTapped { get; }
        public DelegateCommand FormulaInfoTapped { get; }
        public DelegateCommand FieldCalculationTypeTapped { get; }
        public DelegateCommand LabCalculationTypeTapped { get; }

        public double FieldRatio
        {
            get => this.fieldRatio;
            set 
            {
                this.SetProperty(ref this.fieldRatio, value);

                // Each null check lets the property be set before the records are loaded, so only
                // the displayed value changes in that case.
                if (this.UserDeviceSettings != null)
                {
                    this.UserDeviceSettings.PoissonsRatio = value;
                }

                if (this.CalculationSettings != null)
                {
                    this.CalculationSettings.FieldPoissonsRatio = value;
                }
            }
        }

        public double FieldStressDistribution
        {
            get => this.fieldStressDistribution;
            set
            {
                this.SetProperty(ref this.fieldStressDistribution, value);

                if (this.UserDeviceSettings  != null)
                {
                    this.UserDeviceSettings.StressDistribution = value;
                }

                if (this.CalculationSettings != null)
                {
                    this.CalculationSettings.FieldStressDistribution = value;
                }

            }
        }

        public CalculationType Calculation
        {
            get => this.calculation;
            set
            {
                this.SetProperty(ref this.calculation, value);

                // The two checks set one flag and clear the other. A value other than Field or Lab
                // leaves both flags as they were.
                if (this.calculation  == CalculationType.Field)
                {
                    this.FiledTapped = true;
                    this.LablTapped = false;
                }

                if (this.calculation  == CalculationType.Lab)
                {
                    this.FiledTapped = false;
                    this.LablTapped = true;
                }
            }
        }

        public bool FiledTapped
        {
            get => this.filedTapped;
            set => this.SetProperty(ref this.filedTapped, value);
            
        }

        public bool LablTapped
        {
            get => this.lablTapped;
            set  => this.SetProperty(ref this.lablTapped, value);
            
        }

        public string MoldHeightValue
        {
            get => this.moldHeightValue;
            set
            {
                this.SetProperty(ref this.moldHeightValue, value);

                // A null text is skipped. Any other text is converted back with the current units,
                // for example through the string produced at load time.
                if (this.CalculationSettings != null && value != null)
                {
                    this.CalculationSettings.LabMoldHight = UnitsUtils.DistaceMmConvertBack(value, this.units);
                }
            }
        }

        public string MoldHeightLabel
        {
            get => this.moldHeightLabel;
            set => this.SetProperty(ref this.moldHeightLabel, value);
        }
        #endregion
    }
}
