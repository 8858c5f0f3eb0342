/*
 * Drives a serial-port device through a state machine kept in State: scanning, connecting,
 * connected, listening for drops and disconnecting. Each public operation first checks State and
 * does nothing unless it matches, then runs blocking Equipment calls on background tasks. It
 * bounds them with a timeout through Task.WhenAny and stops them through per-operation
 * CancellationTokenSources. Results reach callers only through the events. Drop settings reach the
 * shared data model either from user-settings-changed messages, looked up through the model
 * provider, or from SetConfiguration. State gates the order: scan, then Connect or ConnectV2, then
 * StartDropDetection and StopDropDetection, then Disconnect.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ralvitra.Events;
using Ralvitra.Events.Args;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Hardware.Contracts;
using Ralvitra.Model.Hardware.Globals;
using Ralvitra.Model.Hardware.Implementation;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Prism.Events;

namespace Ralvitra.Services.DeviceBluetooth
{
    public class DeviceAccess : IDeviceAccess
    {
        #region private fields

        /// <summary>
        /// Serial port whose PortName follows LastConnectedDevice, so the next open targets the
        /// device id last passed to Connect or ConnectV2.
        /// </summary>
        private readonly ISerialPort port;

        /// <summary>
        /// Every device exchange in this class goes through this object, which is built in the
        /// constructor over the same port and data model.
        /// </summary>
        private readonly IEquipment equipment;

        private readonly IRalvitraDataModel datamodel;

        private readonly IModelProvider modelProvider;

        private CancellationTokenSource scanningTaskTokenSource;

        /// <summary>
        /// Shared by Connect, ConnectV2 and Disconnect. Disconnect and the Connect timeout set it
        /// to null, and the connect tasks read that as a sign that their attempt was abandoned.
        /// </summary>
        private CancellationTokenSource connectionTokenSource;

        /// <summary>
        /// Replaced on each StartDropDetection. Cancelling it ends the drop loop.
        /// </summary>
        private CancellationTokenSource dropTaskTokenSource;

        /// <summary>
        /// The drop loop task. Both stop paths spin until it is null or completed before they talk
        /// to the device again.
        /// </summary>
        private Task listeningFroDrops;

        /// <summary>
        /// Inner open-and-init task of the latest connect attempt. ConnectV2 waits for it before
        /// starting another one.
        /// </summary>
        private Task connectionTask;

        private string lastConnectedDevice;

        #endregion

        #region Constructor

        public DeviceAccess(IModelProvider modelProvider, IEventAggregator ea, ISerialPort port, ITelegramTransmiter teleTransmiter, IRalvitraDataModel datamodel)
        {
            // Equipment is created here rather than injected, and it shares the port, data model
            // and transmitter passed in.
            this.equipment = new Equipment(port, datamodel, teleTransmiter);
            this.datamodel = datamodel;
            this.modelProvider = modelProvider;
            this.port = port;
            // The subscription lives as long as this object, so settings changes are applied
            // whether or not a device is connected.
            ea.GetEvent<UserDropSettingsChangedEvent>().Subscribe(this.OnUserSettingsChanges);
            Calculation = new Calculation(datamodel);
        }

        #endregion
        #region Handlers

        /// <summary>
        /// A null settings result leaves the data model untouched.
        /// </summary>
        private async void OnUserSettingsChanges(UserDropSettingsChangedEventArgs obj)
        {
            var settings = await modelProvider.GetRalvitraUserDeviceSettings(obj.UserId);
            if (settings != null)
            {
                datamodel.UserSettings.sampleTime = (ushort)settings.SampleTime;
                datamodel.UserSettings.pulseBase = settings.PulseBase;
                datamodel.UserSettings.noOfGeophones = settings.NoOfGeophones;
                datamodel.UserSettings.radialOffsetD1 = settings.RadialOffsetD1;
                datamodel.UserSettings.radialOffsetD2 = settings.RadialOffsetD2;
                datamodel.UserSettings.radialOffsetD3 = settings.RadialOffsetD3;
                // Stored settings hold a diameter, but the model holds a radius. For example, 300
                // becomes 150.
                datamodel.UserSettings.loadPlateRadius = settings.LoadPlateDiameter / 2;
                datamodel.UserSettings.poissonsRatio = settings.PoissonsRatio;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Get/Set Last connected device id.
        /// </summary>
        public string LastConnectedDevice
        {
            get => lastConnectedDevice;
            set
            {
                lastConnectedDevice = value;
                // Assigning the port name here means Connect needs no separate port argument.
                port.PortName = value;
            }
        }

        /// <summary>
        /// Get/Set device state
        /// </summary>
        public DeviceState State { get; set; }

        /// <summary>
        /// Get datamodel
        /// </summary>
        public IRalvitraDataModel DataModel => datamodel;


        /// <summary>
        /// Get/Set delay between drops in ms
        /// </summary>
        public int DelayBetweenDrops { get; set; }

        public Calculation Calculation { get; set; }

        #endregion

        #region Events

        public event EventHandler<DropArgs> DropDetectedEvent;

        public event EventHandler<RemoteDeviceArgs> DeviceLocatedEvent;

        public event EventHandler DeviceScanCompleted;

        public event EventHandler<RemoteDeviceArgs> DeviceConnectedEventArgs;

        public event EventHandler<RemoteDeviceArgs> DeviceReconnectingEventArgs;

        public event EventHandler<RemoteDeviceArgs> DeviceDisconnectedEventArgs;

        public event EventHandler<RemoteDeviceArgs> DeviceIssueDetectedEventArgs;

        public event EventHandler<bool> SavedCalibrationEvent;


        #endregion

        #region methods

        /// <summary>
        /// Start scanning bluetooth
        /// </summary>
        /// <param name="timeout">Timeout.</param>
        public void StartScan(int timeout)
        {
            // A scan is started only from Disconnected. While connecting or connected, the call is
            // ignored and raises no event.
            if (State == DeviceState.Disconnected)
            {
                scanningTaskTokenSource?.Cancel();
                scanningTaskTokenSource = new CancellationTokenSource();
                State = DeviceState.ScanningForDevices;


                // StartNew with an async lambda only schedules the work and nothing awaits it, so
                // StartScan returns at once. The token only prevents the work from starting if it
                // is cancelled before the work is scheduled.
                Task.Factory.StartNew(async () =>
                {
                    var timeoutTask = Task.Delay(timeout);
                    var scanningTask = port.GetPortNames(scanningTaskTokenSource.Token);

                    // Whichever finishes first wins. If the delay wins, no devices are reported,
                    // but completion is still raised below.
                    Task task = await Task.WhenAny(scanningTask, timeoutTask);
                    if (task == scanningTask)
                    {
                        // One DeviceLocatedEvent is raised per port name, in the order the
                        // enumeration returned them.
                        foreach (var portName in scanningTask.Result)
                        {
                            OnDeviceLocatedEvent(new RemoteDeviceArgs
                            {
                                DeviceName = portName
                            });
                        }
                    }

                    // Reached on both outcomes, so listeners always get DeviceScanCompleted after
                    // the located events.
                    State = DeviceState.Disconnected;
                    OnDeviceScanCompleted();
                }, scanningTaskTokenSource.Token);
            }
        }

        /// <summary>
        /// Stop BLE scanning.
        /// </summary>
        public void StopScan()
        {
            // Runs whatever the current State is. A scan task that is still running also raises
            // DeviceScanCompleted when it ends, so listeners can see it twice.
            scanningTaskTokenSource?.Cancel();
            scanningTaskTokenSource = null;
            State = DeviceState.Disconnected;
            OnDeviceScanCompleted();
        }

        /// <summary>
        /// Try to connect to device .
        /// </summary>
        /// <param name="deviceId">Device id.</param>
        /// <param name="timeout">Timeout.</param>
        public void Connect(string deviceId, int timeout)
        {
            if (State == DeviceState.Disconnected)
            {
                connectionTokenSource?.Cancel();
                connectionTokenSource = new CancellationTokenSource();
                // Local copy that lets the timeout branch tell whether the shared source still
                // belongs to this attempt.
                var tokenSource = connectionTokenSource;
                State = DeviceState.Connecting;
                // Sets the port name before the open runs.
                LastConnectedDevice = deviceId;

                Task.Factory.StartNew(async () =>
                {
                    var delayTask = Task.Delay(timeout);
                    // Wraps the blocking open and init. Any exception is rethrown as a
                    // cancellation, and either way the status is not RanToCompletion, so the else
                    // branch below reports the disconnect.
                    connectionTask = new Task(() =>
                    {
                        try
                        {
                            equipment.SynchOpenConnection();
                            equipment.SynchInit(connectionTokenSource.Token);
                        }
                        catch (Exception e)
                        {
                            throw new TaskCanceledException(e.Message);
                        }
                    });
                    connectionTask.Start();
                    // Finishing first does not mean success, so the status is checked next.
                    if (await Task.WhenAny(connectionTask, delayTask) == connectionTask)
                    {
                        if (connectionTask.IsCompleted && connectionTask.Status == TaskStatus.RanToCompletion)
                        {
                            // A null source means Disconnect ran while this attempt was
                            // Connecting. Disconnect has already raised its event, so no Connected
                            // event follows.
                            if (connectionTokenSource != null)
                            {
                                State = DeviceState.Connected;
                                OnDeviceConnectedEventArgs(new RemoteDeviceArgs
                                {
                                    DeviceName = deviceId
                                });
                            }
                        }
                        else
                        {
                            State = DeviceState.Disconnected;
                            OnDeviceDisconnectedEventArgs(new RemoteDeviceArgs
                            {
                                DeviceName = deviceId
                            });
                        }
                    }
                    else
                    {
                        // On timeout the source is cancelled and cleared. SynchInit gets the
                        // cancel, but SynchOpenConnection in this method takes no token. A source
                        // already cleared or replaced belongs to a Disconnect or a newer attempt.
                        if (connectionTokenSource != tokenSource) return;
                        connectionTokenSource.Cancel();
                        connectionTokenSource = null;
                        State = DeviceState.Disconnected;
                        OnDeviceDisconnectedEventArgs(new RemoteDeviceArgs
                        {
                            DeviceName = deviceId
                        });
                    }
                }, connectionTokenSource.Token);
            }
        }

        /// <summary>
        /// Disconnect to device.
        /// </summary>
        public void Disconnect()
        {
            // The three checks run one after another. The first sets Disconnected and the second
            // sets Disconnecting, so at most one branch acts per call.
            if (State == DeviceState.Connecting)
            {
                // Cancelling only signals the running init. The connect task sees the null source
                // and skips its Connected event.
                connectionTokenSource?.Cancel();
                connectionTokenSource = null;
                State = DeviceState.Disconnected;
                OnDeviceDisconnectedEventArgs(new RemoteDeviceArgs
                {
                    DeviceName = LastConnectedDevice
                });
            }

            if (State == DeviceState.Connected)
            {
                // Restored if closing throws, so a failed close leaves the device usable as
                // Connected.
                var lastState = State;
                State = DeviceState.Disconnecting;
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        equipment.SynchCloseConnection(false);
                        State = DeviceState.Disconnected;
                        OnDeviceDisconnectedEventArgs(new RemoteDeviceArgs
                        {
                            DeviceName = LastConnectedDevice
                        });
                    }
                    catch
                    {
                        State = lastState;
                    }
                        

                });
            }

            if (State == DeviceState.ListeningForDrops)
            {
                // Setting Disconnecting at once makes repeated calls and StopDropDetection ignore
                // this state until the background work ends.
                State = DeviceState.Disconnecting;
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        dropTaskTokenSource?.Cancel();
                        // The loop must have left SynchGetDrop before SynchCancelDrop, so the
                        // device never gets both calls at once. This blocks a worker thread, not
                        // the caller.
                        SpinWait.SpinUntil(() => listeningFroDrops == null || listeningFroDrops.IsCompleted);
                        // If the device does not confirm the cancel, State goes back to
                        // ListeningForDrops. If anything throws, it goes to Connected.
                        if (equipment.SynchCancelDrop())
                        {
                            equipment.SynchCloseConnection(false);
                            State = DeviceState.Disconnected;
                            OnDeviceDisconnectedEventArgs(new RemoteDeviceArgs
                            {
                                DeviceName = LastConnectedDevice
                            });
                        }
                        else
                        {
                            State = DeviceState.ListeningForDrops;
                        }
                    }
                    catch
                    {
                        State = DeviceState.Connected;
                    }
                });
            }
        }


        /// <summary>
        /// Start drop detection.
        /// </summary>
        public void StartDropDetection()
        {
            if (State == DeviceState.Connected)
            {
                if (dropTaskTokenSource != null && dropTaskTokenSource.IsCancellationRequested)
                {
                    dropTaskTokenSource?.Cancel();
                }

                // A fresh source for each run, so cancelling an earlier run does not affect this
                // one.
                dropTaskTokenSource = new CancellationTokenSource();

                listeningFroDrops = new Task(() =>
                {
                    // One buffer serves the whole loop. Every DropArgs carries this same array, so
                    // a handler that keeps it sees later reads through it.
                    byte[] rdata = new byte[4096];
                    while (dropTaskTokenSource.Token.IsCancellationRequested != true)
                    {

                        // A false result just loops again. Only a cancel ends the loop.
                        var result = equipment.SynchGetDrop(rdata, dropTaskTokenSource.Token);
                        if (result)
                        {
                            OnDropDetectedEvent(new DropArgs
                            {
                                Drop = rdata
                            });
                        }
                    }
                    // The loop leaves State as Connected. Stop and Disconnect then set the final
                    // state once the device answers.
                    State = DeviceState.Connected;
                });
                // State is set before the task starts, so a second start or a stop sees it at once.
                State = DeviceState.ListeningForDrops;
                listeningFroDrops.Start();
            }
        }


        /// <summary>
        /// These wrappers move the blocking spins and device calls off the caller thread.
        /// </summary>
        public Task DisconnectAsync() => Task.Run(Disconnect);

        public Task StartDropDetectionAsync() => Task.Run(StartDropDetection);

        public Task StopDropDetectionAsync() => Task.Run(StopDropDetection);

        /// <summary>
        /// Stop detection.
        /// </summary>
        public void StopDropDetection()
        {
            if (State == DeviceState.ListeningForDrops)
            {
                dropTaskTokenSource?.Cancel();
                // Waits for the loop to leave SynchGetDrop before the device is asked to cancel.
                SpinWait.SpinUntil(() => listeningFroDrops == null || listeningFroDrops.IsCompleted);

                var cancelDrop = equipment.SynchCancelDrop();
                CancellationTokenSource flashToggleCancellationTokenSource = new CancellationTokenSource();

                // When the device does not confirm, State stays ListeningForDrops, so a later stop
                // or disconnect can try the cancel again.
                if (cancelDrop)
                {
                    State = DeviceState.Connected;
                    // The flash toggle is sent only after the device has confirmed the cancel.
                    equipment.SynchFlashToggle(flashToggleCancellationTokenSource.Token);
                }
            }
        }


        /// <summary>
        /// Set local settings.
        /// </summary>
        /// <param name="s">Drop settings.</param>
        public void SetConfiguration(RalvitraDropSettings s)
        {
            // Writes the same model fields as OnUserSettingsChanges. Whichever runs last decides
            // the values.
            datamodel.UserSettings.sampleTime = (ushort)s.SampleTime;
            datamodel.UserSettings.pulseBase = s.PulseBase;
            datamodel.UserSettings.noOfGeophones = s.NoOfGeophones;
            datamodel.UserSettings.radialOffsetD1 = s.RadialOffsetD1;
            datamodel.UserSettings.radialOffsetD2 = s.RadialOffsetD2;
            datamodel.UserSettings.radialOffsetD3 = s.RadialOffsetD3;
            // The parameter is already a radius, unlike the diameter in
            // OnUserSettingsChanges, so it is stored as is.
            datamodel.UserSettings.loadPlateRadius = s.LoadPlateRadius;
            datamodel.UserSettings.poissonsRatio = s.PoissonsRatio;
        }


        #region ConnectionV_2

        /// <summary>
        /// Try to connect to device using new connection approach(stable connection).
        /// </summary>
        /// <param name="deviceId">Device id.</param>
        /// <param name="timeout">Timeout.</param>
        public void ConnectV2(string deviceId, int timeout)
        {
            if (State == DeviceState.Disconnected)
            {
                connectionTokenSource?.Cancel();
                connectionTokenSource = new CancellationTokenSource();
                var tokenSource = connectionTokenSource;
                State = DeviceState.Connecting;
                LastConnectedDevice = deviceId;

                // Waits for the previous inner open and init to finish, so two sequences never run
                // on the equipment together. This blocks the caller thread.
                if (connectionTask!=null)
                    SpinWait.SpinUntil(() => connectionTask.IsCompleted);
                
                // A Task built from an async lambda counts as complete at its first await. Nothing
                // waits on it, so ConnectV2 returns once it is started.
                Task _connectionTask = new Task(async () =>
                {
                    // Because the delay takes the token, a Disconnect ends it early. WhenAny then
                    // takes the timeout branch, sees the cleared source and returns without
                    // raising anything.
                    var delayTask = Task.Delay(timeout, connectionTokenSource.Token);
                    connectionTask = new Task(() =>
                    {
                        try
                        {
                                equipment.SynchOpenConnection(connectionTokenSource.Token);
                                equipment.SynchInit(connectionTokenSource.Token);
                        }
                        catch (Exception e)
                        {
                            // Listeners get this issue event first and then the Disconnected event
                            // from the failure branch.
                            OnDeviceIssueDetectedEventArgs(new RemoteDeviceArgs
                            {
                                DeviceName = deviceId
                            });
                            throw new TaskCanceledException(e.Message);
                        }
                    });
                    connectionTask.Start();
                    if (await Task.WhenAny(connectionTask, delayTask) == connectionTask)
                    {
                        if (connectionTask.IsCompleted && connectionTask.Status == TaskStatus.RanToCompletion)
                        {
                            // A null source means Disconnect has already taken over this attempt.
                            if (connectionTokenSource != null)
                            {
                                State = DeviceState.Connected;
                                OnDeviceConnectedEventArgs(new RemoteDeviceArgs
                                {
                                    DeviceName = deviceId
                                });
                            }
                        }
                        else
                        {
                            State = DeviceState.Disconnected;
                            OnDeviceDisconnectedEventArgs(new RemoteDeviceArgs
                            {
                                DeviceName = deviceId
                            });
                        }
                    }
                    else
                    {
                        // Unlike Connect, the source is not nulled here, so a late success still
                        // finds it non-null. A cleared or replaced source means a Disconnect or a
                        // newer attempt already owns the state.
                        if (connectionTokenSource != tokenSource) return;
                        connectionTokenSource?.Cancel();
                        State = DeviceState.Disconnected;
                        OnDeviceDisconnectedEventArgs(new RemoteDeviceArgs
                        {
                            DeviceName = deviceId
                        });
                    }
                });
                _connectionTask.Start();

            }
        }

        #endregion


        /// <summary>
        /// Save calibration to device.
        /// </summary>
        /// <param name="cp">Calibration parameters.</param>
        /// <param name="fp">File parameters.</param>
        /// <returns>True if the calibration was saved.</returns>
        public bool SaveCalibrationParameters(CalibrationParameters cp, FileParameters fp)
        {
            // Only a Connected device is asked to save. Any other state returns false without
            // contacting the device.
            if (State == DeviceState.Connected && State != DeviceState.ListeningForDrops)
            {
                CancellationTokenSource flashToggleCancellationTokenSource = new CancellationTokenSource();
                return equipment.SynchSaveNewCalibration(fp, cp, flashToggleCancellationTokenSource.Token);
            }

            return false;
        }

        #endregion

        #region Protected

        /// <summary>
        /// These raisers invoke handlers on the calling thread, which for scan, connect, disconnect
        /// and drop events is a background task thread.
        /// </summary>
        protected virtual void OnDeviceLocatedEvent(RemoteDeviceArgs e)
        {
            DeviceLocatedEvent?.Invoke(this, e);
        }

        protected virtual void OnDeviceScanCompleted()
        {
            DeviceScanCompleted?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnDeviceConnectedEventArgs(RemoteDeviceArgs e)
        {
            DeviceConnectedEventArgs?.Invoke(this, e);
        }

        protected virtual void OnDeviceDisconnectedEventArgs(RemoteDeviceArgs e)
        {
            DeviceDisconnectedEventArgs?.Invoke(this, e);
        }

        protected virtual void OnDropDetectedEvent(DropArgs e)
        {
            DropDetectedEvent?.Invoke(this, e);
        }

        protected virtual void OnDeviceIssueDetectedEventArgs(RemoteDeviceArgs e)
        {
            DeviceIssueDetectedEventArgs?.Invoke(this, e);
        }

        protected virtual void OnSavedCalibrationEvent(bool e)
        {
            SavedCalibrationEvent?.Invoke(this, e);
        }

        protected virtual void OnDeviceReconnectingEventArgs(RemoteDeviceArgs e)
        {
            DeviceReconnectingEventArgs?.Invoke(this, e);
        }


        #endregion
    }

    /// <summary>
    /// Drop refers to the drop loop's reused buffer.
    /// </summary>
    public class DropArgs
    {
        public byte[] Drop { get; set; }
    }

    /// <summary>
    /// Holds a port name from a scan, or the device id passed to Connect, ConnectV2 or kept in
    /// LastConnectedDevice.
    /// </summary>
    public class RemoteDeviceArgs
    {
        public string DeviceName { get; set; }
    }
}
