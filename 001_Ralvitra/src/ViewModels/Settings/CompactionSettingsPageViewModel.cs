/*
 * Backs a settings page where four compaction checks (target emoduli, deflection, delta deflection
 * and target corrected emoduli) are each switched on or off, with a drops-required flag, a drops
 * count and target values shown in the user's measuring units. On navigation to the page,
 * OnPageLoad fetches the stored UserCompactionSettings or creates one with defaults. It then
 * copies the flags into view-model properties and turns the numbers into display strings. The
 * Value setters convert edits back into that same settings object, and the tap handlers flip
 * view-model flags and mirror them into it once it is loaded. The object is saved when the user
 * leaves the page, or by the save command, which then navigates back.
 */
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using System;
using Ralvitra.ViewModels.Base;
using System.Threading.Tasks;

namespace Ralvitra.ViewModels.Settings
{
    /// <summary>
    /// The single UserCompactionSettings held in CompactionSettings is the state that every handler
    /// and setter writes into, so view-model properties and the model stay in step only through the
    /// mirroring code in this class.
    /// </summary>
    public class CompactionSettingsPageViewModel : BasePageViewModel, ICompactionSettingsPageViewModel
    {
        private readonly IModelProvider modelProvider;
        private readonly INavigationService navigationService;
        /// <summary>
        /// Backs SavingSettings, which the save command's can-execute check reads to block a second
        /// save while one is running.
        /// </summary>
        private bool savingsettigns;
        private UserCompactionSettings settings;
        private bool disabledSelected;
        /// <summary>
        /// Unit system used both to format the display strings and to convert edited strings back.
        /// Until OnPageLoad reads the application settings, it holds the enum's default value.
        /// </summary>
        private Ralvitra.Model.App.UnitSystem units;
        private bool emoduliSelected;
        public DelegateCommand SaveCompactionSettingsCommmand { get; set; }
        private bool targetEmoduliDropsRequired;
        private int targetEmoduliDropsRequiredCount;
        private string targetEmoduliValue;
        private string targetEmoduliLabel;
        private bool deflectionSelected;
        private bool deflectionDropsRequired;
        private int deflectionDropsRequiredCount;
        private string deflectionValue;
        private string deflectionLabel;
        private bool deltaDeflectionSelected;
        private bool deltaDeflectionDropsRequired;
        private int deltaDeflectionDropsRequiredCount;
        private bool targetCorrectedEmoduliSelected;
        private bool targetCorrectedEmoduliDropsRequired;
        private int targetCorrectedEmoduliDropsRequiredCount;
        private string targetCorrectedEmoduliOneValue;
        private string targetCorrectedEmoduliOneLabel;
        private string targetCorrectedEmoduliTwoValue;
        private string targetCorrectedEmoduliTwoLabel;
        private string targetCorrectedEmoduliTopLayerThicknessValue;
        private string targetCorrectedEmoduliTopLayerThicknessLabel;

        public CompactionSettingsPageViewModel(INavigationService navigationService, IModelProvider modelProvider)
        {
            this.modelProvider = modelProvider;
            this.navigationService = navigationService;

            // The can-execute lambda is only re-queried when RaiseCanExecuteChanged is called,
            // which OnSaveUserSettingsTapped does after each change to SavingSettings.
            this.SaveCompactionSettingsCommmand = new DelegateCommand(OnSaveUserSettingsTapped, () => !SavingSettings);
            this.DisabledTapped = new DelegateCommand(OnDisabledTapped);
            this.EmoduliTapped = new DelegateCommand(OnEmoduliTapped);
            this.EmoduliInfoTapped = new DelegateCommand(OnEmoduliInfoTapped);
            this.EmoduliDropsRequiredTapped = new DelegateCommand(OnEmoduliDropsRequiredTapped);
            this.DeflectionTapped = new DelegateCommand(OnDeflectionTapped);
            this.DeflectionInfoTapped = new DelegateCommand(OnDeflectionInfoTapped);
            this.DeflectionDropsRequiredTapped = new DelegateCommand(OnDeflectionDropsRequiredTapped);
            this.DeltaDeflectionTapped = new DelegateCommand(OnDeltaDeflectionTapped);
            this.DeltaDeflectionInfoTapped = new DelegateCommand(OnDeltaDeflectionInfoTapped);
            this.DeltaDeflectionDropsRequiredTapped = new DelegateCommand(OnDeltaDeflectionDropsRequiredTapped);
            this.TargetCorrectedEmoduliTapped = new DelegateCommand(OnTargetCorrectedEmoduliTapped);
            this.TargetCorrectedEmoduliInfoTapped = new DelegateCommand(OnTargetCorrectedEmoduliInfoTapped);
            this.TargetCorrectedEmoduliDropsRequiredTapped = new DelegateCommand(OnTargetCorrectedEmoduliDropsRequiredTapped);
        }

