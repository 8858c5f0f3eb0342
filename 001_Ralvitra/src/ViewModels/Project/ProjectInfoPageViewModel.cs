/*
 * Shows the project last opened in the app settings: its map pins, a donut chart of how its
 * locations did on compaction, and its statistics list. These statistics can be added, edited,
 * deleted or reset to the user's defaults. OnPageLoad fills the page and runs after navigation and
 * whenever the tab becomes active. A loading flag that stays set for two seconds after a load
 * keeps these two triggers from loading twice. The reset and create-project handlers set their own
 * busy flags, which the command predicates read. Every handler sends exceptions to
 * Crashes.TrackError instead of letting them escape an async void method.
 */
using Ralvitra.Model.Compaction;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Microcharts;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Ralvitra.Model.Project;
using Ralvitra.Model.Session;
using Ralvitra.Model.Settings;
using Prism.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Ralvitra.Services.NativeFont;
using Ralvitra.Model.Location;
using Ralvitra.ViewModels.Common;
using Ralvitra.Model.App;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using SkiaSharp;

namespace Ralvitra.ViewModels.Project
{
    /// <summary>
    /// View model for the project information tab. The project it shows is taken from the settings
    /// on each load, not from navigation parameters.
    /// </summary>
    public class ProjectInfoPageViewModel : BaseTabbedPageViewModel, IProjectInfoPageViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;
        private readonly INativeFont fontService;
        private readonly IPageDialogService dialogService;

        public ProjectInfoPageViewModel(INavigationService navigationService, IPageDialogService dialogService,
            IModelProvider modelProvider, INativeFont fontService)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.fontService = fontService;
            this.dialogService = dialogService;

            Locations = new ObservableCollection<Pin>();
            Aggregations = new ObservableCollection<Aggregation>();

            // The reset command can only execute while no reset is running. Its predicate reads
            // ProjectAggregationsUpdating, the flag the reset handler sets and clears.
            ProjectAggregationsResetCommand = new DelegateCommand(OnProjectAggregationsResetCommand, () => !ProjectAggregationsUpdating);
            ProjectAddAggregationCommand = new DelegateCommand(OnProjectAddAggregationCommand);
            ProjectAggregationEditCommand = new DelegateCommand<Aggregation>(OnProjectAggregationEditCommand);
            ProjectAggregationDeleteCommand = new DelegateCommand<Aggregation>(OnProjectAggregationDeleteCommand);
            // Reloads the page each time the tab becomes active. Destroy removes this
            // subscription.
            IsActiveChanged += HandleIsActiveTrue;

