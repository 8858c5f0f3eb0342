/*
 * Shows the drops recorded at one location and adds new ones as the measuring device reports them.
 * OnPageLoad reads the unit system, the location's drops and the user device settings, and selects
 * the drop with the highest id. Setting SelectedDrop is the single route to the display: it loads
 * any missing measurements and settings in the background, fills the formatted value strings
 * through SetLabels, and rebuilds GraphModel with CreateModel2 on the main thread. Handlers on the
 * auto-connect service are attached while the page is active and detached when it is deactivated
 * or left. Changes to the load plate diameter go into the user device settings, which are saved
 * when the page becomes inactive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Ralvitra.Model.App;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.Location;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;
using Ralvitra.ViewModels.Base;
using Ralvitra.ViewModels.Common;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.SimpleAudioPlayer;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace Ralvitra.ViewModels.DataCollection
{
    /// <summary>
    /// The page binds to the commands and the string, bool and PlotModel properties declared at the
    /// end of this class, and most of the work behind them runs from the IsActive handlers and the
    /// navigation overrides.
    /// </summary>
    public class DataCollectionPageViewModel : BaseTabbedPageViewModel, IDataCollectionPageViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;
        private readonly IPageDialogService dialogService;
        /// <summary>
        /// This can be null. Each use in this class checks it first, except the DropMeasured
        /// handler, which can only run after AddEventListeners has subscribed it through this same
        /// service.
        /// </summary>
        private readonly IAutoConectService bleService;

        /// <summary>
        /// Set while a delete is running so that OnDeleteDropCommand returns at once if the command
        /// fires again before the first delete ends.
        /// </summary>
        private bool deletingDrop;
        private RalvitraDrop selectedDrop;
        private RalvitraLocation location;
        private PlotModel graphModel;
        private ObservableCollection<RalvitraDrop> drops;
        private bool showMessage;
        private string notificationMessage;
        private bool retrievingData;

        /// <summary>
        /// Each flag records whether its handler is attached at present, so AddEventListeners and
        /// RemoveEventListeners can be called any number of times without attaching a handler twice
        /// or detaching one that was never attached.
        /// </summary>
        private bool bleService_StateChangedEvent, bleService_DeviceModeChangedEvent, bleService_DropMeasuredEvent, bleService_StartGettingDropevent;
        /// <summary>
        /// Loaded once by OnPageLoad and kept from then on. The LoadPlateDiameter setter changes it
        /// in memory, and HandleIsActiveFalse writes it to storage.
        /// </summary>
        private UserDeviceSettings userSettings;

        /// <summary>
        /// Read by the canExecute predicate of CreateLocationCommand, so the command stays disabled
        /// while a permission check or navigation is in progress.
        /// </summary>
        private bool creatingLocation;

        /// <summary>
        /// Bound to the rows for the second and third deflection values. OnPageLoad sets them to
        /// true from the geophone count, and nothing in this class sets them back to false.
        /// </summary>
        private bool showD2Row;
        private bool showD3Row;

        /// <summary>
        /// Set by OnPageLoad while a load runs; calls that arrive in that time poll it instead of
        /// starting another load.
        /// </summary>
        bool loading;

        private PairedEquipment currentPairedDevice;
        private UiStateDevice currentDeviceState;
        /// <summary>
        /// Holds the enum's default until OnPageLoad reads the measuring units from the application
        /// settings. The graph built in the constructor uses that default for its axis titles.
        /// </summary>
        private UnitSystem units;

        /// <summary>
        /// Starts with an axes-only graph, because CreateModel2 adds no series without a drop, and
        /// with an empty Drops, so the setter's naming loop does nothing. Both IsActive handlers go
        /// on the same event, and each one returns unless IsActive has the value it handles, so
        /// only one of them acts on each change.
        /// </summary>
        public DataCollectionPageViewModel(INavigationService navigationService, IModelProvider modelProvider,
            IPageDialogService dialogService, IAutoConectService bleService)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;
            this.bleService = bleService;
            this.GraphModel = CreateModel2();
            this.Drops = new ObservableCollection<RalvitraDrop>();

            // The Dismiss command can run only while the message is shown. The ShowMessage setter
            // raises CanExecuteChanged whenever the value changes, so the binding stays current.
            this.DismissMessageCommand =
                new DelegateCommand(OnDismissMessageCommand, () => this.ShowMessage);
            this.DeleteDropCommand = new DelegateCommand(OnDeleteDropCommand);
            this.NextDropCommand = new DelegateCommand(OnNextDropCommand);
            this.PreviousDropCommand = new DelegateCommand(OnPreviousDropCommand);
            this.CreateLocationCommand = new DelegateCommand(OnCreateLocationCommand, () => !this.creatingLocation);
            
            IsActiveChanged += HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveFalse;

            // These are the four plate sizes, 100, 150, 200 and 300 mm, written as metric labels.
            // HandleIsActiveTrue replaces the list with labels in the current units before any
            // diameter is chosen.
            loadPlateDiameters = new List<string>() { UnitsUtils.DistaceMmConvert(100, UnitSystem.Mertic), UnitsUtils.DistaceMmConvert(150, UnitSystem.Mertic), UnitsUtils.DistaceMmConvert(200, UnitSystem.Mertic), UnitsUtils.DistaceMmConvert(300, UnitSystem.Mertic) };
        }

        /// <summary>
        /// This is async void, so every exception has to be caught here. Each path, including the
        /// outer catch, clears creatingLocation and raises CanExecuteChanged again so that the
        /// button is enabled once more.
        /// </summary>
        async void OnCreateLocationCommand()
        {
            try
            {
                // The flag is set before the first await, so a second tap while the permission
                // prompt is open finds the command disabled.
                this.creatingLocation = true;
                CreateLocationCommand.RaiseCanExecuteChanged();

                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    // The status returned by the request replaces the one from the check, so a
                    // permission granted at the prompt continues straight on to navigation.
                    status = results[Permission.Location];
                }

                if (status == PermissionStatus.Granted)
                {
                    var param = new NavigationParameters();
                    // CreateLocationPage receives the current location's session id and the name
                    // of this view model as the "parent" parameter.
                    param.Add("SessionId", this.Location.RalvitraSessionId);
                    param.Add("parent", nameof(DataCollectionPageViewModel));

                    try
                    {
                        // Navigation errors are caught here rather than by the outer catch, so the
                        // flag reset below still runs after a failed navigation.
                        await this.navigationService.NavigateAsync("CreateLocationPage", param);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }

                    this.creatingLocation = false;
                    CreateLocationCommand.RaiseCanExecuteChanged();

                    return;
                }
                else if (status != PermissionStatus.Unknown)
                {
                    //Location permission denied
                    await this.dialogService.DisplayAlertAsync("Location Denied", "Cannot create new location due to locaiton permissions.", "OK");
                    this.creatingLocation = false;
                    CreateLocationCommand.RaiseCanExecuteChanged();
                    return;
                }
                else
                {
                    // An Unknown status shows no alert, and the command is enabled again.
                    this.creatingLocation = false;
                    CreateLocationCommand.RaiseCanExecuteChanged();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                this.creatingLocation = false;
                this.CreateLocationCommand.RaiseCanExecuteChanged();
                return;
            }
            
        }

        /// <summary>
        /// Moves the selection one place toward the start of Drops. If SelectedDrop is not in the
        /// list, IndexOf returns -1, the index &gt; 0 test fails, and nothing changes.
        /// </summary>
        async void OnPreviousDropCommand()
        {
            if (this.SelectedDrop != null)
            {
                var index = this.Drops.IndexOf(this.SelectedDrop);
                if (index > 0)
                {
                    try
                    {
                        // With drops [A, B, C] and B selected, the index is 1 and A, at position
                        // 0, is taken.
                        var drop = this.Drops.ElementAt(index - 1);

                        //need to get measurements if we don't have them for a pass
                        if (drop.Measurments == null || drop.Measurments.Count == 0)
                        {
                            var measurements = await modelProvider.GetRalvitraDropMeasurments(drop.RalvitraDropId);
                            drop.Measurments = measurements.ToList();
                        }

                        if (drop.RalvitraDropSettings == null)
                        {
                            var dropSettings = await this.modelProvider.GetDropSettings(drop.DropSettingsId);
                            drop.RalvitraDropSettings = dropSettings;
                        }

                        // Because its data is already loaded here, the setter's background task
                        // skips both fetches and goes straight to SetLabels and the graph.
                        this.SelectedDrop = drop;
                    }
                    catch (Exception exception)
                    {
                        Crashes.TrackError(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selection one place toward the end of Drops. With three drops and the last one
        /// selected, 3 - 1 &gt; 2 is false and nothing happens. If SelectedDrop is not in the list,
        /// IndexOf gives -1 and the first drop is selected.
        /// </summary>
        async void OnNextDropCommand()
        {
            if (this.SelectedDrop != null)
            {
                var index = this.Drops.IndexOf(this.SelectedDrop);
                if (this.Drops.Count - 1 > index)
                {
                    try
                    {
                        var drop = this.Drops.ElementAt(index + 1);
                        //need to get measurements if we don't have them for a pass
                        if (drop.Measurments == null || drop.Measurments.Count == 0)
                        {
                            var measurements = await modelProvider.GetRalvitraDropMeasurments(drop.RalvitraDropId);
                            drop.Measurments = measurements.ToList();
                        }

                        if (drop.RalvitraDropSettings == null)
                        {
                            var dropSettings = await this.modelProvider.GetDropSettings(drop.DropSettingsId);
                            drop.RalvitraDropSettings = dropSettings;
                        }

                        this.SelectedDrop = drop;
                    }
                    catch (Exception exception)
                    {
                        Crashes.TrackError(exception);
                    }
                }
            }
        }

        /// <summary>
        /// DeleteDropCommand has no canExecute predicate, so this flag is what stops a second
        /// delete from starting while one is in progress. The user confirms first, and nothing is
        /// deleted if they choose "No".
        /// </summary>
        async void OnDeleteDropCommand()
        {
            if (this.DeletingDrop)
                return;

            if (this.SelectedDrop != null)
            {
                // DisplayAlertAsync returns true when the first button, "Yes", is chosen.
                var deleted = await this.dialogService.DisplayAlertAsync("Delete",
                    "Are you sure you want to delete " + this.SelectedDrop.Name, "Yes", "No");

                if (deleted)
                {
                    this.DeletingDrop = true;
                    this.DeleteDropCommand.RaiseCanExecuteChanged();
                    try
                    {
                        await this.modelProvider.DeleteRalvitraDropSettigns(this.SelectedDrop.DropSettingsId);
                        await this.modelProvider.DeleteRalvitraDropMeasurments(selectedDrop.RalvitraDropId);
                        await this.modelProvider.DeleteRalvitraDrop(selectedDrop.RalvitraDropId);
                        // The averages are computed after the drop's rows are gone, so the deleted
                        // drop is not part of them.
                        await DropUtils.UpdateLocationAverages(this.modelProvider, this.Location.RalvitraLocationId);
                        // The steps run in this order: delete the settings, then the measurements,
                        // then the drop record. After that, the last drop other than the deleted one
                        // has its data loaded before the selected drop is removed from the list.
                        RalvitraDrop dp = null;
                        // More than one drop means another will still be there after the delete
                        // and can become the new selection.
                        if (this.Drops.Count() > 1)
                        {
                            // With drops [A, B, C], deleting C selects B, and deleting A or B
                            // selects C.
                            dp = drops.Last(d => d != this.SelectedDrop);
                            if (dp.Measurments == null || dp.Measurments.Count == 0)
                            {
                                var measurements = await modelProvider.GetRalvitraDropMeasurments(dp.RalvitraDropId);
                                dp.Measurments = measurements.ToList();
                            }

                            if (dp.RalvitraDropSettings == null)
                            {
                                var dropSettings = await this.modelProvider.GetDropSettings(dp.DropSettingsId);
                                dp.RalvitraDropSettings = dropSettings;
                            }
                        }

                        // Deleting the only drop leaves nothing selected.
                        this.Drops.Remove(this.SelectedDrop);
                        // When dp is null the setter does no further work, so GraphModel and the
                        // value strings keep what they showed before.
                        this.SelectedDrop = dp;
                    }
                    catch (Exception ex)
                    {
                        // If any step throws, the drop stays in Drops and stays selected. Deletes
                        // that had already finished before the failure are not undone.
                        Crashes.TrackError(ex);
                        await this.dialogService.DisplayAlertAsync("Delete", "Couldn't delete " + this.SelectedDrop.Name,
                            "Ok");
                    }

                    // This runs after both success and failure, so the guard at the top of the
                    // method lets the next delete go ahead.
                    this.DeletingDrop = false;
                    this.DeleteDropCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Builds a new PlotModel each time rather than changing the current one, and callers
        /// replace GraphModel with it. Time runs along the bottom axis. Deflection uses the inner
        /// left axis, and force uses a second left axis one tier further out. Series are added only
        /// when drop and its RalvitraDropSettings are both present.
        /// </summary>
        public PlotModel CreateModel2(RalvitraDrop drop = null)
        {
            var model = new PlotModel();

            model.PlotType = PlotType.XY;

            model.PlotAreaBorderColor = OxyColor.FromArgb(255, 158, 158, 158);

            // Series are bound to axes by these Key strings, so the keys on the axes and the
            // YAxisKey and XAxisKey values below have to match.
            var timeAxis = new LinearAxis()
            {
                Key = "tser 1",
                StartPosition = 0,
                EndPosition = 1,
                Position = AxisPosition.Bottom,
                Title = "[ms]",
                MajorGridlineColor = OxyColor.FromArgb(255, 158, 158, 158),
                MinorGridlineColor = OxyColor.FromArgb(255, 189, 189, 189),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot
            };
            timeAxis.Key = "tser 1";
            var deltAxis = new LinearAxis
            {
                Title = "[" + UnitsUtils.DeflectionLabel(this.units) + "]",
                Key = "delt 1",
                StartPosition = 0,
                EndPosition = 1,
                Position = AxisPosition.Left,
                MajorGridlineColor = OxyColor.FromArgb(255, 158, 158, 158),
                MinorGridlineColor = OxyColor.FromArgb(255, 189, 189, 189),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot
            };
            deltAxis.Key = "delt 1";
            // With PositionTier 1 the force axis is drawn beside the deflection axis on the left,
            // rather than on top of it.
            var fAxis = new LinearAxis()
            {
                Title = "[" + UnitsUtils.ForceLabel(this.units) + "]",
                Key = "Force",
                StartPosition = 0,
                EndPosition = 1,
                PositionTier = 1,
                Position = AxisPosition.Left,
                MajorGridlineColor = OxyColor.FromArgb(255, 158, 158, 158),
                MinorGridlineColor = OxyColor.FromArgb(255, 189, 189, 189),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot
            };

            // Pan and zoom are turned off on all three axes, so touching the graph cannot move or
            // scale it.
            timeAxis.IsPanEnabled = false;
            timeAxis.IsZoomEnabled = false;
            deltAxis.IsPanEnabled = false;
            deltAxis.IsZoomEnabled = false;
            fAxis.IsPanEnabled = false;
            fAxis.IsZoomEnabled = false;

            model.LegendPosition = LegendPosition.BottomRight;
            model.LegendPlacement = LegendPlacement.Inside;
            model.LegendOrientation = LegendOrientation.Horizontal;


            model.Axes.Add(timeAxis);
            model.Axes.Add(deltAxis);
            model.Axes.Add(fAxis);


            // Only NoOfGeophones is read from the settings object. Without settings the method
            // returns the same empty axes that the constructor shows.
            var samples = drop?.RalvitraDropSettings;
            if (samples != null)
            {
                var points = new List<DataPoint>(drop.NoOfSamples);

                var points2 = new List<DataPoint>(drop.NoOfSamples);
                var points3 = new List<DataPoint>(drop.NoOfSamples);
                var points4 = new List<DataPoint>(drop.NoOfSamples);

                // One geophone plots F and D1. Two geophones add D2, and three or more add D3 as
                // well.
                var plotD2 = samples.NoOfGeophones > 1;
                var plotD3 = samples.NoOfGeophones > 2;



                // The x value is i × 0.25 on the axis titled ms, so sample 8 is drawn at 2.0. The
                // loop runs NoOfSamples times but adds a point only where Measurments has index i.
                // With NoOfSamples at 300 and 250 measurements, each series has 250 points and
                // ends at 62.25.
                for (int i = 0; i < drop.NoOfSamples; i++)
                {
                    var dataPoint = (double)0.25 * i;
                    if (drop.Measurments.Count > i)
                    {
                        // The Pressure field goes through ForceValueConvert and onto the force
                        // axis, while each deflection goes through DeflectionValueConvert, in the
                        // current units.
                        points.Add(new DataPoint(dataPoint, UnitsUtils.ForceValueConvert(drop.Measurments[i].Pressure, this.units)));
                        points2.Add(new DataPoint(dataPoint, UnitsUtils.DeflectionValueConvert(drop.Measurments[i].Deflection, this.units)));
                        if (plotD2)
                        {
                            points3.Add(new DataPoint(dataPoint, UnitsUtils.DeflectionValueConvert(drop.Measurments[i].Deflection2, this.units)));
                        }
                        if (plotD3)
                        {
                            points4.Add(new DataPoint(dataPoint, UnitsUtils.DeflectionValueConvert(drop.Measurments[i].Deflection3, this.units)));
                        }
                    }
                }

                // All series share the time axis. Only F uses the force axis, and D1 to D3 share
                // the deflection axis.
                var series1 = new LineSeries
                {
                    Title = "F",
                    YAxisKey = fAxis.Key,
                    XAxisKey = timeAxis.Key,
                    ItemsSource = points,
                    Color = OxyColor.FromArgb(255, 244, 67, 54)
                };
                model.Series.Add(series1);

                model.Series.Add(new LineSeries
                {
                    Title = "D1",
                    YAxisKey = deltAxis.Key,
                    XAxisKey = timeAxis.Key,
                    ItemsSource = points2,
                    Color = OxyColor.FromArgb(255, 33, 150, 243) //blue
                });
                if (plotD2)
                {
                    model.Series.Add(new LineSeries
                    {
                        Title = "D2",
                        YAxisKey = deltAxis.Key,
                        XAxisKey = timeAxis.Key,
                        ItemsSource = points3,
                        Color = OxyColor.FromArgb(255, 139, 195, 74) //green
                    });
                }
                if (plotD3)
                {
                    model.Series.Add(new LineSeries
                    {
                        Title = "D3",
                        YAxisKey = deltAxis.Key,
                        XAxisKey = timeAxis.Key,
                        ItemsSource = points4,
                        Color = OxyColor.FromArgb(255, 156, 39, 176) //purple
                    });
                }
            }

            // Resetting the axes lets them fit themselves to the new series rather than keep the
            // range of an earlier graph.
            model.ResetAllAxes();
            return model;
        }

        private void OnDismissMessageCommand()
        {
            this.ShowMessage = false;
        }

        /// <summary>
        /// Attaches all four handlers. A handler that is already attached is skipped, so this can
        /// run each time the page becomes active.
        /// </summary>
        private void AddEventListeners()
        {
            if (this.bleService != null)
            {
                if (!this.bleService_StateChangedEvent)
                {
                    this.bleService_StateChangedEvent = true;
                    this.bleService.StateChanged += this.BleService_StateChanged;
                }

                if (!this.bleService_DeviceModeChangedEvent)
                {
                    this.bleService_DeviceModeChangedEvent = true;
                    this.bleService.DeviceModeChanged += this.BleService_DeviceModeChanged;
                }

                if (!this.bleService_DropMeasuredEvent)
                {
                    this.bleService_DropMeasuredEvent = true;
                    this.bleService.DropMeasured += this.BleService_DropMeasured;
                }

                if (!this.bleService_StartGettingDropevent)
                {
                    this.bleService_StartGettingDropevent = true;
                    this.bleService.StartGettingDrop += this.BleService_StartGettingDrop;
                }
            }
        }

        

        /// <summary>
        /// Detaches only the handlers whose flags say they are attached. It is called from both
        /// HandleIsActiveFalse and OnNavigatedFrom, so running it twice does nothing the second
        /// time.
        /// </summary>
        private void RemoveEventListeners()
        {
            if (this.bleService != null)
            {
                if (this.bleService_StateChangedEvent)
                {
                    this.bleService_StateChangedEvent = false;
                    this.bleService.StateChanged -= this.BleService_StateChanged;
                }

                if (this.bleService_DeviceModeChangedEvent)
                {
                    this.bleService_DeviceModeChangedEvent = false;
                    this.bleService.DeviceModeChanged -= this.BleService_DeviceModeChanged;
                }

                if (this.bleService_DropMeasuredEvent)
                {
                    this.bleService_DropMeasuredEvent = false;
                    this.bleService.DropMeasured -= this.BleService_DropMeasured;
                }

                if (this.bleService_StartGettingDropevent)
                {
                    this.bleService_StartGettingDropevent = false;
                    this.bleService.StartGettingDrop -= this.BleService_StartGettingDrop;
                }
            }
        }

        /// <summary>
        /// OnPageLoad is awaited first so that units and userSettings are loaded before the labels,
        /// the diameter list and the diameter lookup below use them.
        /// </summary>
        private async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            if (!this.IsActive)
                return;

            await OnPageLoad();

            if (this.bleService != null)
            {
                this.CurrentPairedDevice = this.bleService.Equipment;
                AddEventListeners();
                // Once the service is connected, the state shown comes from the device's mode.
                // Before that it comes from the state of the service itself.
                if (this.bleService.State == ServiceState.Connected)
                {
                    this.CurrentDeviceState = this.bleService.DeviceState.GetUiState();
                }
                else
                {
                    this.CurrentDeviceState = this.bleService.State.GetUiState();
                }
            }

            // The constructor fills this list with metric labels; it is rebuilt in the current
            // units, which the setter below converts back with.
            LoadPlateDiameters = new List<string>() { UnitsUtils.DistaceMmConvert(100, units), UnitsUtils.DistaceMmConvert(150, units), UnitsUtils.DistaceMmConvert(200, units), UnitsUtils.DistaceMmConvert(300, units) };

            // These are the same label strings that SetLabels writes, so the headings show the
            // right units even when no drop is selected.
            ForceLabel = "Force (" + UnitsUtils.ForceLabel(units) + ")";
            PressLabel = "Press (" + UnitsUtils.PressureLabel(units) + ")";
            PulseLabel = "Pulse (ms)";
            LoadPlateDiameterLabel = UnitsUtils.DistanceMmLabel(units);

            DoffsetLabel = "R. Offset (" + UnitsUtils.DistanceCmLabel(units) + ")";
            DeflectionLabel = "Deflection (" + UnitsUtils.DeflectionLabel(units) + ")";
            EmodLabel = "Emod (" + UnitsUtils.PressureMpaLabel(units) + ")";

            // The stored diameter is matched to one of the four sizes within 1 mm. A value of
            // 149.6 picks the 150 entry. A value that matches none, such as 175, keeps the first
            // entry, 100.
            var plateDiameter = LoadPlateDiameters.First();

            // userSettings is read without a null check here, so this depends on OnPageLoad having
            // loaded it in the await above.
            if (Math.Abs(this.userSettings.LoadPlateDiameter - 100) < 1)
            {
                plateDiameter = LoadPlateDiameters[0];
            }
            if (Math.Abs(this.userSettings.LoadPlateDiameter - 150) < 1)
            {
                plateDiameter = LoadPlateDiameters[1];
            }
            if (Math.Abs(this.userSettings.LoadPlateDiameter - 200) < 1)
            {
                plateDiameter = LoadPlateDiameters[2];
            }
            if (Math.Abs(this.userSettings.LoadPlateDiameter - 300) < 1)
            {
                plateDiameter = LoadPlateDiameters[3];
            }

            // This goes through the LoadPlateDiameter setter, which converts the label back to
            // millimetres and passes the settings to SetUserDeviceSettings, so each activation
            // writes the chosen diameter back into userSettings.
            LoadPlateDiameter = plateDiameter;
        }

        /// <summary>
        /// RetrievingData stays true after this handler returns. It is cleared by the DropMeasured
        /// handler once a drop has been stored.
        /// </summary>
        private async void BleService_StartGettingDrop(object sender, EventArgs e)
        {
            this.NotificationMessage = "Retrieving Data";
            this.RetrievingData = true;
            this.ShowMessage = true;
            // The message is hidden 10 seconds later whether or not any data has arrived. If a
            // second event comes within that time it starts its own timer, and whichever timer
            // ends first hides the message.
            await Task.Delay(TimeSpan.FromSeconds(10)).ContinueWith(a => this.ShowMessage = false);
        }

        /// <summary>
        /// When the page becomes inactive, the handlers are detached and the user device settings,
        /// including any diameter change, are written to storage.
        /// </summary>
        private async void HandleIsActiveFalse(object sender, EventArgs args)
        {
            if (this.IsActive)
                return;

            if (this.bleService != null)
            {
                RemoveEventListeners();
            }

            if (userSettings != null)
            {
                // The null check covers the case where the page is deactivated before any
                // OnPageLoad has loaded the settings.
                await this.modelProvider.SaveRalvitraUserDeviceSettings(userSettings);
            }
        }

        /// <summary>
        /// The paired equipment is read again on each state change because the service may have
        /// connected to a different device.
        /// </summary>
        private void BleService_StateChanged(object sender, ServiceState e)
        {
            if (this.bleService != null)
            {
                this.CurrentPairedDevice = this.bleService.Equipment;
                this.CurrentDeviceState = e.GetUiState();
            }
        }

        /// <summary>
        /// A change of device mode updates the same two properties as a state change, with the mode
        /// mapped through GetUiState.
        /// </summary>
        private void BleService_DeviceModeChanged(object sender, DeviceMode e)
        {
            if (this.bleService != null)
            {
                this.CurrentPairedDevice = this.bleService.Equipment;
                this.CurrentDeviceState = e.GetUiState();
            }
        }

        /// <summary>
        /// A "Location" parameter replaces the current location, and the drops are then reloaded
        /// for it. Because of the as cast, a value of another type sets Location to null, and
        /// OnPageLoad then skips loading drops.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Location"))
            {
                this.Location = parameters["Location"] as RalvitraLocation;
            }

            base.OnNavigatedTo(parameters);

            await OnPageLoad();
        }

        /// <summary>
        /// This does the same steps as OnNavigatedTo, so loading starts before the page appears.
        /// The loading flag in OnPageLoad makes the later call wait for this one instead of running
        /// a second load.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Location"))
            {
                this.Location = parameters["Location"] as RalvitraLocation;
            }

            base.OnNavigatedTo(parameters);

            await OnPageLoad();
        }

        /// <summary>
        /// Leaving the page detaches the service handlers without saving the settings. Saving is
        /// done only in HandleIsActiveFalse.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            if (this.bleService != null)
            {
                RemoveEventListeners();
            }
        }

        private async Task OnPageLoad()
        {
            // OnPageLoad is started from OnNavigatingTo, OnNavigatedTo and HandleIsActiveTrue,
            // often close together. This flag makes any call that arrives while a load is running
            // wait for that load instead, so the drops are not fetched several times, SelectedDrop
            // is not set more than once, and every caller finds userSettings loaded.
            if (!this.loading)
            {
                this.loading = true;
                var settings = await this.modelProvider.GetApplicationSettings();
                // The units are read before the drops, so the labels built when a drop is selected
                // use the current unit system.
                units = settings.MeasuringUnits;

                if (this.Location != null)
                {
                    try
                    {
                        var drops = await modelProvider.GetRalvitraDrops(this.Location.RalvitraLocationId);
                        // Assigning a new collection runs the Drops setter, which names every drop
                        // by id order.
                        this.Drops = new ObservableCollection<RalvitraDrop>(drops);
                        if (this.Drops.Any())
                        {
                            // The newest drop is taken to be the one with the highest RalvitraDropId.
                            // Its measurements and settings are always reloaded here before it is
                            // selected.
                            var drop = this.Drops.OrderBy(r => r.RalvitraDropId).LastOrDefault();
                            if (drop != null)
                            {
                                var measurements = await modelProvider.GetRalvitraDropMeasurments(drop.RalvitraDropId);
                                drop.Measurments = measurements.ToList();
                                var dropSettings = await this.modelProvider.GetDropSettings(drop.DropSettingsId);
                                drop.RalvitraDropSettings = dropSettings;
                                this.SelectedDrop = drop;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }

                // The settings are fetched only while the field is null, so later loads keep any
                // changes made in memory since the first load.
                if (userSettings == null)
                {
                    userSettings = await this.modelProvider.GetDeviceSettings();
                }

                // A geophone count of 2 shows the D2 row and a count of 3 shows both rows. Any
                // other count leaves the rows as they are.
                if (userSettings.NoOfGeophones == 2)
                {
                    this.ShowD2Row = true;
                }

                if (userSettings.NoOfGeophones == 3)
                {
                    this.ShowD2Row = true;
                    this.ShowD3Row = true;
                }

                this.loading = false;
            }
            else
            {
                // Waiting callers check the flag every 50 ms, so one of them returns no more than
                // about 50 ms after the running load ends.
                while (this.loading)
                {
                    await Task.Delay(50);
                }
            }
        }

        /// <summary>
        /// A null measurement turns on the retrieving message and stores nothing. A measurement
        /// whose load cell signal has no samples is ignored. Otherwise the drop is stored in the
        /// background, then added to Drops and selected on the main thread.
        /// </summary>
        private void BleService_DropMeasured(object sender, Services.DeviceBluetoothLe.Calibration.RawMeasurment e)
        {
            if (e != null)
            {
                if (e.LoadCellSignal.Samples.Any())
                {
                    // Casting to Func<Task> makes StartNew return the async lambda's task without
                    // waiting for it. Nothing awaits that task, so its errors are handled by the
                    // try blocks inside it.
                    Task.Factory.StartNew((Func<Task>)(async () =>
                    {
                        try
                        {
                            // The current Drops.Count is passed with the location id, the
                            // measurement and the service's equipment and calibration. With three
                            // drops already stored, the value passed is 3.
                            var drop = await DropUtils.StoreDrop(this.modelProvider, this.Location.RalvitraLocationId,
                                this.Drops.Count, e, this.bleService.Equipment, this.bleService.Calibration);

                            if (drop != null)
                            {
                                // Drops and SelectedDrop are bound to the page, so they are
                                // changed on the main thread and not on the background thread that
                                // stored the drop.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        this.Drops.Add(drop);

                                        var player = CrossSimpleAudioPlayer.Current;
                                        // The sound is loaded and played each time a drop is
                                        // stored, before the new drop is selected.
                                        player.Load("drop.wav");
                                        player.Play();
                                        // Selecting the new drop starts the setter's work, which
                                        // redraws the graph and the value strings for it.
                                        this.SelectedDrop = drop;
                                    }
                                    catch (Exception ex)
                                    {
                                        Crashes.TrackError(ex);
                                    }
                                });
                            }

                            // This runs once the store call returns, even when it returned null
                            // and no drop was added.
                            this.RetrievingData = false;
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }));
                }
            }
            else
            {
                this.RetrievingData = true;
                this.ShowMessage = true;
            }
        }

        public bool DeletingDrop
        {
            get => deletingDrop;
            set => SetProperty(ref deletingDrop, value);
        }

        public DelegateCommand DeleteDropCommand { get; }
        public DelegateCommand NextDropCommand { get; }
        public DelegateCommand PreviousDropCommand { get; }
        /// <summary>
        /// The background work runs every time a non-null drop is assigned, even if it is the drop
        /// already selected, and it runs after SetProperty has raised the change for the new value.
        /// </summary>
        public RalvitraDrop SelectedDrop
        {
            get => selectedDrop;
            set
            {
                SetProperty(ref selectedDrop, value);
                if (selectedDrop != null)
                {
                    // Missing measurements and settings are loaded in the background before the
                    // labels and graph are built, because SetLabels and CreateModel2 read
                    // RalvitraDropSettings and Measurments.
                    Task.Factory.StartNew((Func<Task>)(async () =>
                    {
                        if (selectedDrop.Measurments == null || selectedDrop.Measurments.Count == 0)
                        {
                            var measurements = await modelProvider.GetRalvitraDropMeasurments(selectedDrop.RalvitraDropId);
                            selectedDrop.Measurments = measurements.ToList();
                        }

                        if (selectedDrop.RalvitraDropSettings == null)
                        {
                            var dropSettings = await this.modelProvider.GetDropSettings(selectedDrop.DropSettingsId);
                            selectedDrop.RalvitraDropSettings = dropSettings;
                        }

                        // SetLabels reads RalvitraDropSettings without a null check, so it is
                        // called only after the fetch above has filled it.
                        SetLabels(selectedDrop);

                        try
                        {
                            // The graph is built inside the main-thread callback, and the new
                            // model is then assigned to GraphModel.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    this.GraphModel = CreateModel2(value);
                                }
                                catch (Exception ex)
                                {
                                    Crashes.TrackError(ex);
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }));
                }
            }
        }

        public RalvitraLocation Location
        {
            get => location;
            set => SetProperty(ref location, value);
        }

        public PlotModel GraphModel
        {
            get => graphModel;
            set => SetProperty(ref graphModel, value);
        }

        public ObservableCollection<RalvitraDrop> Drops
        {
            get => drops;
            set
            {
                // Only assigning a whole new collection runs this naming loop. Drops added later
                // with Add, as DropMeasured does, keep whatever name they already had.
                SetProperty(ref drops, value);
                if (this.drops.Any())
                {
                    for (int i = 0; i < this.drops.Count; i++)
                    {
                        // Names follow ascending RalvitraDropId, not the order of the collection, so
                        // "Drop - 1" is always the lowest id. For ids 7, 3 and 9, id 3 becomes
                        // "Drop - 1", id 7 "Drop - 2" and id 9 "Drop - 3". The sort runs again for
                        // every index, so the cost is quadratic in the number of drops.
                        var drop = this.drops.OrderBy(d => d.RalvitraDropId).ElementAt(i);
                        drop.Name = "Drop - " + (i + 1);
                    }
                }
            }
        }

        public bool ShowD2Row
        {
            get => showD2Row;
            set => SetProperty(ref showD2Row, value);
        }

        public bool ShowD3Row
        {
            get => showD3Row;
            set => SetProperty(ref showD3Row, value);
        }

        public DelegateCommand DismissMessageCommand { get; }
        /// <summary>
        /// Prism runs the callback only when the value actually changes, so DismissMessageCommand
        /// updates its enabled state only on real transitions.
        /// </summary>
        public bool ShowMessage
        {
            get => showMessage;
            set => SetProperty(ref showMessage, value, () => DismissMessageCommand.RaiseCanExecuteChanged());
        }

        /// <summary>
        /// Set true when the device starts sending a drop or sends a null measurement, and set
        /// false once the DropMeasured handler has stored a drop.
        /// </summary>
        public bool RetrievingData
        {
            get => retrievingData;
            set => SetProperty(ref retrievingData, value);
        }

        public string NotificationMessage
        {
            get => notificationMessage;
            set => SetProperty(ref notificationMessage, value);
        }

        public DelegateCommand CreateLocationCommand { get; }

        /// <summary>
        /// Refreshed from the service when the page becomes active and on each state or mode event.
        /// </summary>
        public PairedEquipment CurrentPairedDevice
        {
            get => currentPairedDevice;
            set => SetProperty(ref currentPairedDevice, value);
        }

        public UiStateDevice CurrentDeviceState
        {
            get => currentDeviceState;
            set => SetProperty(ref currentDeviceState, value);
        }

        /// <summary>
        /// InvalidatePlot(true) makes OxyPlot read the series ItemsSource lists again, and the
        /// property-changed event makes bindings fetch GraphModel again.
        /// </summary>
        public void UpdatePlotModel()
        {
            GraphModel.InvalidatePlot(true);
            RaisePropertyChanged(nameof(GraphModel));
        }

        /// <summary>
        /// Every value string is formatted with "N1", one decimal place, by the UnitsUtils
        /// converters in the current units. A LoadPulseDuration of 12.345 becomes "12.3", and
        /// InvariantCulture keeps the decimal point a period.
        /// </summary>
        private void SetLabels(RalvitraDrop drop)
        {
            ForceLabel = "Force (" + UnitsUtils.ForceLabel(units) + ")";
            PressLabel = "Press (" + UnitsUtils.PressureLabel(units) + ")";
            PulseLabel = "Pulse (ms)";
            ForceValue = UnitsUtils.ForceConvert(drop.PeakF, units, "N1");
            PressValue = UnitsUtils.PressureConvert(drop.PeakP, units, "N1");
            PulseValue = drop.LoadPulseDuration.ToString("N1", CultureInfo.InvariantCulture);


            DoffsetLabel = "R. Offset (" + UnitsUtils.DistanceCmLabel(units) + ")";
            DeflectionLabel = "Deflection (" + UnitsUtils.DeflectionLabel(units) + ")";
            EmodLabel = "Emod (" + UnitsUtils.PressureMpaLabel(units) + ")";

            // This reads RalvitraDropSettings without a null check, so the settings must be loaded
            // before it is called.
            D1OffsetValue = UnitsUtils.DistaceCmConvert(drop.RalvitraDropSettings.RadialOffsetD1, units, "N1");
            D1deflectionValue = UnitsUtils.DeflectionConvert(drop.PeakD1, units, "N1");
            D1emodVlaue = UnitsUtils.PressureMpaConvert(drop.E1, units, "N1");

            // The D2 and D3 strings are filled whatever the geophone count is. ShowD2Row and
            // ShowD3Row decide whether the page shows them.
            D2OffsetValue = UnitsUtils.DistaceCmConvert(drop.RalvitraDropSettings.RadialOffsetD2, units, "N1");
            D2deflectionValue = UnitsUtils.DeflectionConvert(drop.PeakD2, units, "N1");
            D2emodVlaue = UnitsUtils.PressureMpaConvert(drop.E2, units, "N1");

            D3OffsetValue = UnitsUtils.DistaceCmConvert(drop.RalvitraDropSettings.RadialOffsetD3, units, "N1");
            D3deflectionValue = UnitsUtils.DeflectionConvert(drop.PeakD3, units, "N1");
            D3emodVlaue = UnitsUtils.PressureMpaConvert(drop.E3, units, "N1");
        }

        /// <summary>
        /// The label and value strings from here on are bound by the page. HandleIsActiveTrue and
        /// SetLabels fill the labels, and SetLabels alone fills the values.
        /// </summary>
        private string forceLabel;
        public string ForceLabel
        {
            get => forceLabel;
            set => SetProperty(ref forceLabel, value);
        }

        private string pressLabel;
        public string PressLabel
        {
            get => pressLabel;
            set => SetProperty(ref pressLabel, value);
        }

        private string pulseLabel;
        public string PulseLabel
        {
            get => pulseLabel;
            set => SetProperty(ref pulseLabel, value);
        }

        /// <summary>
        /// Values are stored as strings that are already formatted in the current units, so the
        /// page displays them as they are.
        /// </summary>
        private string forceValue;
        public string ForceValue
        {
            get => forceValue;
            set => SetProperty(ref forceValue, value);
        }

        private string pressValue;
        public string PressValue
        {
            get => pressValue;
            set => SetProperty(ref pressValue, value);
        }

        private string pulseValue;
        public string PulseValue
        {
            get => pulseValue;
            set => SetProperty(ref pulseValue, value);
        }

        private string doffsetLabel;
        public string DoffsetLabel
        {
            get => doffsetLabel;
            set => SetProperty(ref doffsetLabel, value);
        }

        private string deflectionLabel;
        public string DeflectionLabel
        {
            get => deflectionLabel;
            set => SetProperty(ref deflectionLabel, value);
        }

        private string emodLabel;
        public string EmodLabel
        {
            get => emodLabel;
            set => SetProperty(ref emodLabel, value);
        }

        private string d1OffsetValue;
        public string D1OffsetValue
        {
            get => d1OffsetValue;
            set => SetProperty(ref d1OffsetValue, value);
        }

        private string d1deflectionValue;
        public string D1deflectionValue
        {
            get => d1deflectionValue;
            set => SetProperty(ref d1deflectionValue, value);
        }

        private string d1emodVlaue;
        public string D1emodVlaue
        {
            get => d1emodVlaue;
            set => SetProperty(ref d1emodVlaue, value);
        }

        private string d2OffsetValue;
        public string D2OffsetValue
        {
            get => d2OffsetValue;
            set => SetProperty(ref d2OffsetValue, value);
        }

        private string d2deflectionValue;
        public string D2deflectionValue
        {
            get => d2deflectionValue;
            set => SetProperty(ref d2deflectionValue, value);
        }

        private string d2emodVlaue;
        public string D2emodVlaue
        {
            get => d2emodVlaue;
            set => SetProperty(ref d2emodVlaue, value);
        }

        private string d3OffsetValue;
        public string D3OffsetValue
        {
            get => d3OffsetValue;
            set => SetProperty(ref d3OffsetValue, value);
        }

        private string d3deflectionValue;
        public string D3deflectionValue
        {
            get => d3deflectionValue;
            set => SetProperty(ref d3deflectionValue, value);
        }

        private string d3emodVlaue;
        public string D3emodVlaue
        {
            get => d3emodVlaue;
            set => SetProperty(ref d3emodVlaue, value);
        }

        /// <summary>
        /// This holds the four diameter labels in the current units. The LoadPlateDiameter setter
        /// converts one of these labels back to millimetres.
        /// </summary>
        private List<string> loadPlateDiameters;
        public List<string> LoadPlateDiameters
        {
            get => loadPlateDiameters;
            set => SetProperty(ref loadPlateDiameters, value);
        }

        private string loadPlateDiameter;
        /// <summary>
        /// A null value is ignored, so clearing the picker keeps the last diameter. Before
        /// userSettings has been loaded, only the displayed label changes. After that, each
        /// assignment converts the label to millimetres with the current units and passes the
        /// settings to SetUserDeviceSettings.
        /// </summary>
        public string LoadPlateDiameter
        {
            get { return loadPlateDiameter; }
            set
            {
                if (value != null)
                {
                    SetProperty(ref loadPlateDiameter, value);
                    if (userSettings != null)
                    {
                        if (value != null)
                        {
                            // The conversion uses the same units that built the label, so a label
                            // made from 150 mm converts back to 150 in any unit system.
                            userSettings.LoadPlateDiameter = UnitsUtils.DistaceMmConvertBack(value, units);

                        }
                        modelProvider.SetUserDeviceSettings(userSettings);
                    }
                }

            }
        }

        /// <summary>
        /// HandleIsActiveTrue sets this to the unit label for millimetre distances.
        /// </summary>
        private string loadPlateDiameterLabel;
        public string LoadPlateDiameterLabel
        {
            get => loadPlateDiameterLabel;
            set => SetProperty(ref loadPlateDiameterLabel, value);
        }
    }
}