        /// <summary>
        /// The view-model flag is flipped first and its new value copied into the model, so both
        /// agree after the tap. The DropsRequired property setters do not touch the model, so this
        /// handler is where the model value is written.
        /// </summary>
        private void OnTargetCorrectedEmoduliDropsRequiredTapped()
        {
            // target corrected emoduli drops required tapped
            TargetCorrectedEmoduliDropsRequired = !TargetCorrectedEmoduliDropsRequired;
            if (CompactionSettings!=null)
            {
                CompactionSettings.TargetCorrectedEmoduliDropsRequired = this.TargetCorrectedEmoduliDropsRequired;
            }
        }

        /// <summary>
        /// Selecting a check always clears DisabledSelected. The model flag is negated from its own
        /// value rather than copied from TargetCorrectedEmoduliSelected, so the two move together
        /// as long as they start equal, which OnPageLoad sets up.
        /// </summary>
        private void OnTargetCorrectedEmoduliTapped()
        {
            // target corrected emoduli enable
            DisabledSelected = false;
            TargetCorrectedEmoduliSelected = !TargetCorrectedEmoduliSelected;
            // The model write is skipped while CompactionSettings is null.
            if (CompactionSettings != null)
            {
                CompactionSettings.TargetCorrectedEmoduliSelected = !CompactionSettings.TargetCorrectedEmoduliSelected;
            }
        }

        private void OnDeltaDeflectionDropsRequiredTapped()
        {
            // delta deflection drops required tapped
            DeltaDeflectionDropsRequired = !DeltaDeflectionDropsRequired;
            if (CompactionSettings != null)
            {
                CompactionSettings.DeltaDeflectionDropsRequired = this.DeltaDeflectionDropsRequired;
            }
        }

        private void OnDeflectionDropsRequiredTapped()
        {
            // deflection drops required tapped
            DeflectionDropsRequired = !DeflectionDropsRequired;
            if (CompactionSettings != null)
            {
                CompactionSettings.TargetDeflectionDropsRequired = this.DeflectionDropsRequired;
            }
        }

        private void OnEmoduliDropsRequiredTapped()
        {
            // emoduli drops required tapped
            TargetEmoduliDropsRequired = !TargetEmoduliDropsRequired;
            if (CompactionSettings != null)
            {
                CompactionSettings.TargetEmoduliDropsRequired = this.TargetEmoduliDropsRequired;
            }
        }