            // The create command is disabled while creatingProject is true, so a second tap during
            // navigation does nothing.
            CreateProjectCommand = new DelegateCommand(OnCreateProjectCommand, () => !creatingProject);
        }

        #region Project Aggregation Command Handlers

        /// <summary>
        /// Project aggregation edit action delegate.
        /// </summary>
        /// <param name="obj">Object.</param>
        private async void OnProjectAggregationEditCommand(Aggregation obj)
        {
            // If obj is null, reading DbId throws inside this try. The exception is tracked and no
            // navigation takes place.
            try
            {
                // Navigate to Edit Project Aggregation Page
                NavigationParameters navParams = new NavigationParameters();
                // The edit page gets only the statistic's database id under the key StatisticsId,
                // so it must load the item itself.
                navParams.Add("StatisticsId", obj.DbId);
                await navigationService.NavigateAsync("EditProjectAggregationPage", navParams);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Project aggregation delete action delegate.
        /// </summary>
        /// <param name="obj">Object.</param>
        private async void OnProjectAggregationDeleteCommand(Aggregation obj)
        {
            try
            {
                // A null item is ignored without showing the confirmation dialog.
                if (obj != null)
                {
                    var deleteSelectedConfirm = await dialogService.DisplayAlertAsync("Delete Project Statistic",
                        "Are you sure you want to delete the selected item", "Yes", "No");
                    // The item is removed from the bound list only after the store delete has
                    // returned. If the delete throws, the list still shows the item.
                    if (deleteSelectedConfirm)
                    {
                        // Delete by ID
                        await modelProvider.DeleteProjectAggregation(obj.DbId);

                        // Remove from list
                        Aggregations.Remove(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Project aggregation add action delegate.
        /// </summary>
        private async void OnProjectAddAggregationCommand()
        {
            // The create page is opened without parameters.
            try
            {
                // Navigate to Create Project Aggregation Page
                await navigationService.NavigateAsync("CreateProjectAggregationPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Project aggregation reset action delegate.
        /// </summary>
        private async void OnProjectAggregationsResetCommand()
        {
            // The flag is set before the dialog opens, so a second call while the dialog is
            // showing returns at once.
            if (!ProjectAggregationsUpdating)
            {
                ProjectAggregationsUpdating = true;

                var resetAggr = await dialogService.DisplayAlertAsync("Reset Project Statistics",
                    "Are you sure you want to reset to the default Statistic values", "Yes", "No");
                if (resetAggr)
                {
                    // Update Project Aggregation with default statistic Settings
                    try
                    {
                        // The app system id selects which user statistic settings are read, and
                        // the settings give the measuring units for the recompute.
                        AppSystem appSystem = await modelProvider.GetApllicationInformation();
                        AppSettings appSettings = await modelProvider.GetApplicationSettings();
                        UnitSystem units = appSettings.MeasuringUnits;

                        // Get user statistic items
                        var userAggregations = await modelProvider.GetUserAggregationSettingsList(appSystem.AppSystemId);
                        // The user settings are materialized once so the filter below works on a
                        // fixed list.
                        var aggeregationSettingsList = userAggregations.ToList();

                        // Get project aggregations
                        var projectAggregations = await modelProvider.GetProjectAggregations(Project.RalvitraProjectId);

                        // Clear all the existing statistics for the project
                        if (projectAggregations.Any())
                        {
                            // Every existing project statistic is deleted by its
                            // ProjectAggregationId before the defaults are recreated. If this ran
                            // after the creation loop, it would also wipe the new items.
                            foreach (var sAggr in projectAggregations)
                            {
                                await modelProvider.DeleteProjectAggregation(sAggr.ProjectAggregationId);
                            }
                        }

                        // Get user statistic items of group type Project
                        var filteredUserAggregations = aggeregationSettingsList.Where(g => g.Group == AggregationGroup.Project).ToList();

                        // From the list of user statistic items, create a project statistic item
                        if (filteredUserAggregations.Any())
                        {
                            // Only user settings in the Project group are copied. Each one becomes
                            // a new project statistic with the same color, order, input and type,
                            // tied to the current project.
                            foreach (var fAggr in filteredUserAggregations)
                            {
                                var projectAggregation = new ProjectAggregation
                                {
                                    Color = fAggr.Color,
                                    Order = fAggr.Order,
                                    Input = fAggr.Input,
                                    Type = fAggr.Type,
                                    ProjectId = Project.RalvitraProjectId
                                };

                                // Items are created one at a time and awaited in order.
                                await modelProvider.CreateProjectAggregation(projectAggregation);
                            }
                        }

                        // Get project aggregations
                        var aggregationsSession = await AggregationUtils.ComputeAggregationsProjectLevel(Project.RalvitraProjectId, modelProvider, units);
                        // A new collection replaces the old one, ordered by Order ascending. For
                        // example, items with orders 3, 1, 2 are listed as 1, 2, 3.
                        Aggregations = new ObservableCollection<Aggregation>(aggregationsSession.OrderBy(g => g.Order));
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }

                // The flag is cleared whether the user confirmed or declined, and also after a
                // tracked failure inside the inner try.
                ProjectAggregationsUpdating = false;
            }
        }

        /// <summary>
        /// Create project delegate action.
        /// </summary>
        private async void OnCreateProjectCommand()
        {
            // RaiseCanExecuteChanged has to follow the field change. Without it, bound controls
            // would not re-query the predicate and the button would stay enabled.
            creatingProject = true;
            CreateProjectCommand.RaiseCanExecuteChanged();

            try
            {
                // The inner catch handles navigation failures, so the flag is still reset below
                // when navigation fails.
                try
                {
                    // Navigate to create project page
                    NavigationParameters navParams = new NavigationParameters
                    {
                        { "parent", nameof(ProjectInfoPageViewModel) }
                    };

                    // The parent parameter tells the create page which view model opened it.
                    await navigationService.NavigateAsync("CreateProjectPage", navParams);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                creatingProject = false;
                CreateProjectCommand.RaiseCanExecuteChanged();
            }
            catch (Exception ex)
            {
                // The outer handler resets the flag and the command state when something after the
                // inner catch throws.
                Crashes.TrackError(ex);
                creatingProject = false;
                CreateProjectCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region -- Private helpers --

        /// <summary>
        /// Fires on both activation and deactivation; deactivation is ignored.
        /// </summary>
        private async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            if (!IsActive)
                return;

            await OnPageLoad();
        }

        /// <summary>
        /// Unsubscribing here stops the handler from firing after the page is gone.
        /// </summary>
        public override void Destroy()
        {
            IsActiveChanged -= HandleIsActiveTrue;
        }

        #endregion

        /// <summary>
        /// The type name is written in full because, inside the Ralvitra.ViewModels.Project
        /// namespace, a plain Project would bind to the namespace.
        /// </summary>
        public Ralvitra.Model.Project.Project Project { get => project; set => SetProperty(ref project, value); }
        public bool DisplayCompactionStatistics { get => displayCompactionStatistics; set => SetProperty(ref displayCompactionStatistics, value); }
        public Chart CompactionChart { get => compactionChart; set => SetProperty(ref compactionChart, value); }

        public ObservableCollection<Pin> Locations { get => locations; set => SetProperty(ref locations, value); }
        public ObservableCollection<Aggregation> Aggregations { get => aggregations; set => SetProperty(ref aggregations, value); }

        public DelegateCommand ProjectAddAggregationCommand { get; }
        public DelegateCommand<Aggregation> ProjectAggregationEditCommand { get; }
        public DelegateCommand<Aggregation> ProjectAggregationDeleteCommand { get; }
        public DelegateCommand ProjectAggregationsResetCommand { get; }

        /// <summary>
        /// Bindable busy flag for the reset handler. The reset command's predicate reads it too.
        /// </summary>
        public bool ProjectAggregationsUpdating { get => projectAggregationsUpdating; set => SetProperty(ref projectAggregationsUpdating, value); }

        public DelegateCommand CreateProjectCommand { get; }

        /// <summary>
        /// A plain field with no change notification. Only CreateProjectCommand's predicate reads
        /// it.
        /// </summary>
        private bool creatingProject;

        private Ralvitra.Model.Project.Project project;
        private bool displayCompactionStatistics;
        /// <summary>
        /// These three counters classify every location of the loaded project. They are zeroed at
        /// the start of each load.
        /// </summary>
        private int compactionPassedLocationCount;
        private int compactionFailedLocationCount;
        private int compactionNoAppliedLocationCount;
        private Chart compactionChart;
        private ObservableCollection<Pin> locations;
        /// <summary>
        /// Set while a load runs and for two seconds after. While it is set, OnPageLoad returns at
        /// once.
        /// </summary>
        private bool loading;

        private ObservableCollection<Aggregation> aggregations;
        private bool projectAggregationsUpdating;

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The base handler runs before the load.
            base.OnNavigatedTo(parameters);

            await OnPageLoad();
        }

        /// <summary>
        /// Reads the settings, then walks every session of the last project and every location in
        /// those sessions. It builds the map pins, counts each location by compaction result, and
        /// then builds the chart and the statistics. If no last project is set, or its id is 0,
        /// nothing on the page changes.
        /// </summary>
        private async Task OnPageLoad()
        {
            // Loading Guard
            if (loading)
                return;

            loading = true;

            try
            {
                AppSettings appSettings = await modelProvider.GetApplicationSettings();
                UnitSystem units = appSettings.MeasuringUnits;

                // A missing or zero LastProjectId means no project has been selected, so the page
                // keeps its previous values.
                if (appSettings.LastProjectId.HasValue && appSettings.LastProjectId.Value != 0)
                {
                    // Get last viewed project information
                    Ralvitra.Model.Project.Project prj = await modelProvider.GetRalvitraProject(appSettings.LastProjectId.Value);
                    // Project is assigned before the counts are computed. The session and location
                    // counts are written later onto this same object.
                    Project = prj;

                    // Check to ensure project has compaction
                    bool projectHasCompaction = false;

                    // Get All displayed sessions project
                    var sessions = await modelProvider.GetRalvitraSessions(prj.RalvitraProjectId);

                    var locCount = 0;
                    var eastingAverage = new List<double>();
                    var depthAverage = new List<double>();
                    // The compaction counters are reset on every load and count each location
                    // below by the states of its compactions.
                    compactionNoAppliedLocationCount = 0;
                    compactionPassedLocationCount = 0;
                    compactionFailedLocationCount = 0;

                    // Create pins to display on the map
                    var pins = new List<Pin>();
                    // Sessions and locations are awaited one by one, so the load time grows with
                    // the number of locations.
                    foreach (var ses in sessions.ToList())
                    {
                        // Get locations for session 
                        var locations = await modelProvider.GetRalvitraLocations(ses.RalvitraSessionId);

                        // A session whose location list is null adds no pins and no counts.
                        if (locations != null)
                        {
                            foreach (var loc in locations.ToList())
                            {
                                // Create pin for map display
                                var attnPosition = new Position(loc.Latitude, loc.Longitude);
                                // A location with a null or empty name gets the label N/A.
                                var attnPin = new Pin
                                {
                                    Type = PinType.Place,
                                    Position = attnPosition,
                                    Label = !string.IsNullOrEmpty(loc.Name) ? loc.Name : "N/A"
                                };

                                pins.Add(attnPin);

                                // A location with a failed compaction fails, one with a passed
                                // compaction passes, and one with neither has none applied.
                                var states = (await modelProvider.GetCompactions(loc.RalvitraLocationId)).Select(c => c.State).ToList();
                                // Failed takes precedence. A location whose states are Passed and
                                // Failed counts as failed, and one with no compactions counts as
                                // not applied.
                                if (states.Contains(CompactionState.Failed)) compactionFailedLocationCount++;
                                else if (states.Contains(CompactionState.Passed)) compactionPassedLocationCount++;
                                else compactionNoAppliedLocationCount++;
                            }

                            // The running total adds this session's location count, so the project
                            // total is the sum over all sessions.
                            locCount = locCount + locations.Count();

                            // Only positive AverageE and AverageD values are collected. Zero or
                            // negative readings are left out.
                            eastingAverage.AddRange(locations.Where(t => t.AverageE > 0).Select(g => g.AverageE).ToList());

                            depthAverage.AddRange(locations.Where(t => t.AverageD > 0).Select(g => g.AverageD).ToList());
                        }
                    }

                    // The pins are assigned as a new collection once all sessions are done, not
                    // added one at a time.
                    Locations = new ObservableCollection<Pin>(pins);

                    // The chart is shown only when at least one location passed or failed. With 0
                    // passed, 0 failed and 5 not applied, the statistics stay hidden.
                    if (compactionFailedLocationCount != 0 || compactionPassedLocationCount != 0)
                    {
                        projectHasCompaction = true;
                    }

                    DisplayCompactionStatistics = projectHasCompaction;

                    // Get project stats and update label
                    prj.SessionCount = sessions.Count();
                    prj.LocationCount = locCount;

                    if (DisplayCompactionStatistics)
                    {
                        // Create a chart
                        var entries = new List<Microcharts.Entry>
                        {
                            new Microcharts.Entry(compactionPassedLocationCount)
                            {
                                // The chart has three slices whose values are the location counts,
                                // each labeled with its count.
                                Label = "Passing",
                                Color = SKColor.Parse("#81C784"),
                                ValueLabel = $"{compactionPassedLocationCount}"
                            },
                            new Microcharts.Entry(compactionFailedLocationCount)
                            {
                                Label = "Failing",
                                Color = SKColor.Parse("#FF8A65"),
                                ValueLabel = $"{compactionFailedLocationCount}"
                            },
                            new Microcharts.Entry(compactionNoAppliedLocationCount)
                            {
                                Label = "Not Applied",
                                Color = SKColor.Parse("#E0E0E0"),
                                ValueLabel = $"{compactionNoAppliedLocationCount}"
                            }
                        };

                        // Obtain native label size
                        var mcLabelSize = Convert.ToSingle(Device.GetNamedSize(NamedSize.Small, typeof(Label)));

                        // Without a font service, the Xamarin.Forms small label size is used
                        // unchanged.
                        if (fontService != null)
                            mcLabelSize = fontService.GetNativeSize(mcLabelSize);

                        // Create chart entities
                        CompactionChart = new DonutChart
                        {
                            Entries = entries,
                            BackgroundColor = SKColor.Parse("#FAFAFA"),
                            LabelTextSize = mcLabelSize,
                            HoleRadius = 0.6f,
                        };
                    }

                    // Project Aggregations
                    var aggregationsSession = await AggregationUtils.ComputeAggregationsProjectLevel(prj.RalvitraProjectId, modelProvider, units);
                    // The statistics are recomputed from the store on every load and ordered by
                    // Order, as after a reset.
                    Aggregations = new ObservableCollection<Aggregation>(aggregationsSession.OrderBy(g => g.Order));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            // The loading flag is cleared two seconds after the load ends, whether it succeeded or
            // a failure was tracked. A tab activation that arrives right after a
            // navigation-triggered load falls inside this window and is skipped.
            await Task.Delay(TimeSpan.FromSeconds(2))
                .ContinueWith(_ => loading = false);
        }
    }
}
