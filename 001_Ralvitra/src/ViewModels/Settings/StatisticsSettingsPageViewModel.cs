/*
 * Backs a settings page that lists three groups of statistic definitions (project, session and
 * location), each held in its own observable collection of Aggregation items. OnNavigatedTo reads
 * the user's aggregation settings for the current app system in one call. It splits them by
 * AggregationGroup and converts each non-empty group into display items using the measuring units
 * from the application settings. Add and edit commands only navigate to a create or edit page,
 * while delete commands confirm, remove the stored setting and then drop the row. Reset commands
 * confirm, replace a group's stored settings with its defaults and rebuild that collection, and a
 * per-group updating flag blocks a second reset while one runs.
 */
using Ralvitra.Model.Settings;
using Ralvitra.ViewModels.Base;
using Ralvitra.ViewModels.Common;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralvitra.Services.DataAccess;
using Microsoft.AppCenter.Crashes;

namespace Ralvitra.ViewModels.Settings
{
    /// <summary>
    /// The three groups use parallel fields, commands and handlers that differ only in group,
    /// dialog text and AggregationUtils calls, so a change to one group's flow usually needs the
    /// same change in the other two.
    /// </summary>
    public class StatisticsSettingsPageViewModel : BasePageViewModel, IStatisticsSettingsPageViewModel
    {
        /// <summary>
        /// Every load, delete and create in this class goes through this provider.
        /// </summary>
        private readonly IModelProvider modelProvider;
        private readonly INavigationService navigationService;
        private readonly IPageDialogService dialogService;

        /// <summary>
        /// True while that group's reset handler runs, from before its confirm dialog until after
        /// the collection is rebuilt; the handler checks it to ignore a repeat tap, and the reset
        /// command's CanExecute reads it through the matching property.
        /// </summary>
        private bool projectAggregationsUpdating = false;
        private bool sesisonAggregationsUpdating = false;
        private bool locationAggregationsUpdating = false;


        /// <summary>
        /// Starts as an empty collection from the constructor, then is replaced with a new instance
        /// by OnNavigatedTo and the reset handler, while the delete handler removes single items
        /// from the current instance.
        /// </summary>
        private ObservableCollection<Aggregation> projectDefaultAggregations;

        private ObservableCollection<Aggregation> sessionDefaultAggregations;

        private ObservableCollection<Aggregation> locationDefaultAggregations;

        /// <summary>
        /// The collections are created empty here so bindings see non-null lists before the async
        /// load in OnNavigatedTo finishes.
        /// </summary>
        public StatisticsSettingsPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IModelProvider modelProvider)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;
            ProjectDefaultAggregations = new ObservableCollection<Aggregation>();
            SessionDefaultAggregations = new ObservableCollection<Aggregation>();
            LocationDefaultAggregations = new ObservableCollection<Aggregation>();

            //Project commands

            ProjectAggregationsResetCommand = new DelegateCommand(OnProjectAggregationsResetCommand, () => !ProjectAggregationsUpdating);
            // Add commands take no parameter; edit and delete commands are generic so the view
            // passes in the Aggregation of the tapped row.
            ProjectAddAggregationCommand = new DelegateCommand(OnProjectAddAggregationCommand);
            ProjectAggregationEditCommand = new DelegateCommand<Aggregation>(OnProjectAggregationEditCommand);
            ProjectAggregationDeleteCommand = new DelegateCommand<Aggregation>(OnProjectAggregationDeleteCommand);

            //Sesion Commands

            SessionAddAggregationCommand = new DelegateCommand(OnSessionAddAggregationCommand);
            SessionAggregationEditCommand = new DelegateCommand<Aggregation>(OnSessionAggregationEditCommand);
            SessionAggregationDeleteCommand = new DelegateCommand<Aggregation>(OnSessionAggregationDeleteCommand);
            SessionAggregationResetCommand = new DelegateCommand(OnSessionAggregationResetCommand, () => !SessionAggregationsUpdating);

            //Location Commands