        /// <summary>
        /// Opens a formula popup by page name; the catch reports any navigation failure to App
        /// Center instead of letting it escape this async void handler.
        /// </summary>
        private async void OnTargetCorrectedEmoduliInfoTapped()
        {
            // display target corrected emoduli formula popup
            try
            {
                await navigationService.NavigateAsync($"TargetCorrectedEmoduliFormulaPopupPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnDeltaDeflectionInfoTapped()
        {
            // display delta deflection formula popup
            try
            {
                await navigationService.NavigateAsync($"DeltaDeflectionFormulaPopupPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnDeflectionInfoTapped()
        {
            // display deflection formula popup
            try
            {
                await navigationService.NavigateAsync($"DeflectionFormulaPopupPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnEmoduliInfoTapped()
        {
            // display emoduli formula popup
            try
            {              
                await navigationService.NavigateAsync($"EmoduliFormulaPopupPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void OnDeltaDeflectionTapped()
        {
            // delta deflection enable
            this.DisabledSelected = false;
            this.DeltaDeflectionSelected = !this.DeltaDeflectionSelected;
            // The same null case applies here: with CompactionSettings unset, the model write is skipped.
            if (this.CompactionSettings != null)
            {
                this.CompactionSettings.DeltaDeflectionSelected = !this.CompactionSettings.DeltaDeflectionSelected;
            }
        }

        /// <summary>
        /// Not stored in the model: OnPageLoad derives it from the four Selected flags, and
        /// OnDisabledTapped is the only code that can set it to true.
        /// </summary>
        public bool DisabledSelected
        {
            get => disabledSelected;
            set { SetProperty(ref disabledSelected, value); }
        }

        /// <summary>
        /// Same pattern as the other check toggles, except that the model property mirrored here is
        /// TargetDeflectionSelected.
        /// </summary>
        private void OnDeflectionTapped()
        {
            // deflection enable
            this.DeflectionSelected = !this.DeflectionSelected;
            this.DisabledSelected = false;
            if (this.CompactionSettings != null)
            {
                this.CompactionSettings.TargetDeflectionSelected = !this.CompactionSettings.TargetDeflectionSelected; 
            }
        }

        public bool EmoduliSelected
        {
            get => emoduliSelected;
            set { SetProperty(ref emoduliSelected, value); }
        }

        private void OnEmoduliTapped()
        {
            // emoduli enable
            EmoduliSelected = !EmoduliSelected;
            DisabledSelected = false;
            if (this.CompactionSettings != null)
            {
                this.CompactionSettings.TargetEmoduliSelected = !this.CompactionSettings.TargetEmoduliSelected;
            }
        }

        /// <summary>
        /// Turning Disabled on clears all four checks in the model and the view model. Turning it
        /// off restores nothing. For example, with emoduli and deflection both on, two taps leave
        /// all four checks off.
        /// </summary>
        private void OnDisabledTapped()
        {
            // analysis disabled tapped
            DisabledSelected = !DisabledSelected;
            if (DisabledSelected)
            {
                if (this.CompactionSettings != null)
                {
                    this.CompactionSettings.DeltaDeflectionSelected = false;
                    this.CompactionSettings.TargetEmoduliSelected = false;
                    this.CompactionSettings.TargetDeflectionSelected = false;
                    this.CompactionSettings.TargetCorrectedEmoduliSelected = false;
                }
                this.EmoduliSelected = false;
                this.DeflectionSelected = false;
                this.DeltaDeflectionSelected = false;
                this.TargetCorrectedEmoduliSelected = false;
            }
        }

        /// <summary>
        /// Null until OnPageLoad assigns it, so taps and edits made before loading finishes change
        /// only the view-model properties.
        /// </summary>
        public UserCompactionSettings CompactionSettings
        {
            get => settings;
            set
            {
                SetProperty(ref settings, value);
            }
        }


        public bool SavingSettings
        {
            get => savingsettigns;
            set { SetProperty(ref savingsettigns, value); }
        }

        /// <summary>
        /// Saves on leaving the page. Because the method is async void, base.OnNavigatedFrom runs
        /// only after the save has finished or failed, and a failure is reported, not rethrown.
        /// </summary>
        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // save for the when the use navigates from the page
                if (this.CompactionSettings != null)
                {
                    await modelProvider.SaveRalvitraUserCompactionSettings(this.CompactionSettings);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            // base on navigated from
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// The base call runs before loading, and the await lets OnNavigatedTo return to Prism
        /// while the settings are still being fetched.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // base on navigated to
            base.OnNavigatedTo(parameters);

            // page on load
            await OnPageLoad();
        }

        /// <summary>
        /// Re-entry guard for OnPageLoad; it is set and cleared only there.
        /// </summary>
        bool loading = false;

        private async Task OnPageLoad()
        {
            // A second navigation to the page while a load is still awaiting skips the load
            // instead of running two loads that both assign the properties.
            if (!this.loading)
            {
                this.loading = true;
                try
                {
                    UserCompactionSettings uSettings = await modelProvider.GetCompactionSettings();
                    // When no settings are stored, a record with fixed defaults is created, and
                    // its id is written to the app system record so later reads find it.
                    if (uSettings == null)
                    {
                        var info = await modelProvider.GetApllicationInformation();
                        uSettings = new UserCompactionSettings()
                        {
                            AppSystemId = info.AppSystemId,

                            TargetEmoduli = 50.0,
                            TargetPercentageEmoduli = 0.95,
                            EmoduliComparison = Model.Compaction.CompactionComparisonType.MoreOrEqual,

                            TargetDeflection = 2.0,
                            TargetPercentageDeflection = 1.1,
                            DeflectionComparison = Model.Compaction.CompactionComparisonType.LessOrEqual,

                            TargetPercentageDeltaDeflection = 3.0,
                            DeltaDeflectionComparison = Model.Compaction.CompactionComparisonType.LessOrEqual,

                            TargetCorrectedEmoduli = 50.0,
                            TargetCorrectedEmoduliOne = 40.0,
                            TargetCorrectedEmoduliTwo = 30.0,
                            TargetCorrectedEmoduliTopLayerThickness = 200.0,
                            TargetCorrectedEmoduliComparison = Model.Compaction.CompactionComparisonType.MoreOrEqual
                        };
                        // The id is read only after this call, so info.CompactionSettingsId gets
                        // whatever value the create leaves on uSettings.
                        await modelProvider.CreateRalvitraUserCompactionSettings(uSettings);

                        // link the settings to the app system
                        info.CompactionSettingsId = uSettings.UserCompactionSettingsId;
                        await modelProvider.SaveAppSystem(info);
                    }

                    // compaction settings
                    CompactionSettings = uSettings;
                    // Disabled is shown only when no check is selected. For example, with just
                    // TargetDeflectionSelected true it is false, and DeflectionSelected is true.
                    DisabledSelected = !uSettings.TargetEmoduliSelected
                        && !uSettings.TargetDeflectionSelected
                        && !uSettings.DeltaDeflectionSelected
                        && !uSettings.TargetCorrectedEmoduliSelected;
                    EmoduliSelected = uSettings.TargetEmoduliSelected;
                    DeflectionSelected = uSettings.TargetDeflectionSelected;
                    DeltaDeflectionSelected = uSettings.DeltaDeflectionSelected;
                    TargetCorrectedEmoduliSelected = uSettings.TargetCorrectedEmoduliSelected;

                    // measuring units
                    var appSet = await modelProvider.GetApplicationSettings();
                    // Units must be read before any Value property is set below, because those
                    // setters convert back using units and would otherwise use the stale default.
                    units = appSet.MeasuringUnits;

                    // Setting a Value property also runs its setter, which writes the
                    // converted-back number into CompactionSettings, so loading replaces each
                    // stored target with its display round-trip value.
                    TargetEmoduliValue = UnitsUtils.PressureMpaConvert(uSettings.TargetEmoduli, units);
                    TargetEmoduliLabel = UnitsUtils.PressureMpaLabel(units);
                    // The DropsRequired flags go through setters that leave the model alone, while
                    // the Count setters write the same loaded number straight back.
                    TargetEmoduliDropsRequired = uSettings.TargetEmoduliDropsRequired;
                    TargetEmoduliDropsRequiredCount = uSettings.TargetEmoduliDropsRequiredCount;
                    DeflectionValue = UnitsUtils.DeflectionConvert(uSettings.TargetDeflection, units);
                    DeflectionLabel = UnitsUtils.DeflectionLabel(units);
                    DeflectionDropsRequired = uSettings.TargetDeflectionDropsRequired;
                    DeflectionDropsRequiredCount = uSettings.TargetDeflectionDropsRequiredCount;
                    DeltaDeflectionDropsRequired = uSettings.DeltaDeflectionDropsRequired;
                    DeltaDeflectionDropsRequiredCount = uSettings.DeltaDeflectionDropsRequiredCount;
                    TargetCorrectedEmoduliDropsRequired = uSettings.TargetCorrectedEmoduliDropsRequired;
                    TargetCorrectedEmoduliDropsRequiredCount = uSettings.TargetCorrectedEmoduliDropsRequiredCount;
                    TargetCorrectedEmoduliOneValue = UnitsUtils.PressureMpaConvert(uSettings.TargetCorrectedEmoduliOne, units);
                    TargetCorrectedEmoduliOneLabel = UnitsUtils.PressureMpaLabel(units);
                    TargetCorrectedEmoduliTwoValue = UnitsUtils.PressureMpaConvert(uSettings.TargetCorrectedEmoduliTwo, units);
                    TargetCorrectedEmoduliTwoLabel = UnitsUtils.PressureMpaLabel(units);
                    TargetCorrectedEmoduliTopLayerThicknessValue = UnitsUtils.DistaceMmConvert(uSettings.TargetCorrectedEmoduliTopLayerThickness, units);
                    TargetCorrectedEmoduliTopLayerThicknessLabel = UnitsUtils.DistanceMmLabel(units);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
                // Cleared after the catch as well, so a failed load can be retried on the next
                // navigation to the page.
                this.loading = false;
            }
        }

        public bool TargetEmoduliDropsRequired
        {
            get => this.targetEmoduliDropsRequired;
            set
            {
                SetProperty(ref this.targetEmoduliDropsRequired, value);
            }
        }

        /// <summary>
        /// Unlike the DropsRequired flags, counts are mirrored into the model directly by this
        /// setter, so a bound entry updates the stored value on every change.
        /// </summary>
        public int TargetEmoduliDropsRequiredCount
        {
            get => this.targetEmoduliDropsRequiredCount;
            set
            {
                SetProperty(ref this.targetEmoduliDropsRequiredCount, value);
                if (this.CompactionSettings!=null)
                {
                    this.CompactionSettings.TargetEmoduliDropsRequiredCount = value;
                }
            }
        }

        /// <summary>
        /// Edits arrive as strings in the display units and are stored through PressureConvertBack,
        /// so the model keeps the converted value while the string stays as typed.
        /// </summary>
        public string TargetEmoduliValue
        {
            get => targetEmoduliValue;
            set
            {
                SetProperty(ref targetEmoduliValue, value);

                if (CompactionSettings!=null)
                {
                    CompactionSettings.TargetEmoduli = UnitsUtils.PressureConvertBack(value, units);
                }
            }
        }

        public string TargetEmoduliLabel
        {
            get => targetEmoduliLabel;
            set
            {
                SetProperty(ref targetEmoduliLabel, value);
            }
        }

        /// <summary>
        /// Blocks repeated saves with SavingSettings, raising CanExecuteChanged after each change
        /// so a bound button disables and re-enables.
        /// </summary>
        private async void OnSaveUserSettingsTapped()
        {
            if (!this.SavingSettings && !this.SavingSettings)
            {
                // set is saving settings
                SavingSettings = true;
                ((DelegateCommandBase)this.SaveCompactionSettingsCommmand).RaiseCanExecuteChanged();

                try
                {
                    if (this.CompactionSettings != null)
                    {
                        // On success the flag is reset before GoBackAsync, so the command is
                        // usable again if the page stays on the navigation stack.
                        await modelProvider.SaveRalvitraUserCompactionSettings(this.CompactionSettings);
                        SavingSettings = false;
                        ((DelegateCommandBase)this.SaveCompactionSettingsCommmand).RaiseCanExecuteChanged();

                        //go back
                        await navigationService.GoBackAsync();
                    }
                }
                catch (Exception ex)
                {
                    // On failure the error is reported, the command is re-enabled and the page
                    // stays open so the user can try again.
                    Crashes.TrackError(ex);
                    SavingSettings = false;
                    ((DelegateCommandBase)this.SaveCompactionSettingsCommmand).RaiseCanExecuteChanged();
                }
            }
        }

        public DelegateCommand DisabledTapped { get; }
        public DelegateCommand EmoduliTapped { get; }
        public DelegateCommand EmoduliInfoTapped { get; }
        public DelegateCommand EmoduliDropsRequiredTapped { get; set; }
        public DelegateCommand DeflectionTapped { get; }
        public DelegateCommand DeflectionInfoTapped { get; }
        public DelegateCommand DeflectionDropsRequiredTapped { get; set; }
        public DelegateCommand DeltaDeflectionTapped { get; }
        public DelegateCommand DeltaDeflectionInfoTapped { get; }
        public DelegateCommand DeltaDeflectionDropsRequiredTapped { get; set; }
        public DelegateCommand TargetCorrectedEmoduliTapped { get; }
        public DelegateCommand TargetCorrectedEmoduliInfoTapped { get; }
        public DelegateCommand TargetCorrectedEmoduliDropsRequiredTapped { get; set; }

        public bool DeflectionSelected { get => this.deflectionSelected; set { SetProperty(ref this.deflectionSelected, value); } }

        /// <summary>
        /// Edits are stored through DeflectionConvertBack with the units that OnPageLoad read.
        /// </summary>
        public string DeflectionValue { get => this.deflectionValue; set
            {
                SetProperty(ref this.deflectionValue, value);
                if (CompactionSettings != null)
                {
                    CompactionSettings.TargetDeflection = UnitsUtils.DeflectionConvertBack(value, units);
                }
            }
        }

        public string DeflectionLabel { get => this.deflectionLabel; set { SetProperty(ref this.deflectionLabel, value); } }
        public int DeflectionDropsRequiredCount { get => this.deflectionDropsRequiredCount; set
            {
                SetProperty(ref this.deflectionDropsRequiredCount, value);
                if (this.CompactionSettings!=null)
                {
                    this.CompactionSettings.TargetDeflectionDropsRequiredCount = value;
                }
            }
        }

        /// <summary>
        /// View state only. The model's TargetDeflectionDropsRequired is written in
        /// OnDeflectionDropsRequiredTapped, not here.
        /// </summary>
        public bool DeflectionDropsRequired { get => this.deflectionDropsRequired; set
            {
                SetProperty(ref this.deflectionDropsRequired, value);                
            }
        }

        public int DeltaDeflectionDropsRequiredCount { get => deltaDeflectionDropsRequiredCount; set
            {
                SetProperty(ref this.deltaDeflectionDropsRequiredCount, value);
                if (this.CompactionSettings != null)
                {
                    this.CompactionSettings.DeltaDeflectionDropsRequiredCount = value;
                }
            }
        }

        public bool DeltaDeflectionDropsRequired { get => deltaDeflectionDropsRequired; set { SetProperty(ref this.deltaDeflectionDropsRequired, value); } }
        public bool DeltaDeflectionSelected { get => deltaDeflectionSelected; set { SetProperty(ref this.deltaDeflectionSelected, value); } }
        /// <summary>
        /// Mirrored into the model on every set, like the other count properties.
        /// </summary>
        public int TargetCorrectedEmoduliDropsRequiredCount { get => targetCorrectedEmoduliDropsRequiredCount; set
            {
                SetProperty(ref this.targetCorrectedEmoduliDropsRequiredCount, value);
                if (this.CompactionSettings != null)
                {
                    this.CompactionSettings.TargetCorrectedEmoduliDropsRequiredCount = value;
                }
            }
        }
        public bool TargetCorrectedEmoduliDropsRequired { get => targetCorrectedEmoduliDropsRequired; set {
                SetProperty(ref this.targetCorrectedEmoduliDropsRequired, value);
            }
        }
        public bool TargetCorrectedEmoduliSelected { get => targetCorrectedEmoduliSelected; set { SetProperty(ref this.targetCorrectedEmoduliSelected, value); } }
        public string TargetCorrectedEmoduliOneValue
        {
            get => targetCorrectedEmoduliOneValue; set
            {
                SetProperty(ref this.targetCorrectedEmoduliOneValue, value);
                if (CompactionSettings!=null)
                {
                    CompactionSettings.TargetCorrectedEmoduliOne = UnitsUtils.PressureConvertBack(value, units);
                }
            }
        }
        public string TargetCorrectedEmoduliOneLabel { get => targetCorrectedEmoduliOneLabel; set { SetProperty(ref this.targetCorrectedEmoduliOneLabel, value); } }
        public string TargetCorrectedEmoduliTwoValue { get => targetCorrectedEmoduliTwoValue; set
            {
                SetProperty(ref this.targetCorrectedEmoduliTwoValue, value);
                if (CompactionSettings!=null)
                {
                    CompactionSettings.TargetCorrectedEmoduliTwo = UnitsUtils.PressureConvertBack(value, units);
                }
            }
        }
        public string TargetCorrectedEmoduliTwoLabel { get => targetCorrectedEmoduliTwoLabel; set { SetProperty(ref this.targetCorrectedEmoduliTwoLabel, value); } }
        /// <summary>
        /// Unlike the pressure and deflection setters, this one also skips the model write when the
        /// new value is null, so the stored thickness stays unchanged.
        /// </summary>
        public string TargetCorrectedEmoduliTopLayerThicknessValue { get => targetCorrectedEmoduliTopLayerThicknessValue; set
            {
                SetProperty(ref this.targetCorrectedEmoduliTopLayerThicknessValue, value);
                if (CompactionSettings != null && value!=null)
                {
                    CompactionSettings.TargetCorrectedEmoduliTopLayerThickness = UnitsUtils.DistaceMmConvertBack(value, units);
                }
            }
        }
        public string TargetCorrectedEmoduliTopLayerThicknessLabel { get => targetCorrectedEmoduliTopLayerThicknessLabel; set { SetProperty(ref this.targetCorrectedEmoduliTopLayerThicknessLabel, value); } }
    }
}
