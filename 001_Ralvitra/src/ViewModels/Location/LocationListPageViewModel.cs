/*
 * Keeps the list of one session's locations, each with its number of drops, in step with the store
 * while the page is shown. The list reloads through OnPageLoad when the page is navigated to and
 * whenever the tab becomes active again, and a loading flag makes overlapping reloads collapse
 * into one. The commands for opening, creating and deleting set a busy flag and raise
 * CanExecuteChanged around their work, so a second tap is refused until the first finishes. Any
 * failure is logged to App Center rather than shown.
 */
using Ralvitra.Model.Location;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Ralvitra.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Ralvitra.ViewModels.Location
{
    /// <summary>
    /// Lists the locations of the session passed in the navigation parameters, and opens,
    /// edits, deletes and creates locations. Each command is guarded by a busy flag, as in the
    /// session list.
    /// </summary>
    public class LocationListPageViewModel : BaseTabbedPageViewModel, ILocationListPageViewModel
    {
        public Model.Session.RalvitraSession Session
        {
            get => session;
            set => SetProperty(ref session, value);
        }
        public bool RefreshingList
        {
            get => refreshingList;
            set => SetProperty(ref refreshingList, value);
        }
        public bool CreatingLocation
        {
            get => creatingLocation;
            set => SetProperty(ref creatingLocation, value);
        }
        public bool DeletingLocation
        {
            get => deletingLocation;
            set => SetProperty(ref deletingLocation, value);
        }
        public bool NavigatingToLocation
        {
            get => navigatingToLocation;
            set => SetProperty(ref navigatingToLocation, value);
        }
        public bool HasData
        {
            get => hasData;
            set => SetProperty(ref hasData, value);
        }
        public ObservableCollection<RalvitraLocation> Locations
        {
            get => locations;
            set => SetProperty(ref locations, value);
        }

        public DelegateCommand LoadLocationsCommand { get; }
        public DelegateCommand CreateLocationCommand { get; }
        public DelegateCommand<RalvitraLocation> LocationTappedCommand { get; }
        public DelegateCommand<RalvitraLocation> LocationEditCommand { get; }
        public DelegateCommand<RalvitraLocation> LocationDeleteCommand { get; }

        private readonly INavigationService navigationService;
        private readonly IPageDialogService dialogService;
        private readonly IModelProvider modelProvider;

        private Model.Session.RalvitraSession session;
        private bool refreshingList;
        private bool creatingLocation;
        private bool deletingLocation;
        private bool navigatingToLocation;
        private bool hasData;
        private bool loading;
        private ObservableCollection<RalvitraLocation> locations;

        public LocationListPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IModelProvider modelProvider)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.modelProvider = modelProvider;

            // Each CanExecute lambda reads one busy flag. Whoever changes that flag must call
            // RaiseCanExecuteChanged afterwards, or the bound control keeps its old enabled state.
            LoadLocationsCommand = new DelegateCommand(async () => await OnPageLoad(), () => !RefreshingList);
            CreateLocationCommand = new DelegateCommand(CreateLocationTapped, () => !CreatingLocation);
            LocationTappedCommand = new DelegateCommand<RalvitraLocation>(LocationTapped, l => !NavigatingToLocation);
            // Editing has no busy flag, so repeated taps can each start a navigation.
            LocationEditCommand = new DelegateCommand<RalvitraLocation>(EditLocationTapped);
            LocationDeleteCommand = new DelegateCommand<RalvitraLocation>(DeleteLocationTapped, l => !DeletingLocation);

            // Subscribed here for a page created as a tab. OnNavigatedTo and OnNavigatedFrom later
            // add and remove the same handler.
            this.IsActiveChanged += HandleIsActiveTrue;
        }

        private async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            // Only the change to active reloads the list; becoming inactive does nothing.
            if (IsActive)
            {
                await OnPageLoad();
            }
        }

        /// <summary>
        /// Opens the location's tabs; the compaction tab is added only with a Pro licence, as
        /// when a location is created.
        /// </summary>
        private async void LocationTapped(RalvitraLocation location)
        {
            if (location == null)
            {
                return;
            }
            NavigatingToLocation = true;
            LocationTappedCommand.RaiseCanExecuteChanged();
            try
            {
                var np = new NavigationParameters();
                np.Add("Location", location);
                // With a Pro licence the URI ends
                // createTab=DataCollectionPage&createTab=CompactionInfoPage&createTab=LocationImagesPage,
                // so the compaction tab sits third. Without one the tabbed page gets three tabs.
                var compactionTab = await AccountUtils.HasProLicense(modelProvider) ? "&createTab=CompactionInfoPage" : "";
                await navigationService.NavigateAsync($"RalvitraTabbedPage?createTab=LocationInfoPage&createTab=DataCollectionPage{compactionTab}&createTab=LocationImagesPage", np);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            // Cleared even after a failed navigation, so the list stays tappable.
            NavigatingToLocation = false;
            LocationTappedCommand.RaiseCanExecuteChanged();
        }

        private async void EditLocationTapped(RalvitraLocation location)
        {
            if (location != null)
            {
                var np = new NavigationParameters();
                np.Add("Location", location);
                try
                {
                    await navigationService.NavigateAsync("EditLocationPage", np);
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
        }

        private async void DeleteLocationTapped(RalvitraLocation location)
        {
            // The flag is checked here as well as in CanExecute, so a call that bypasses the
            // command during a delete is also ignored.
            if (location != null && !DeletingLocation)
            {
                var delete = await dialogService.DisplayAlertAsync("Delete Location", $"Are you sure you want to delete {location.Name}", "Yes", "No");
                if (delete)
                {
                    DeletingLocation = true;
                    LocationDeleteCommand.RaiseCanExecuteChanged();
                    try
                    {
                        await modelProvider.DeleteRalvitraLocation(location.RalvitraLocationId);
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                    }
                    DeletingLocation = false;
                    LocationDeleteCommand.RaiseCanExecuteChanged();
                    // Reloads whether or not the delete succeeded, so the list shows what the
                    // store now holds.
                    await OnPageLoad();
                }
            }
        }

        private async void CreateLocationTapped()
        {
            CreatingLocation = true;
            CreateLocationCommand.RaiseCanExecuteChanged();
            try
            {
                var np = new NavigationParameters();
                np.Add("Session", Session);
                np.Add("parent", nameof(LocationListPageViewModel));
                await navigationService.NavigateAsync("CreateLocationPage", np);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            CreatingLocation = false;
            CreateLocationCommand.RaiseCanExecuteChanged();
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Session"))
            {
                // A value of another type gives null here, and OnPageLoad then does nothing.
                // Without the key, the previous session stays.
                Session = parameters["Session"] as Model.Session.RalvitraSession;
            }
            base.OnNavigatedTo(parameters);
            // Removing before adding keeps exactly one subscription. Removing a handler that is
            // not attached does nothing, and the constructor has already added one.
            IsActiveChanged -= HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveTrue;
            // This call may overlap with the IsActive handler; the loading flag in OnPageLoad
            // drops whichever call comes second.
            await OnPageLoad();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Unsubscribed so that a page which is not shown does not reload when its tab state
            // changes.
            IsActiveChanged -= HandleIsActiveTrue;
            base.OnNavigatedFrom(parameters);
        }

        public override void Destroy()
        {
            // Detaches the handler on this path as well, so a destroyed view model is no longer
            // reached through IsActiveChanged.
            IsActiveChanged -= HandleIsActiveTrue;
        }

        /// <summary>
        /// Loads the session's locations; a call that arrives while one runs is dropped.
        /// </summary>
        private async Task OnPageLoad()
        {
            // A null Session, as before any parameters arrive, leaves the list as it is.
            if (loading || Session == null)
            {
                return;
            }
            loading = true;
            RefreshingList = true;
            LoadLocationsCommand.RaiseCanExecuteChanged();
            try
            {
                var query = await modelProvider.GetRalvitraLocations(Session.RalvitraSessionId);
                var toList = query.ToList();
                foreach (var location in toList)
                {
                    // Drops are counted one location at a time, with a separate query for each. A
                    // load therefore takes one call for the locations plus one per location: 5
                    // locations mean 6 awaited calls.
                    location.DropCount = (await modelProvider.GetRalvitraDrops(location.RalvitraLocationId)).Count();
                }
                HasData = toList.Any();
                // The list is replaced with a new collection rather than updated in place, and
                // only after every count is filled. A failure above leaves the old list and
                // HasData unchanged.
                Locations = new ObservableCollection<RalvitraLocation>(toList);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            RefreshingList = false;
            LoadLocationsCommand.RaiseCanExecuteChanged();
            // Cleared last, after the command state, so a new reload can start only once this one
            // has fully finished.
            loading = false;
        }
    }
}
