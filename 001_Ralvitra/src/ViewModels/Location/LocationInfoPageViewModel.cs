/*
 * Shows one location's drop count, image count and location-level statistics. It offers commands
 * to add, edit, delete and reset those statistics, and to start creating another location. The
 * location is taken from the "Location" navigation parameter on the first visit and kept
 * afterwards. OnPageLoad then reloads the counts and recomputes the statistics through
 * AggregationUtils, sorted by Order. Loads run on navigation and whenever the tab becomes active,
 * but the activation handler stays attached only from OnNavigatedTo until OnNavigatedFrom or
 * Destroy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Ralvitra.Model.App;
using Ralvitra.Model.Location;
using Ralvitra.Model.Project;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using System.Linq;
using System.Collections.ObjectModel;
using Ralvitra.ViewModels.Common;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace Ralvitra.ViewModels.Location
{
    public class LocationInfoPageViewModel : BaseTabbedPageViewModel, ILocationInfoPageViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;
        private readonly IPageDialogService dialogService;

        private RalvitraLocation location;
        private int imagesCount;
        /// <summary>
        /// Disables CreateLocationCommand while the permission prompt and the navigation are in
        /// progress.
        /// </summary>
        private bool creatingLocation;
        /// <summary>
        /// Keeps OnPageLoad from overlapping itself when navigation and tab activation both trigger
        /// it.
        /// </summary>
        private bool loading;
        private ObservableCollection<Aggregation> aggregations;
        /// <summary>
        /// Backs LocationAggregationsUpdating, which disables the reset command and makes a
        /// repeated reset call return at once.
        /// </summary>
        private bool locationAggregationsUpdating;

        public LocationInfoPageViewModel(INavigationService navigationService,
            IPageDialogService dialogService,
            IModelProvider modelProvider)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;

            // Starts empty so the list binds before the first load. Each load replaces it with a
            // new sorted collection.
            Aggregations = new ObservableCollection<Aggregation>();

            // The handler is detached in OnNavigatedFrom and Destroy so a page that has been left
            // no longer reloads when tabs switch; OnNavigatedTo attaches it again.
            IsActiveChanged += HandleIsActiveTrue;

            // Like the other busy predicates, this one is re-read only when RaiseCanExecuteChanged
            // is called.
            CreateLocationCommand = new DelegateCommand(OnCreateLocationCommand, () => !creatingLocation);

            LocationAddAggregationCommand = new DelegateCommand(OnLocationAddAggregationCommand);

            LocationAggregationEditCommand = new DelegateCommand<Ralvitra.Model.Settings.Aggregation>(OnLocationAggregationEditCommand);

            LocationAggregationDeleteCommand = new DelegateCommand<Ralvitra.Model.Settings.Aggregation>(OnLocationAggregationDeleteCommand);

            LocationAggregationResetCommand = new DelegateCommand(OnLocationAggregationResetCommand, () => !LocationAggregationsUpdating);
        }

        /// <summary>
        /// After confirmation, replaces this location's statistics with the user's defaults. It
        /// deletes every existing location aggregation, creates one per setting in the Location
        /// group copying Color, Order, Input and Type, and recomputes the displayed list. Declining
        /// the prompt or hitting a caught failure still clears the updating flag.
        /// </summary>
        private async void OnLocationAggregationResetCommand()
        {
            if (!LocationAggregationsUpdating)
            {
                LocationAggregationsUpdating = true;
                if (await dialogService.DisplayAlertAsync("Reset Location Statistics", "Are you sure you want to reset to the default Statistic values", "Yes", "No"))
                {
                    try
                    {
                        var appSystem = await modelProvider.GetApllicationInformation();
                        var settings = await modelProvider.GetApplicationSettings();
                        var units = settings.MeasuringUnits;
                        var aggeregationSettings = await modelProvider.GetUserAggregationSettingsList(appSystem.AppSystemId);
                        var aggeregationSettingsList = aggeregationSettings.ToList();

                        // Existing rows are deleted before any are created, so the defaults
                        // replace them instead of being added alongside.
                        var aggregated = await modelProvider.GetLocationAggregations(location.RalvitraLocationId);
                        if (aggregated.Any())
                        {
                            foreach (var item in aggregated)
                            {
                                await modelProvider.DeleteLocationAggregation(item.LocationAggregationId);
                            }
                        }

                        // Only settings in the Location group apply. If there are none, the
                        // location is left with no statistics at all.
                        var typesSelected = aggeregationSettingsList.Where(g => g.Group == AggregationGroup.Location).ToList();
                        if (typesSelected.Any())
                        {
                            foreach (var item in typesSelected)
                            {
                                var dbEntity = new Model.Location.LocationAggregation
                                {
                                    Color = item.Color,
                                    Order = item.Order,
                                    Input = item.Input,
                                    Type = item.Type,
                                    LocationId = location.RalvitraLocationId
                                };
                                await modelProvider.CreateLocationAggregation(dbEntity);
                            }
                        }
                        // The list is recomputed from the store rather than built from the new
                        // rows. Sorting by Order makes the display follow the settings' order.
                        var aggr = await AggregationUtils.ComputeAggregationsLocationLevel(location.RalvitraLocationId, modelProvider, units);
                        Aggregations = new ObservableCollection<Aggregation>(aggr.OrderBy(g => g.Order));
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                    }
                }
                LocationAggregationsUpdating = false;
            }
        }

        /// <summary>
        /// Deletes by the item's DbId only after confirmation, then removes that same instance from
        /// Aggregations. The list is not recomputed, so the remaining items keep their order.
        /// </summary>
        private async void OnLocationAggregationDeleteCommand(Aggregation obj)
        {
            try
            {
                if (obj != null)
                {
                    if (await dialogService.DisplayAlertAsync("Delete Location Statistic", "Are you sure you want to delete the selected item", "Yes", "No"))
                    {
                        await modelProvider.DeleteLocationAggregation(obj.DbId);
                        Aggregations.Remove(obj);
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private async void OnLocationAggregationEditCommand(Ralvitra.Model.Settings.Aggregation obj)
        {
            try
            {
                var param = new NavigationParameters();
                // Only the statistic's DbId is passed, under "StatisticsId". Any edits show up
                // here the next time OnPageLoad runs.
                param.Add("StatisticsId", obj.DbId);
                await navigationService.NavigateAsync("EditLocationAggregationPage", param);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private async void OnLocationAddAggregationCommand()
        {
            try
            {
                var param = new NavigationParameters();
                // The id is stored as a nullable int, so the creating page receives an int? under
                // "LocationId".
                int? locationId = location.RalvitraLocationId;
                param.Add("LocationId", locationId);
                await navigationService.NavigateAsync("CreateLocationAggregationPage", param);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            if (!IsActive)
                return;
            await OnPageLoad();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            IsActiveChanged -= HandleIsActiveTrue;
            base.OnNavigatedFrom(parameters);
        }

        public override void Destroy()
        {
            try
            {
                IsActiveChanged -= HandleIsActiveTrue;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Navigates to site creation only after location permission is granted, passing the
        /// current session id and this view model's name as the parent. The create command stays
        /// disabled until navigation finishes or the request is not granted.
        /// </summary>
        private async void OnCreateLocationCommand()
        {
            try
            {
                creatingLocation = true;
                CreateLocationCommand.RaiseCanExecuteChanged();

                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // The request result is a dictionary keyed by permission, and its Location
                    // entry replaces the checked status.
                    status = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location))[Permission.Location];
                }

                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var param = new NavigationParameters();
                    param.Add("SessionId", Location.RalvitraSessionId);
                    param.Add("parent", "LocationInfoPageViewModel");
                    try
                    {
                        await navigationService.NavigateAsync("CreateLocationPage", param);
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                    }
                    // The flag is cleared whether navigation succeeded or threw, so the create
                    // button becomes usable again.
                    creatingLocation = false;
                    CreateLocationCommand.RaiseCanExecuteChanged();
                }
                else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                {
                    await dialogService.DisplayAlertAsync("Location Denied", "Cannot create new location due to locaiton permissions.", "OK");
                    creatingLocation = false;
                    CreateLocationCommand.RaiseCanExecuteChanged();
                }
                else
                {
                    // An Unknown status shows no alert and only re-enables the command.
                    creatingLocation = false;
                    CreateLocationCommand.RaiseCanExecuteChanged();
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                creatingLocation = false;
                CreateLocationCommand.RaiseCanExecuteChanged();
            }
        }

        public RalvitraLocation Location { get { return location; } set { SetProperty(ref location, value); } }

        public int ImagesCount { get { return imagesCount; } set { SetProperty(ref imagesCount, value); } }

        public DelegateCommand CreateLocationCommand { get; }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The parameter is read only while no location is held, so a later navigation carrying
            // a different location does not replace the current one.
            if (parameters.ContainsKey("Location") && Location == null)
            {
                Location = parameters["Location"] as RalvitraLocation;

            }

            base.OnNavigatedTo(parameters);
            // Removing before adding keeps exactly one subscription, even when OnNavigatedTo runs
            // again without an OnNavigatedFrom in between.
            IsActiveChanged -= HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveTrue;
            await OnPageLoad();
        }

        private async Task OnPageLoad()
        {
            if (!loading)
            {
                loading = true;
                try
                {
                    if (Location != null)
                    {
                        var settings = await modelProvider.GetApplicationSettings();
                        var units = settings.MeasuringUnits;
                        // The drop count is written onto the location model itself, while the
                        // image count goes into this view model's ImagesCount.
                        Location.DropCount = (await modelProvider.GetRalvitraDrops(location.RalvitraLocationId)).Count();
                        ImagesCount = (await modelProvider.GetRalvitraLocationFiles(location.RalvitraLocationId)).Count();
                        // Statistics are computed with the measuring units from the application
                        // settings, then sorted by Order for display.
                        var aggr = await AggregationUtils.ComputeAggregationsLocationLevel(location.RalvitraLocationId, modelProvider, units);
                        Aggregations = new ObservableCollection<Aggregation>(aggr.OrderBy(g => g.Order));
                    }
                }
                catch (Exception e)
                {
                    // A failed load is only reported. The previous values stay shown, and loading
                    // is reset so the next activation can retry.
                    Crashes.TrackError(e);
                }
                loading = false;
            }
        }

        public ObservableCollection<Aggregation> Aggregations { get { return aggregations; } set { SetProperty(ref aggregations, value); } }

        public bool LocationAggregationsUpdating { get { return locationAggregationsUpdating; } set { SetProperty(ref locationAggregationsUpdating, value); } }

        public DelegateCommand LocationAddAggregationCommand { get; }
        public DelegateCommand<Ralvitra.Model.Settings.Aggregation> LocationAggregationEditCommand { get; }
        public DelegateCommand<Ralvitra.Model.Settings.Aggregation> LocationAggregationDeleteCommand { get; }
        public DelegateCommand LocationAggregationResetCommand { get; }
    }
}
