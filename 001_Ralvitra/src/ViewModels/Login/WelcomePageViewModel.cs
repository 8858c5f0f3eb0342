/*
 * Runs the app's startup sequence behind the welcome page. OnNavigatedTo first prepares the local
 * database through InitDbModel, then makes sure license data exists, and finally navigates to the
 * main tabbed shell. InitDbModel compares the stored database version with
 * AppConfiguration.SqlVersion and, when a major change is reported, offers a project export before
 * cleaning up projects and setting the database up again. License data counts as present when
 * GetEquipments returns any item. When there is none and it can't be fetched, the user is told and
 * the application is closed.
 */
using Ralvitra.AppResources;
using Ralvitra.Events;
using Ralvitra.Model.Project;
using Ralvitra.Services.CloseApplication;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.FileSharing;
using Ralvitra.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Ralvitra.ViewModels.Base;
using Xamarin.Forms.Internals;

namespace Ralvitra.ViewModels.Login
{
    public class WelcomePageViewModel : BasePageViewModel, IWelcomePageViewModel
    {
        #region Fields 
        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;
        private readonly IDatabaseStructureModel dbModel;
        private readonly IDocumentShare documentShareService;
        private readonly IOdataModelProvider odataProvider;
        private readonly IPageDialogService dialogService;
        private readonly ICloseApplication closeServ;

        private bool showDatabaseUpdate;
        private bool updatingDatabaseModel;
        private bool settingUp;
        #endregion

        #region Const 
        public WelcomePageViewModel(INavigationService navigationService, IModelProvider modelProvider, IDatabaseStructureModel dbModel, IDocumentShare documentShareService, IOdataModelProvider odataProvider, IPageDialogService dialogService, ICloseApplication closeServ)
        {
            this.closeServ = closeServ;
            this.navigationService = navigationService;
            this.dbModel = dbModel;
            this.modelProvider = modelProvider;
            this.odataProvider = odataProvider;
            this.dialogService = dialogService;
            this.documentShareService = documentShareService;
        }

        #endregion

        #region Methods 

        /// <summary>
        /// Always returns true. A failed version read is reported to Crashes and answered with a
        /// second SetupDb call, this time with true, instead of reaching the caller.
        /// </summary>
        public async Task<bool> InitDbModel()
        {
            await DbUtils.SetupDb(dbModel, modelProvider, false);
            string version = null;
            try
            {
                version = await dbModel.GetDatabaseVersion();
            }
            catch (Exception e)
            {
                // When the read throws, version stays null, so the comparison below sends startup
                // into the upgrade branch unless SqlVersion is also null.
                Crashes.TrackError(e);
                await DbUtils.SetupDb(dbModel, modelProvider, true);
            }
            // Any mismatch, older or newer, shows the update state. Only MajorDatabaseChange
            // decides whether the backup offer and cleanup happen.
            if (version != AppConfiguration.SqlVersion)
            {
                ShowDatabaseUpdate = true;
                if ( await dbModel.MajorDatabaseChange(version))
                {
                    // Answering No skips the export, but CleanupProjects and SetupDb below still
                    // run.
                    if (await dialogService.DisplayAlertAsync("Program Upgrade", "This application will perform an upgrade wich may result in loss of data, would you like to make a project backup?", "Yes", "No"))
                    {
                        UpdatingDatabaseModel = true;

                        // Storage permission is requested only when not already granted. The
                        // result for Storage is read from the dictionary the request returns.
                        var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                        if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            status = (await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new Plugin.Permissions.Abstractions.Permission[] { Plugin.Permissions.Abstractions.Permission.Storage }))[Plugin.Permissions.Abstractions.Permission.Storage];
                        }

                        // Export runs only on Granted. Unknown ends here with no message, and any
                        // other status shows the denial alert.
                        if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            if (!await ProjectUtils.ExportProjects(modelProvider, documentShareService))
                            {
                                // show error 
                                await dialogService.DisplayAlertAsync("Export Error", "Project Export failed, Please try agian.", "OK");
                            }
                        }
                        else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                        {
                            await dialogService.DisplayAlertAsync("Storage Denied", "Cannot export DB due to storage permissions.", "OK");
                        }
                        UpdatingDatabaseModel = true;
                    }
                    // Runs after every major change, whether or not a backup was made.
                    await ProjectUtils.CleanupProjects(modelProvider);
                    await DbUtils.SetupDb(dbModel, modelProvider, false);
                }
                ShowDatabaseUpdate = false;
            }
            return true;
        }        
        /// <summary>
        /// The method is async void, so the caller can't await it. InitDbModel is awaited first, so
        /// the license checks read the prepared database.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            SettingUp = true;
            await InitDbModel();
            try
            {
                // An empty equipment list means no license data, so InitLicenses is tried. A
                // failure there is only reported.
                if(!((await modelProvider.GetEquipments()).ToList()).Any())
                {
                    await AccountUtils.InitLicenses(modelProvider);
                }
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
            }


            // Online, a failed UpdateLicense is tolerated if equipment exists from earlier.
            // Offline, startup continues only when equipment already exists.
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    await AccountUtils.UpdateLicense(modelProvider, odataProvider);
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    if (!((await modelProvider.GetEquipments()).ToList()).Any())
                    {
                        await dialogService.DisplayAlertAsync("License Information", "Your current internet connection has blocked trnasfer of license infromation wich is required for this applicaiton to run.", "OK");
                        closeServ.CloseApplication();
                        return;
                    }
                }
            }
            else if (!((await modelProvider.GetEquipments()).ToList()).Any())
            {
                await dialogService.DisplayAlertAsync("License Information", "The Application requires internet connection to update license infromation.", "OK");
                closeServ.CloseApplication();
                return;
            }

            // The leading slash makes this an absolute navigation that replaces the page stack.
            // Each createTab adds one tab, here HomePage and ProjectsListPage.
            try { await this.navigationService.NavigateAsync("/RalvitraMasterDetailPage/RalvitraNavigationPage/RalvitraTabbedPage?createTab=HomePage&createTab=ProjectsListPage"); }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                await dialogService.DisplayAlertAsync("General error", "Failed general navigation", "OK");
            }
        }

        #endregion

        #region Properties 
        public bool ShowDatabaseUpdate
        {
            get => showDatabaseUpdate;
            set => SetProperty(ref showDatabaseUpdate, value);
        }
        public bool UpdatingDatabaseModel
        {
            get => updatingDatabaseModel;
            set => SetProperty(ref updatingDatabaseModel, value);
        }
        public bool SettingUp
        {
            get => settingUp;
            set => SetProperty(ref settingUp, value);
        }
        #endregion

        #region Commands 

        #endregion
    }
}