            LocationAddAggregationCommand = new DelegateCommand(OnLocationAddAggregationCommand);
            LocationAggregationEditCommand = new DelegateCommand<Aggregation>(OnLocationAggregationEditCommand);
            LocationAggregationDeleteCommand = new DelegateCommand<Aggregation>(OnLocationAggregationDeleteCommand);
            LocationAggregationResetCommand = new DelegateCommand(OnLocationAggregationResetCommand, () => !LocationAggregationsUpdating);
        }

        /// <summary>
        /// Asks for confirmation, loads the app system and units, deletes each stored location
        /// setting, creates the defaults one at a time and rebuilds LocationDefaultAggregations
        /// from them. As an async void handler it cannot be awaited by its caller, so the updating
        /// flag is what keeps two resets from interleaving.
        /// </summary>
        private async void OnLocationAggregationResetCommand()
        {
            // A second tap while this handler waits on the dialog or on storage finds the flag
            // already set and returns at once.
            if (!LocationAggregationsUpdating)
            {
                LocationAggregationsUpdating = true;

                // DisplayAlertAsync yields true for Yes; on No the handler goes straight to
                // clearing the flag.
                if (await dialogService.DisplayAlertAsync("Reset Location Statistics", "Are you sure you want to reset to the default Statistic values", "Yes", "No"))
                {
                    try
                    {
                        var appSystem = await modelProvider.GetAppSystem();
                        var appSettings = await modelProvider.GetApplicationSettings();
                        var units = appSettings.MeasuringUnits;

                        //Get the user aggregations
                        var aggregationSettings = await modelProvider.GetUserAggregationSettingsList(appSystem.AppSystemId);
                        // A mutable copy of all groups is made so entries can be removed from it
                        // while the loop walks the separate filtered list.
                        var aggeregationSettingsList = aggregationSettings.ToList();

                        //get the location settings of the user
                        var userLocationSettings = aggeregationSettingsList.Where(g => g.Group == AggregationGroup.Location).ToList();

                        //delete all of the user settings
                        if (userLocationSettings.Any())
                        {
                            foreach (var agg in userLocationSettings)
                            {
                                // Deletes run one awaited call at a time by
                                // UserAggregationSettingsId, so three stored location settings
                                // mean three sequential deletes.
                                await modelProvider.DeleteUserAggregationSettings(agg.UserAggregationSettingsId);
                                aggeregationSettingsList.Remove(agg);
                            }
                        }

                        // Defaults are requested for the same AppSystemId that was used to load
                        // the stored settings.
                        var sessionAgg = await AggregationUtils.GetLocationDefaulAggregations(appSystem.AppSystemId);

                        foreach (var agg in sessionAgg)
                        {
                            // Each default gets its own awaited create call; if one throws, the
                            // defaults created before it stay stored and the catch below runs
                            // without replacing the collection.
                            await modelProvider.CreateUserAggregationSettings(agg);
                            aggeregationSettingsList.Add(agg);
                        }

                        // The display list is built from the default objects just stored, not
                        // re-read from storage, together with the units read above.
                        var list = await AggregationUtils.FromUserSettingsLocationAggregations(sessionAgg, units);
                        // Assigning a new collection goes through SetProperty, so the view is
                        // notified and rebinds to the rebuilt list.
                        LocationDefaultAggregations = new ObservableCollection<Aggregation>(list);
                    }
                    catch (Exception ex)
                    {
                        // Failures are only reported: deletions and creations already completed
                        // stay in storage, and the visible collection keeps its old items.
                        Crashes.TrackError(ex);
                    }
                }

                // Reached after Yes, after No and after a caught failure, so a later reset can run
                // again.
                LocationAggregationsUpdating = false;
            }
        }

        /// <summary>
        /// A null item is ignored. Otherwise, after Yes, the stored setting is deleted by the
        /// item's DbId and only then is the same instance removed from the collection, so a
        /// throwing delete leaves the row in place.
        /// </summary>
        private async void OnLocationAggregationDeleteCommand(Aggregation obj)
        {
            try
            {
                if (obj != null)
                {
                    if (await dialogService.DisplayAlertAsync("Delete Location Statistic", "Are you sure you want to delete the selected item", "Yes", "No"))
                    {
                        await modelProvider.DeleteUserAggregationSettings(obj.DbId);
                        LocationDefaultAggregations.Remove(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Passes only the item's DbId under the key StatisticsId; the edit page and key are the
        /// same for all three groups, so the group itself is not passed.
        /// </summary>
        private async void OnLocationAggregationEditCommand(Aggregation obj)
        {
            try
            {
                var parameters = new NavigationParameters();
                parameters.Add("StatisticsId", obj.DbId);
                await navigationService.NavigateAsync("EditUserAggregationSettingsPage", parameters);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The group travels as AggregationGroup.Location cast to int under the key
        /// AggregationGroup, which is the only difference from the session and project add
        /// handlers.
        /// </summary>
        private async void OnLocationAddAggregationCommand()
        {
            try
            {
                var parameters = new NavigationParameters();
                int aggGroup = (int)AggregationGroup.Location;
                parameters.Add("AggregationGroup", aggGroup);
                await navigationService.NavigateAsync("CreateUserAggregationSettingsPage", parameters);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same flow as the location reset, but for AggregationGroup.Session, using the session
        /// defaults and conversion and writing SessionDefaultAggregations.
        /// </summary>
        private async void OnSessionAggregationResetCommand()
        {
            if (!SessionAggregationsUpdating)
            {
                SessionAggregationsUpdating = true;

                if (await dialogService.DisplayAlertAsync("Reset Session Statistics", "Are you sure you want to reset to the default Statistic values", "Yes", "No"))
                {
                    try
                    {
                        var appSystem = await modelProvider.GetAppSystem();
                        var appSettings = await modelProvider.GetApplicationSettings();
                        var units = appSettings.MeasuringUnits;

                        //Get the user aggregations
                        var aggregationSettings = await modelProvider.GetUserAggregationSettingsList(appSystem.AppSystemId);
                        var aggeregationSettingsList = aggregationSettings.ToList();

                        //get the session settings of the user
                        var userSessionSettings = aggeregationSettingsList.Where(g => g.Group == AggregationGroup.Session).ToList();

                        //delete all of the user settings
                        if (userSessionSettings.Any())
                        {
                            foreach (var agg in userSessionSettings)
                            {
                                await modelProvider.DeleteUserAggregationSettings(agg.UserAggregationSettingsId);
                                aggeregationSettingsList.Remove(agg);
                            }
                        }

                        var sessionAgg = await AggregationUtils.GetSessionDefaulAggregations(appSystem.AppSystemId);

                        foreach (var agg in sessionAgg)
                        {
                            await modelProvider.CreateUserAggregationSettings(agg);
                            aggeregationSettingsList.Add(agg);
                        }

                        var list = await AggregationUtils.FromUserSettingsSessionAggregations(sessionAgg, units);
                        SessionDefaultAggregations = new ObservableCollection<Aggregation>(list);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }

                SessionAggregationsUpdating = false;
            }
        }

        /// <summary>
        /// Same confirm-then-delete order as the location delete, removing from
        /// SessionDefaultAggregations.
        /// </summary>
        private async void OnSessionAggregationDeleteCommand(Aggregation obj)
        {
            try
            {
                if (obj != null)
                {
                    if (await dialogService.DisplayAlertAsync("Delete Session Statistic", "Are you sure you want to delete the selected item", "Yes", "No"))
                    {
                        await modelProvider.DeleteUserAggregationSettings(obj.DbId);
                        SessionDefaultAggregations.Remove(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnSessionAggregationEditCommand(Aggregation obj)
        {
            try
            {
                var parameters = new NavigationParameters();
                parameters.Add("StatisticsId", obj.DbId);
                await navigationService.NavigateAsync("EditUserAggregationSettingsPage", parameters);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Passes AggregationGroup.Session as an int to the shared create page.
        /// </summary>
        private async void OnSessionAddAggregationCommand()
        {
            try
            {
                var parameters = new NavigationParameters();
                int aggGroup = (int)AggregationGroup.Session;
                parameters.Add("AggregationGroup", aggGroup);
                await navigationService.NavigateAsync("CreateUserAggregationSettingsPage", parameters);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnProjectAggregationEditCommand(Aggregation obj)
        {
            try
            {
                var parameters = new NavigationParameters();
                parameters.Add("StatisticsId", obj.DbId);
                await navigationService.NavigateAsync("EditUserAggregationSettingsPage", parameters);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Storage is changed before ProjectDefaultAggregations, so the row stays if the delete
        /// throws.
        /// </summary>
        private async void OnProjectAggregationDeleteCommand(Aggregation obj)
        {
            try
            {
                if (obj != null)
                {
                    if (await dialogService.DisplayAlertAsync("Delete Project Statistic", "Are you sure you want to delete the selected item", "Yes", "No"))
                    {
                        await modelProvider.DeleteUserAggregationSettings(obj.DbId);
                        ProjectDefaultAggregations.Remove(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Passes AggregationGroup.Project as an int to the shared create page.
        /// </summary>
        private async void OnProjectAddAggregationCommand()
        {
            try
            {
                var parameters = new NavigationParameters();
                int aggGroup = (int)AggregationGroup.Project;
                parameters.Add("AggregationGroup", aggGroup);
                await navigationService.NavigateAsync("CreateUserAggregationSettingsPage", parameters);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Matches the session and location resets step for step, using AggregationGroup.Project,
        /// GetProjectDefaulAggregations and FromUserSettingsProjectAggregations.
        /// </summary>
        private async void OnProjectAggregationsResetCommand()
        {
            if (!ProjectAggregationsUpdating)
            {
                ProjectAggregationsUpdating = true;

                if (await dialogService.DisplayAlertAsync("Reset Project Statistics", "Are you sure you want to reset to the default Statistic values", "Yes", "No"))
                {
                    try
                    {
                        var appSystem = await modelProvider.GetAppSystem();
                        var appSettings = await modelProvider.GetApplicationSettings();
                        var units = appSettings.MeasuringUnits;

                        //Get the user aggregations
                        var aggregationSettings = await modelProvider.GetUserAggregationSettingsList(appSystem.AppSystemId);
                        var aggeregationSettingsList = aggregationSettings.ToList();

                        //get the project settings of the user
                        var userProjectSettings = aggeregationSettingsList.Where(g => g.Group == AggregationGroup.Project).ToList();

                        //delete all of the user settings
                        if (userProjectSettings.Any())
                        {
                            foreach (var agg in userProjectSettings)
                            {
                                await modelProvider.DeleteUserAggregationSettings(agg.UserAggregationSettingsId);
                                aggeregationSettingsList.Remove(agg);
                            }
                        }

                        var projectAgg = await AggregationUtils.GetProjectDefaulAggregations(appSystem.AppSystemId);

                        // Example: with two stored project settings and three defaults, the
                        // project group goes from two stored records to three; other groups'
                        // records are untouched because only the filtered project list was
                        // deleted.
                        foreach (var agg in projectAgg)
                        {
                            await modelProvider.CreateUserAggregationSettings(agg);
                            aggeregationSettingsList.Add(agg);
                        }

                        var list = await AggregationUtils.FromUserSettingsProjectAggregations(projectAgg, units);
                        ProjectDefaultAggregations = new ObservableCollection<Aggregation>(list);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }

                ProjectAggregationsUpdating = false;
            }
        }

        /// <summary>
        /// Rebuilds the collections from storage each time Prism navigates to this page, and reads
        /// units first so every group is converted with the same setting.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                var appSystem = await modelProvider.GetAppSystem();
                var appSettings = await modelProvider.GetApplicationSettings();
                var units = appSettings.MeasuringUnits;

                // Settings for all groups come back in one call and are filtered per group below.
                var aggregationSettings = await modelProvider.GetUserAggregationSettingsList(appSystem.AppSystemId);
                var aggeregationSettingsList = aggregationSettings.Where(g => g.Group == AggregationGroup.Project).ToList();

                // An empty group leaves the current collection as it is. For example, if every
                // project item was deleted, the collection already emptied by the delete handler
                // stays empty, and on first load the constructor's empty collection remains.
                if (aggeregationSettingsList.Any())
                {
                    var list = await AggregationUtils.FromUserSettingsProjectAggregations(aggeregationSettingsList, units);
                    ProjectDefaultAggregations = new ObservableCollection<Aggregation>(list);
                }

                // The local is reused for the session group, filtered from the full result rather
                // than from the project subset.
                aggeregationSettingsList = aggregationSettings.Where(g => g.Group == AggregationGroup.Session).ToList();

                if (aggeregationSettingsList.Any())
                {
                    var list = await AggregationUtils.FromUserSettingsSessionAggregations(aggeregationSettingsList, units);
                    SessionDefaultAggregations = new ObservableCollection<Aggregation>(list);
                }

                aggeregationSettingsList = aggregationSettings.Where(g => g.Group == AggregationGroup.Location).ToList();

                if (aggeregationSettingsList.Any())
                {
                    var list = await AggregationUtils.FromUserSettingsLocationAggregations(aggeregationSettingsList, units);
                    LocationDefaultAggregations = new ObservableCollection<Aggregation>(list);
                }
            }
            catch (Exception ex)
            {
                // All three groups share this try block, so a throw while converting one group
                // stops the groups after it from loading.
                Crashes.TrackError(ex);
            }
        }

        #region ProjectProperties
        /// <summary>
        /// SetProperty raises PropertyChanged only when a different instance is assigned, so code
        /// that rebuilds the list assigns a new collection here.
        /// </summary>
        public ObservableCollection<Aggregation> ProjectDefaultAggregations
        {
            get
            {
                return projectDefaultAggregations;
            }
            set
            {
                SetProperty(ref projectDefaultAggregations, value);
            }
        }

        public DelegateCommand ProjectAddAggregationCommand { get; }

        public DelegateCommand<Aggregation> ProjectAggregationEditCommand { get; }

        public DelegateCommand<Aggregation> ProjectAggregationDeleteCommand { get; }
        #endregion

        #region SessionProperties
        public ObservableCollection<Aggregation> SessionDefaultAggregations
        {
            get
            {
                return sessionDefaultAggregations;
            }
            set
            {
                SetProperty(ref sessionDefaultAggregations, value);
            }
        }

        public DelegateCommand SessionAddAggregationCommand { get; }

        public DelegateCommand<Aggregation> SessionAggregationEditCommand { get; }

        public DelegateCommand<Aggregation> SessionAggregationDeleteCommand { get; }
        #endregion

        #region LocationProperties
        public ObservableCollection<Aggregation> LocationDefaultAggregations
        {
            get
            {
                return locationDefaultAggregations;
            }
            set
            {
                SetProperty(ref locationDefaultAggregations, value);
            }
        }

        public DelegateCommand LocationAddAggregationCommand { get; }

        public DelegateCommand<Aggregation> LocationAggregationEditCommand { get; }

        public DelegateCommand<Aggregation> LocationAggregationDeleteCommand { get; }
        #endregion

        public DelegateCommand ProjectAggregationsResetCommand { get; }
        
        public DelegateCommand SessionAggregationResetCommand { get; }
        
        public DelegateCommand LocationAggregationResetCommand { get; }
        
        /// <summary>
        /// Set true at the start and false at the end of the project reset; SetProperty raises
        /// PropertyChanged on each change, so bound views update.
        /// </summary>
        public bool ProjectAggregationsUpdating 
        { 
            get { return projectAggregationsUpdating; }
            set { SetProperty(ref projectAggregationsUpdating, value); }
        }

        /// <summary>
        /// Backed by the field sesisonAggregationsUpdating and changed only by the session reset
        /// handler.
        /// </summary>
        public bool SessionAggregationsUpdating
        {
            get { return sesisonAggregationsUpdating; }
            set { SetProperty(ref sesisonAggregationsUpdating, value); }
        }

        public bool LocationAggregationsUpdating
        {
            get { return locationAggregationsUpdating; }
            set { SetProperty(ref locationAggregationsUpdating, value); }
        }
    }
}
