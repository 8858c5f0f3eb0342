/*
 * View model for a compaction info tab tied to one location. Navigation and tab activation both
 * lead into OnPageLoad, which reads the unit setting and checks whether the location has pro data.
 * It then keeps the last compaction of each of four types and builds a plot of force and
 * deflection over time from up to three drops. The loading flag makes overlapping loads return
 * early. The units field is written by OnPageLoad and read by CreateModel2, so each graph uses
 * whatever units were last loaded. The info commands open formula popups, and the create-location
 * command first obtains location permission and disables itself while it runs.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralvitra.Model.App;
using Ralvitra.Model.Compaction;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Location;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Ralvitra.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using UnitsUtils = Ralvitra.ViewModels.Common.UnitsUtils;

#endregion

namespace Ralvitra.ViewModels.Compaction {
    /// <summary>
    /// Each of the four compaction types has three members: the selected compaction, a Has flag for
    /// whether the current location has one, and a Details flag that nothing in this class reads or
    /// writes beyond its accessors.
    /// </summary>
    public class CompactionInfoPageViewModel : BaseTabbedPageViewModel, ICompactionInfoPageViewModel {
        private readonly IPageDialogService dialogService;
        private readonly IModelProvider     modelProvider;

        private readonly INavigationService navigationService;

        private Model.Compaction.Compaction correctedEmoduliCompaction;

        /// <summary>
        /// Read by the CreateLocationCommand can-execute predicate, so every change is followed by
        /// RaiseCanExecuteChanged to keep the button state in step.
        /// </summary>
        private bool creatingLocation;

        private Model.Compaction.Compaction deflectionCompaction;

        private Model.Compaction.Compaction deltaDeflectionCompaction;

        private bool detailsCorrectedEmoduliCompaction;

        private bool detailsDeflectionCompaction;

        private bool detailsDeltaDeflectionCompaction;

        private bool detailsEmoduliCompaction;

        private Model.Compaction.Compaction emoduliCompaction;

        private bool hasCompactionData;

        private bool hasCorrectedEmoduliCompaction;

        private bool hasDeflectionCompaction;

        private bool hasDeltaDeflectionCompaction;

        private bool hasEmoduliCompaction;

        private PlotModel graphModel;

        private Model.Location.RalvitraLocation location;

        /// <summary>
        /// Guards OnPageLoad against overlapping runs, since navigation and activation can each
        /// trigger it while an earlier call is still awaiting.
        /// </summary>
        private bool loading;

        private bool notSelectedCompactions;

        private bool showGraph;

        /// <summary>
        /// Starts at the enum default until OnPageLoad reads the settings, so the empty graph built
        /// in the constructor uses default unit labels.
        /// </summary>
        private UnitSystem units;

        /// <summary>
        /// Replaced only when a load finds drops; it then holds the newest three, each with its
        /// measurements attached.
        /// </summary>
        public List<Model.Drop.RalvitraDrop> Drops { get; set; }

        /// <summary>
        /// Set true only after the pro-data check passes and false when it fails; it is left
        /// unchanged when Location is null or the load throws.
        /// </summary>
        public bool HasCompactionData {
            get => hasCompactionData;
            set => SetProperty(ref hasCompactionData, value);
        }

        public DelegateCommand EmoduliInfoTapped { get; }

        public DelegateCommand DeflectionInfoTapped { get; }

        public DelegateCommand DeltaDeflectionInfoTapped { get; }

        public DelegateCommand CreateLocationCommand { get; }

        public DelegateCommand CorrectedEmoduliInfoTapped { get; }

        public PlotModel GraphModel {
            get => graphModel;
            set => SetProperty(ref graphModel, value);
        }

        public Model.Location.RalvitraLocation Location {
            get => location;
            set => SetProperty(ref location, value);
        }


        public Model.Compaction.Compaction EmoduliCompaction {
            get => emoduliCompaction;
            set => SetProperty(ref emoduliCompaction, value);
        }

        public bool HasEmoduliCompaction {
            get => hasEmoduliCompaction;
            set => SetProperty(ref hasEmoduliCompaction, value);
        }

        public bool DetailsEmoduliCompaction {
            get => detailsEmoduliCompaction;
            set => SetProperty(ref detailsEmoduliCompaction, value);
        }

        public Model.Compaction.Compaction DeflectionCompaction {
            get => deflectionCompaction;
            set => SetProperty(ref deflectionCompaction, value);
        }

        public bool HasDeflectionCompaction {
            get => hasDeflectionCompaction;
            set => SetProperty(ref hasDeflectionCompaction, value);
        }

        public bool DetailsDeflectionCompaction {
            get => detailsDeflectionCompaction;
            set => SetProperty(ref detailsDeflectionCompaction, value);
        }

        public Model.Compaction.Compaction DeltaDeflectionCompaction {
            get => deltaDeflectionCompaction;
            set => SetProperty(ref deltaDeflectionCompaction, value);
        }

        public bool HasDeltaDeflectionCompaction {
            get => hasDeltaDeflectionCompaction;
            set => SetProperty(ref hasDeltaDeflectionCompaction, value);
        }

        public bool DetailsDeltaDeflectionCompaction {
            get => detailsDeltaDeflectionCompaction;
            set => SetProperty(ref detailsDeltaDeflectionCompaction, value);
        }

        public Model.Compaction.Compaction CorrectedEmoduliCompaction {
            get => correctedEmoduliCompaction;
            set => SetProperty(ref correctedEmoduliCompaction, value);
        }

        public bool HasCorrectedEmoduliCompaction {
            get => hasCorrectedEmoduliCompaction;
            set => SetProperty(ref hasCorrectedEmoduliCompaction, value);
        }

        public bool DetailsCorrectedEmoduliCompaction {
            get => detailsCorrectedEmoduliCompaction;
            set => SetProperty(ref detailsCorrectedEmoduliCompaction, value);
        }

        /// <summary>
        /// True when the compaction lookup returns null or an empty list, and false as soon as at
        /// least one compaction is found.
        /// </summary>
        public bool NotSelectedCompactions {
            get => notSelectedCompactions;
            set => SetProperty(ref notSelectedCompactions, value);
        }

        /// <summary>
        /// Set false at the start of each pro-data load and true only when the location has at
        /// least one drop.
        /// </summary>
        public bool ShowGraph {
            get => showGraph;
            set => SetProperty(ref showGraph, value);
        }

        /// <summary>
        /// GraphModel is built here with no drops, so the view has axes to bind to before any data
        /// arrives. Both handlers are attached to IsActiveChanged, which fires on activation and
        /// deactivation alike.
        /// </summary>
        public CompactionInfoPageViewModel(INavigationService navigationService, IModelProvider modelProvider,
            IPageDialogService dialogService) {
            this.navigationService      = navigationService;
            this.modelProvider          = modelProvider;
            this.dialogService          = dialogService;
            EmoduliInfoTapped           = new DelegateCommand(OnEmoduliInfoTapped);
            DeflectionInfoTapped        = new DelegateCommand(OnDeflectionInfoTapped);
            DeltaDeflectionInfoTapped   = new DelegateCommand(OnDeltaDeflectionInfoTapped);
            CorrectedEmoduliInfoTapped  = new DelegateCommand(OnCorrectedEmoduliInfoTapped);
            // Disabled while creatingLocation is true, so a second tap cannot start another
            // permission request or navigation while one is in progress.
            CreateLocationCommand       = new DelegateCommand(OnCreateLocationCommand, () => !creatingLocation);
            GraphModel                  = CreateModel2();
            Drops                       = new List<Model.Drop.RalvitraDrop>();
            IsActiveChanged            += HandleIsActiveTrue;
            IsActiveChanged            += HandleIsActiveFalse;
        }

        /// <summary>
        /// The handler is async void, so an exception from navigation would not reach any caller;
        /// it is caught and reported instead.
        /// </summary>
        private async void OnCorrectedEmoduliInfoTapped() {
            try {
                await navigationService.NavigateAsync("TargetCorrectedEmoduliFormulaPopupPage");
            } catch (Exception e) {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// The command is disabled at the start, and each of the three exit paths (navigation done,
        /// permission refused, exception) sets creatingLocation back to false and re-raises
        /// CanExecuteChanged. Without this the button would stay disabled.
        /// </summary>
        private async void OnCreateLocationCommand() {
            try {
                creatingLocation = true;
                CreateLocationCommand.RaiseCanExecuteChanged();
                // Permission is requested only when it is not already granted, so an approved app
                // skips the system prompt.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (status != PermissionStatus.Granted)
                {
                    var results =
                        await CrossPermissions.Current.RequestPermissionsAsync(
                            Permission.Location);
                    // RequestPermissionsAsync returns a dictionary keyed by permission, so the
                    // status for Location is looked up from it.
                    status = results[Permission.Location];
                }

                if (status == PermissionStatus.Granted)
                {
                    var parameters = new NavigationParameters();
                    // If Location is null, reading RalvitraSessionId throws here, and the outer
                    // catch reports the error and re-enables the command.
                    parameters.Add("SessionId", Location.RalvitraSessionId);
                    parameters.Add("parent",
                        nameof(CompactionInfoPageViewModel));
                    try
                    {
                        await navigationService.NavigateAsync("CreateLocationPage",
                            parameters);
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                    }
                    // Runs after navigation completes or after a navigation failure is reported,
                    // because the inner catch does not rethrow.
                    creatingLocation = false;
                    CreateLocationCommand.RaiseCanExecuteChanged();
                }
                else
                {
                    
                    // When the status is Unknown, no alert is shown; the command is enabled again
                    // either way.
                    if (status != PermissionStatus.Unknown)
                    {
                        await dialogService.DisplayAlertAsync("Location Denied",
                            "Cannot create new location due to locaiton permissions.",
                            "OK");
                    }
                    creatingLocation = false;
                    CreateLocationCommand.RaiseCanExecuteChanged();
                }
            }
            catch (Exception e)
            {
                // Reports the error and restores the command, so a failed permission check does
                // not leave it disabled.
                Crashes.TrackError(e);
                creatingLocation = false;
                CreateLocationCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Like the other info commands, this navigates to a popup by name and reports any failure
        /// rather than letting it escape the async void handler.
        /// </summary>
        private async void OnDeltaDeflectionInfoTapped() {
            try {
                await navigationService.NavigateAsync("DeltaDeflectionFormulaPopupPage");
            } catch (Exception e) {
                Crashes.TrackError(e);
            }
        }

        private async void OnDeflectionInfoTapped() {
            try {
                await navigationService.NavigateAsync("DeflectionFormulaPopupPage");
            } catch (Exception e) {
                Crashes.TrackError(e);
            }
        }

        private async void OnEmoduliInfoTapped() {
            try {
                await navigationService.NavigateAsync("EmoduliFormulaPopupPage");
            } catch (Exception e) {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// The same event fires when the tab becomes inactive, so this handler returns early unless
        /// IsActive is now true.
        /// </summary>
        private async void HandleIsActiveTrue(object sender, EventArgs args) {
            if (!IsActive) return;

            await OnPageLoad();
        }

        private void HandleIsActiveFalse(object sender, EventArgs args) {
        }

        /// <summary>
        /// Builds a fresh plot with three fixed axes and, when drops are given, two line series per
        /// drop. Series find their axes through the Key strings, so a key must match between an
        /// axis and its series. The two left axes sit side by side because the force axis is on
        /// PositionTier 1, outside the deflection axis. The bottom axis, held in forceAxis, is the
        /// time axis in milliseconds.
        /// </summary>
        public PlotModel CreateModel2(List<Model.Drop.RalvitraDrop> drops = null) {
            var model = new PlotModel {
                PlotType             = PlotType.XY,
                PlotAreaBorderColor  = OxyColor.FromArgb(255, 158,158, 158),
            };

            var forceAxis = new LinearAxis {
                Key              = "tser 1",
                StartPosition    = 0d,
                EndPosition      = 1.0,
                Position         = AxisPosition.Bottom,
                Title            = "[ms]",
                MajorGridlineColor = OxyColor.FromArgb(255, 158, 158, 158),
                MinorGridlineColor = OxyColor.FromArgb(255, 189, 189, 189),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot
            };

            var deflAxis = new LinearAxis {
                Title            = "[" + UnitsUtils.DeflectionLabel(units)+ "]",
                Key              = "delt 1",
                StartPosition    = 0d,
                EndPosition      = 1.0,
                Position         = AxisPosition.Left,
                MajorGridlineColor = OxyColor.FromArgb(255, 158, 158, 158),
                MinorGridlineColor = OxyColor.FromArgb(255, 189, 189, 189),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot
            };
            var pressureAxis = new LinearAxis {
                Title            = "[" + UnitsUtils.ForceLabel(units) + "]",
                Key              = "Force",
                StartPosition    = 0d,
                EndPosition      = 1.0,
                PositionTier     = 1,
                Position         = AxisPosition.Left,
                MajorGridlineColor = OxyColor.FromArgb(255, 158, 158, 158),
                MinorGridlineColor = OxyColor.FromArgb(255, 189, 189, 189),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot
            };

            // Pan and zoom are turned off on all three axes, so the user cannot move the chart
            // away from its data range.
            forceAxis.IsPanEnabled = false;
            forceAxis.IsZoomEnabled = false;
            
            deflAxis.IsPanEnabled = false;
            deflAxis.IsZoomEnabled = false;
            
            pressureAxis.IsPanEnabled = false;
            pressureAxis.IsZoomEnabled = false;

            // Legend layout is configured, but IsLegendVisible is set false below, so these
            // settings take effect only if the legend is turned on.
            model.LegendPosition    = LegendPosition.BottomRight;
            model.LegendPlacement   = LegendPlacement.Inside;
            model.LegendOrientation = LegendOrientation.Horizontal;
           

            model.Axes.Add(forceAxis);
            model.Axes.Add(deflAxis);
            model.Axes.Add(pressureAxis);

            model.IsLegendVisible = false;

            // With null drops only the empty axes are returned, which is how the constructor gets
            // an initial model.
            if (drops != null) {
                foreach (var drop in drops) {
                    // The loop indexes Measurments from 0 to NoOfSamples - 1, so each drop's
                    // Measurments must hold at least NoOfSamples entries or the indexer throws.
                    var forceValues = new List<DataPoint>(drop.NoOfSamples);
                    var deflValues  = new List<DataPoint>(drop.NoOfSamples);

                    for (var i = 0; i < drop.NoOfSamples; i++) {
                        // Samples are spaced 0.25 ms apart. For example, sample 4 lands at 1.0 ms,
                        // and 400 samples cover 0 to 99.75 ms.
                        var timeMs = 0.25 * i;

                        // Values are converted with the current units when the model is built, so
                        // a unit change shows up only after CreateModel2 runs again.
                        forceValues.Add(new DataPoint(timeMs, 
                            UnitsUtils.ForceValueConvert(drop.Measurments[i].Pressure, units)));
                        deflValues.Add( new DataPoint(timeMs, 
                            UnitsUtils.DeflectionValueConvert(drop.Measurments[i].Deflection, units)));
                    }

                    // Each drop adds an "F" series on the force axis and a "D1" series on the
                    // deflection axis, both against the shared time axis, so three drops give six
                    // series.
                    var forceSeries = new LineSeries {
                        Title       = "F",
                        YAxisKey    = pressureAxis.Key,
                        XAxisKey    = forceAxis.Key ,
                        ItemsSource = forceValues,
                        Color       = OxyColor.FromArgb(255,244,67,54),
                        StrokeThickness = 1 
                    };
                    model.Series.Add(forceSeries);
                   
                    var deflSeries    = new LineSeries {
                        Title       = "D1",
                        YAxisKey    = deflAxis.Key,
                        XAxisKey    = forceAxis.Key ,
                        ItemsSource = deflValues,
                        Color       = OxyColor.FromArgb(255, 33,150,243) ,
                        StrokeThickness = 1
                    };
                    model.Series.Add(deflSeries);
                }
            }

            // Resets the axes so their ranges are recalculated from the series just added, rather
            // than kept from any earlier view.
            model.ResetAllAxes();

            return model;
        }


        /// <summary>
        /// The "as" cast leaves Location null if the parameter is of another type, and OnPageLoad
        /// then skips all data loading.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters) {
            if (parameters.ContainsKey("Location"))
                Location = parameters["Location"] as Model.Location.RalvitraLocation;

            await OnPageLoad();

            base.OnNavigatedTo(parameters);
        }

        /// <summary>
        /// This override also loads the page, so one navigation can start two loads; the loading
        /// flag turns away the second if it arrives while the first is still awaiting.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters) {
            if (parameters.ContainsKey("Location"))
            {
                Location = parameters["Location"] as Model.Location.RalvitraLocation;
            }

            base.OnNavigatedTo(parameters);
            await OnPageLoad();
        }

        /// <summary>
        /// Reads the unit setting on every call, then loads data only when Location is set and has
        /// pro data. It clears the four compactions and the graph flag, then keeps the last
        /// compaction of each type. If the location has drops, it fetches measurements for the
        /// newest three and schedules a graph rebuild on the main thread.
        /// </summary>
        private async Task OnPageLoad() {
            if (loading) return;

            loading    = true;
            // This runs outside the try, before the Location check, so units refresh even when
            // there is no location to load.
            units      = (await modelProvider.GetApplicationSettings()).MeasuringUnits;
            if (Location != null)
                try {
                    // Without pro data only HasCompactionData is cleared, and the earlier
                    // compaction values stay as they were.
                    if (await AccountUtils.HasProData(modelProvider, Location.RalvitraLocationId)) {
                        HasCompactionData = true;
                        // Clearing everything first means a compaction type missing from this
                        // location does not keep showing a value from an earlier load.
                        HasEmoduliCompaction          = false;
                        HasDeflectionCompaction       = false;
                        HasDeltaDeflectionCompaction  = false;
                        HasCorrectedEmoduliCompaction = false;
                        EmoduliCompaction             = null;
                        DeflectionCompaction          = null;
                        DeltaDeflectionCompaction     = null;
                        CorrectedEmoduliCompaction    = null;
                        ShowGraph                     = false;

                        var compactions =
                            await modelProvider
                                .GetCompactions(Location.RalvitraLocationId);

                        if (compactions != null) {
                            if (compactions.Any()) {
                                NotSelectedCompactions = false;
                                // When several compactions share a type, the last one in the list
                                // wins. The Has* flags and the graph are cleared before each load,
                                // so only the types of the current location are shown.
                                foreach (var compaction in compactions) {
                                    if (compaction.Type == CustomCompactionType.Emoduli) {
                                        HasEmoduliCompaction = true;
                                        EmoduliCompaction    = compaction;
                                    }

                                    if (compaction.Type == CustomCompactionType.Deflection) {
                                        HasDeflectionCompaction = true;
                                        DeflectionCompaction    = compaction;
                                    }

                                    if (compaction.Type == CustomCompactionType.DeflectionDelta) {
                                        HasDeltaDeflectionCompaction = true;
                                        DeltaDeflectionCompaction    = compaction;
                                    }

                                    if (compaction.Type == CustomCompactionType.TargetCorrectedEmoduli) {
                                        HasCorrectedEmoduliCompaction = true;
                                        CorrectedEmoduliCompaction    = compaction;
                                    }
                                }

                               
                                // The result is copied into a new list; a null result would make
                                // the List constructor throw, and the surrounding catch would
                                // report it.
                                var drops = new List<RalvitraDrop>(await modelProvider.GetRalvitraDrops(Location.RalvitraLocationId));
                                if (drops.Any()) {
                                    ShowGraph = true;
                                    // Only the three drops with the highest RalvitraDropId are plotted,
                                    // taken as the latest; each drop then needs its own
                                    // measurement fetch, so at most three queries are made.
                                    var newdrops = drops.OrderByDescending(r => r.RalvitraDropId).Take(3).ToList();
                                    if (newdrops.Any())
                                        foreach (var drop in newdrops) {
                                            var measurements = await modelProvider.GetRalvitraDropMeasurments(drop.RalvitraDropId);
                                            // Measurements are attached to the drop objects
                                            // themselves, because CreateModel2 reads them from
                                            // drop.Measurments.
                                            drop.Measurments = measurements.ToList();
                                        }

                                    Drops = newdrops;
                                    try {
                                        // The rebuild runs later on the main thread, so the outer
                                        // catch sees only scheduling errors, and the inner try is
                                        // what reports failures inside CreateModel2.
                                        Device.BeginInvokeOnMainThread(() => {
                                            try {
                                                GraphModel = CreateModel2(Drops);
                                            } catch (Exception e) {
                                                Crashes.TrackError(e);
                                            }
                                        });
                                    } catch (Exception e) {
                                        Crashes.TrackError(e);
                                    }
                                }
                            } else {
                                NotSelectedCompactions = true;
                            }
                        }
                        else
                        {
                            NotSelectedCompactions = true;
                        }
                    } else {
                        HasCompactionData = false;
                    }
                } catch (Exception e) {
                    Crashes.TrackError(e);
                }

            // Reached after the try either finishes or reports an exception, so a failed load does
            // not block later loads.
            loading = false;
        }

        /// <summary>
        /// InvalidatePlot(true) makes OxyPlot re-read the series items and redraw, and the
        /// property-changed event tells bindings to refresh even though the GraphModel reference is
        /// unchanged.
        /// </summary>
        public void UpdatePlotModel() {
            GraphModel.InvalidatePlot(true);
            RaisePropertyChanged(nameof(GraphModel));
        }
    }
}
