/*
 * Backs the settings menu page: each command opens one settings sub-page through Prism navigation
 * by its registered page name, and HasProLicense is refreshed every time the page is shown.
 * Navigation and license errors are sent to App Center Crashes rather than rethrown, so a failed
 * tap or lookup leaves the menu usable.
 */
using System;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Microsoft.AppCenter.Crashes;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Common;

namespace Ralvitra.ViewModels.Settings
{
    public class MainSettingsPageViewModel : BasePageViewModel, IMainSettingsPageViewModel
    {
		#region == Fields ===

        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;
        /// <summary>
        /// dialogService is stored here but not used by the code shown in this class.
        /// </summary>
        private readonly IPageDialogService dialogService;
        /// <summary>
        /// Stays false until the first license check succeeds, and keeps its last value if a later
        /// check throws.
        /// </summary>
        private bool hasProLicense;

        #endregion

        #region == Constructors ===

        public MainSettingsPageViewModel(INavigationService navigationService, 
                                         IPageDialogService dialogService,
                                         IModelProvider modelProvider)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;

            // Each command has no CanExecute predicate, so all menu entries stay enabled at all
            // times.
            this.GeneralSettingsTapped = new DelegateCommand(this.OnGeneralSettingsTapped);
            this.DataAcquisitionSettingsTapped = new DelegateCommand(this.OnDataAcquisitionSettingsTapped);
            this.MechanicalSettingsTapped = new DelegateCommand(this.OnMechanicalSettingsTapped);
            this.CalculationSettingsTapped = new DelegateCommand(this.OnCalculationSettingsTapped);
            this.StatisticsSettingsTapped = new DelegateCommand(this.OnStatisticsSettingsTapped);
            this.CompactionSettingsTapped = new DelegateCommand(this.OnCompactionSettingsTapped);
            this.LicensesTapped = new DelegateCommand(this.OnLicensesTapped);
        }

        /// <summary>
        /// Every handler follows the same shape: await NavigateAsync with a page name, and report
        /// any exception. async void lets the command fire without blocking the tap.
        /// </summary>
        private async void OnLicensesTapped()
        {
            try
            {
                await this.navigationService.NavigateAsync("LicensesListPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnCompactionSettingsTapped()
        {
            try
            {
                await this.navigationService.NavigateAsync("CompactionSettingsPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnStatisticsSettingsTapped()
        {
            try
            {
                await this.navigationService.NavigateAsync("StatisticsSettingsPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The calculation entry opens FormulaSettingsPage, whose view model loads and saves the
        /// calculation settings records.
        /// </summary>
        private async void OnCalculationSettingsTapped()
        {
            try
            {
                await this.navigationService.NavigateAsync("FormulaSettingsPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnMechanicalSettingsTapped()
        {
            try
            {
                await this.navigationService.NavigateAsync("MechanicalSettingsPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnDataAcquisitionSettingsTapped()
        {
            try
            {
                await this.navigationService.NavigateAsync("DataAcquisitionSettingsPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnGeneralSettingsTapped()
        {
            try
            {
                // The general settings entry opens the page registered as TemplateSettingsPage.
                await this.navigationService.NavigateAsync("TemplateSettingsPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The base call comes before the await, so base handling runs even if the license lookup
        /// throws.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
			base.OnNavigatedTo(parameters);

            try
            {
                // Asks AccountUtils with the shared model provider. Because this runs on each
                // visit, a license change is picked up when the user returns to the menu.
                this.HasProLicense = await AccountUtils.HasProLicense(this.modelProvider);

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
		}
        #endregion

        #region == Public Properties ===
        public DelegateCommand GeneralSettingsTapped { get; set; }

        public DelegateCommand DataAcquisitionSettingsTapped { get; set; }

        public DelegateCommand MechanicalSettingsTapped { get; set; }

        public DelegateCommand CalculationSettingsTapped { get; set; }

        public DelegateCommand StatisticsSettingsTapped { get; set; }

        public DelegateCommand CompactionSettingsTapped { get; set; }

        public DelegateCommand LicensesTapped { get; set; }

        /// <summary>
        /// Raises PropertyChanged only when the value changes, through SetProperty, so the page can
        /// show or hide content that depends on it.
        /// </summary>
        public bool HasProLicense
		{
			get => this.hasProLicense;
			set => this.SetProperty(ref this.hasProLicense, value);
		}

		#endregion
    }
}
