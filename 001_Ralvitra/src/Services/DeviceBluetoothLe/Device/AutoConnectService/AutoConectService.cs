/*
 * Keeps a Bluetooth LE link to the last used paired device and runs its measurement cycle. A loop
 * started by the constructor and by Start calls OnTimerElapsed every 6 seconds, which scans for
 * the device, connects, reads the battery and starts a self-repeating arm chain that reports each
 * drop through DropMeasured. Device traffic goes through SendCommand, which writes a
 * newline-terminated payload and parses the reply that Read assembles from RxQueue, fed byte by
 * byte from read notifications. The link, characteristics, located devices and both state values
 * are shared by the loop, the arm chain and the public query, calibration and pairing methods.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Ralvitra.AppResources;
using Ralvitra.Model.App;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe;
using Ralvitra.Services.DeviceBluetoothLe.Calibration;
using Ralvitra.Services.DeviceBluetoothLe.Commands;
using Microsoft.AppCenter.Crashes;
using Plugin.BluetoothLE;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService
{
     /// <summary>
     /// Holds one link at a time: the connection, the two characteristics and the notification
     /// subscription are set together in Connect and cleared together in Disconnect.
     /// </summary>
     public class AutoConectService : IAutoConectService
     {
          /// <summary>
          /// Source of application settings, paired equipment, equipment records and device
          /// settings; it is read on every tick as well as by the pairing and query paths.
          /// </summary>
          private readonly IModelProvider modelProvider;
          #region privateServiceMembers
          /// <summary>
          /// Devices found by the last scan, keyed by the device Uuid as a string, the same form
          /// ConnectToPotentialRalvitra writes into PairedEquipment.Uuid, so Equipment.Uuid can be
          /// looked up here directly. The scan clears it first and Disconnect clears it after
          /// teardown, so a device has to be found again after every disconnect.
          /// </summary>
          private IDictionary<string, IScanResult> locatedDevices;
          /// <summary>
          /// The current link, or null when none is held. Connect assigns it from the scan result
          /// before the link is up, so a non-null value doesn't mean connected; callers test
          /// IsConnected or IsDisconnected.
          /// </summary>
          private Plugin.BluetoothLE.IDevice connection;
          /// <summary>
          /// Together with writeCharacteristic it decides DeviceConfigured, which the State setter
          /// needs before it will store Connected.
          /// </summary>
          private IGattCharacteristic readCharacteristic;
          private IGattCharacteristic writeCharacteristic;
          /// <summary>
          /// Subscription that posts notification bytes into RxQueue; replaced in Connect and
          /// disposed in Disconnect, so at most one subscription from this class feeds the queue.
          /// </summary>
          private IDisposable readCharacteristicObserver;
          /// <summary>
          /// Bytes received from the device, one item per byte, in arrival order. Read assembles
          /// replies from it and ClearQueues drops what is left before each write; because every
          /// reply comes through this one queue, only one command exchange may be in flight at a
          /// time, or two overlapping SendCommand calls would take each other's bytes.
          /// </summary>
          public BufferBlock<byte> RxQueue { get; set; }
          /// <summary>
          /// Cancels the timer loop. Each ServiceTask keeps the source it started with, so Start
          /// can swap in a new one while the old loop ends after its current delay.
          /// </summary>
          private CancellationTokenSource timerTokenSource;
          /// <summary>
          /// Cancels the running arm chain. A new source is made for each chain and the previous
          /// one is cancelled first, so only the newest chain holds an uncancelled token.
          /// </summary>
          private CancellationTokenSource armTokenSoruce;

          // Connectivity tasks
          private readonly int scanTimerMiliseconds = 10000;
          /// <summary>
          /// Serves both as the period of the timer loop and as the timeout for the connect and the
          /// battery read that OnTimerElapsed issues.
          /// </summary>
          private readonly int timerMilliseconds = 6000;
          /// <summary>
          /// Time Disconnect waits for the link to report that it has closed before giving up.
          /// </summary>
          private readonly int disconnectTimeMiliseconds = 15000;
          /// <summary>
          /// Passed to SetWindowCommand on every arm, after the abort and before compression is set
          /// and the arm command is sent.
          /// </summary>
          private readonly int armingWindow = 60;

          // Data members store state
          private ServiceState state;
          /// <summary>
          /// Written only through DeviceState, so each change raises DeviceModeChanged.
          /// </summary>
          private DeviceMode deviceState;
          /// <summary>
          /// NaN means no level has been read; OnTimerElapsed raises BatteryLevelChanged only when
          /// the value it has just read is not NaN.
          /// </summary>
          private double batteryLevel = double.NaN;

          #endregion
          #region ctor
          /// <summary>
          /// The timer loop starts here, so ticks begin about 6 seconds after construction without
          /// any call to Start; a later Start cancels this loop and starts a new one.
          /// </summary>
          public AutoConectService(IModelProvider modelProvider)
          {
               this.modelProvider = modelProvider;
               this.locatedDevices = new ConcurrentDictionary<string, IScanResult>();
               this.RxQueue = new BufferBlock<byte>();
               this.timerTokenSource = new CancellationTokenSource();
               _ = Task.Factory.StartNew(ServiceTask);
          }

          /// <summary>
          /// Runs until its captured token is cancelled: wait one timer period, check cancellation
          /// again so a Stop during the wait skips the tick, then run one OnTimerElapsed. A tick is
          /// awaited before the next delay starts, so ticks from one loop never overlap; a tick
          /// that takes 20 seconds simply pushes the next one back.
          /// </summary>
          private async Task ServiceTask()
          {
               // Captured once so that a later Start, which replaces timerTokenSource, can't make
               // this loop watch the new source and keep running.
               var tokenSource = this.timerTokenSource;
               while (!tokenSource.IsCancellationRequested)
               {
                    await Task.Delay(timerMilliseconds);
                    if (tokenSource.IsCancellationRequested)
                    {
                         break;
                    }
                    // Exceptions are logged and swallowed so that one failed tick doesn't end the
                    // loop.
                    try
                    {
                         await OnTimerElapsed();
                    }
                    catch (Exception ex)
                    {
                         Crashes.TrackError(ex);
                    }
               }
          }

          #endregion
          #region AutoconnectReflectors
          /// <summary>
          /// Reading State is plain; setting it applies the rule below and always raises
          /// StateChanged, even when the value hasn't changed.
          /// </summary>
          public ServiceState State
          {
               get => this.state;
               set
               {
                    // Connected is stored only when both characteristics are present; otherwise
                    // the link counts as Connecting. Example: a status change to Connected that
                    // arrives before Connect has resolved the characteristics leaves State at
                    // Connecting.
                    if (value == ServiceState.Connected)
                    {
                         if (DeviceConfigured)
                         {
                              this.state = value;
                         }
                         else
                         {
                              this.state = ServiceState.Connecting;
                         }
                    }
                    else
                    {
                         this.state = value;
                    }
                    this.OnStateChanged(this.state);
               }
          }

          /// <summary>
          /// The paired device the service is working for. OnTimerElapsed and EstablishConneciton
          /// set it from the last used device, and Disconnect sets it to null.
          /// </summary>
          public Ralvitra.Model.Hardware.PairedEquipment Equipment { get; set; }
          /// <summary>
          /// Set from Equipment.CalibrationData on each tick before an arm chain starts; Arm reads
          /// ForceSlope and ForceOffset from it to work out the trigger after each drop.
          /// </summary>
          public Calibration Calibration { get; private set; }
          /// <summary>
          /// Every set raises DeviceModeChanged. Armed is set by Arm just before the arm command
          /// goes out; Idle is set by Stop after a successful abort, by OnTimerElapsed when the
          /// link is found closed, and by Arm when the arm reply fails.
          /// </summary>
          public DeviceMode DeviceState
          {
               get => this.deviceState;
               set
               {
                    this.deviceState = value;
                    this.OnDeviceModeChanged(this.deviceState);
               }
          }
          /// <summary>
          /// Setting the level raises no event; the methods that read the battery call
          /// OnBatteryLevelLow themselves after storing it.
          /// </summary>
          public double Batterylevel
          {
               get => this.batteryLevel;
               set
               {
                    this.batteryLevel = value;
               }
          }
          /// <summary>
          /// Drops any bytes left in RxQueue so the next Read starts at the reply to the next
          /// write. TryReceiveAll takes everything available at once; if it finds nothing, the loop
          /// still receives whatever Count reports. Being async void, it can't be awaited by
          /// callers and runs synchronously until its first await.
          /// </summary>
          private async void ClearQueues()
          {
               if (!this.RxQueue.TryReceiveAll(out var rxitems))
               {
                    while (this.RxQueue.Count > 0)
                    {
                         _ = await this.RxQueue.ReceiveAsync();
                    }
               }
          }
          /// <summary>
          /// True once Connect has stored both characteristics and false again after Disconnect;
          /// Write also needs writeCharacteristic before it sends anything.
          /// </summary>
          private bool DeviceConfigured => this.readCharacteristic != null && this.writeCharacteristic != null;
          #endregion
          #region AutoconnectMethods

          /// <summary>
          /// Halts the timer loop and any arm chain, aborts a measurement if the device is armed,
          /// then tears the link down. The result is Disconnect's: false when no link was held or
          /// when the device didn't report closing within 15 seconds.
          /// </summary>
          public async Task<bool> Stop()
          {
               if (this.timerTokenSource != null)
               {
                    this.timerTokenSource.Cancel();
               }
               // The arm chain stops reading first, so the abort's reply reaches the abort alone.
               this.armTokenSoruce?.Cancel();
               if (this.DeviceState == DeviceMode.Armed)
               {
                    // The abort gets its own 6 second budget, since the arm token was just
                    // cancelled and can't carry it.
                    var disarmcts = new CancellationTokenSource(TimeSpan.FromSeconds(6));
                    if (await this.DisArm(disarmcts.Token))
                    {
                         // If the abort fails, DeviceState stays Armed; the link is torn down
                         // either way.
                         this.DeviceState = DeviceMode.Idle;
                    }
                    return await this.Disconnect(TimeSpan.FromMilliseconds(this.disconnectTimeMiliseconds));
               }
               return await this.Disconnect(TimeSpan.FromMilliseconds(this.disconnectTimeMiliseconds));
          }

          /// <summary>
          /// Restarts the timer loop. The old source is cancelled first so the previous loop exits
          /// after its pending delay instead of running ticks alongside the new one. Returns at
          /// once; the first new tick follows one timer period later.
          /// </summary>
          public Task Start()
          {

               if (this.timerTokenSource != null)
               {
                    this.timerTokenSource.Cancel();
               }
               this.timerTokenSource = new CancellationTokenSource();
               _ = Task.Factory.StartNew(this.ServiceTask);
               return Task.CompletedTask;

          }

          /// <summary>
          /// One pass of the connection state machine: connect to the last used device if needed,
          /// and when the link is up and the device isn't armed, read the battery, load calibration
          /// and start an arm chain. Scan and connect happen on separate ticks: after a scan,
          /// hardwareDevice is still null in this pass, so the connect waits for the next tick,
          /// which finds the device in locatedDevices. Exceptions are logged, not thrown.
          /// </summary>
          public async Task OnTimerElapsed()
          {
               try
               {
                    // Resolve applcaition settings
                    var appSettgns = await this.modelProvider.GetApplicationSettings();
                    // Resolve mady paired devices
                    var pairedDevices = await this.modelProvider.GetPairedEquipments();
                    if (pairedDevices != null)
                    {
                         // Grab the list of paired devices from the collection above
                         var paireddevices = pairedDevices.ToList();
                         // Grab the last used device
                         var device = paireddevices.FirstOrDefault(k => k.PairedEquipmentId == appSettgns.LastUsedDeviceId);
                         if (device != null)
                         {
                              // Should we update the equipment update as null
                              if (this.Equipment == null)
                              {
                                   this.Equipment = device;
                              }
                              // A different last used device means the current link belongs to the
                              // old one, so it is dropped before connecting to the new one.
                              if (this.Equipment.Uuid != device.Uuid)
                              {
                                   _ = await this.Disconnect(TimeSpan.FromMilliseconds(this.disconnectTimeMiliseconds));
                              }
                              // A link that the device has closed is torn down so that the state
                              // and queues are reset before the next connect. An arm chain on that
                              // link ends with it, so the device is armed again once reconnected.
                              if (this.connection != null && this.connection.IsDisconnected())
                              {
                                   this.armTokenSoruce?.Cancel();
                                   this.DeviceState = DeviceMode.Idle;
                                   _ = await this.Disconnect(TimeSpan.FromMilliseconds(this.disconnectTimeMiliseconds));
                              }
                              // Assigned again because either Disconnect above sets Equipment to
                              // null.
                              this.Equipment = device;
                              // Test if we are connected
                              if (this.State != ServiceState.Connected)
                              {
                                   // Attempt to connect
                                   // Look for the device in our found list
                                   if (!this.locatedDevices.TryGetValue(this.Equipment.Uuid, out var hardwareDevice))
                                   {
                                        // ScanForDevicesCommand sets Scanning at its start and
                                        // Disconnected at its end, so no second scan is started
                                        // while one is running.
                                        if (this.State != ServiceState.Scanning)
                                        {
                                             // pop off a request to scan
                                             _ = await this.ScanForDevicesCommand(TimeSpan.FromMilliseconds(this.scanTimerMiliseconds));
                                        }
                                   }
                                   if (hardwareDevice != null)
                                   {
                                        // Skipped while a connect is in progress, because Connect
                                        // sets Connecting while it polls.
                                        if (this.State != ServiceState.Connecting)
                                        {
                                             // The connect timeout is the timer period, 6 seconds.
                                             _ = await this.Connect(TimeSpan.FromMilliseconds(this.timerMilliseconds), hardwareDevice);
                                        }
                                   }
                              }

                              if (this.State == ServiceState.Connected)
                              {
                                   // An armed device is waiting for a drop, so no command is sent
                                   // to it; only an idle device gets the battery read and a new
                                   // arm chain.
                                   if (this.DeviceState != DeviceMode.Armed)
                                   {
                                        // Returns NaN when the battery command fails or its reply
                                        // isn't an integer; the result overwrites Batterylevel in
                                        // both cases.
                                        this.Batterylevel = await this.GetBatteryLevelAfterConneciton(TimeSpan.FromMilliseconds(this.timerMilliseconds));
                                        if (!double.IsNaN(this.Batterylevel))
                                        {
                                             this.OnBatteryLevelLow();
                                        }
                                        // Any older chain is cancelled before its source is
                                        // replaced, so at most one chain holds a live token.
                                        if (this.armTokenSoruce != null)
                                        {
                                             this.armTokenSoruce.Cancel();
                                        }
                                        this.armTokenSoruce = new CancellationTokenSource();
                                        var deviceSettings = await this.modelProvider.GetDeviceSettings();
                                        // Get Calibration information
                                        this.Calibration = Device.Calibration.GetCalibration(this.Equipment.CalibrationData);

                                        
                                        // The trigger count is the trigger level divided by the
                                        // shunt reference, plus the force offset, rounded by
                                        // Convert.ToInt32 to the nearest integer with ties to
                                        // even. Anything outside 500..7000 becomes 1000. Example:
                                        // 2400 / 4 + 12.5 gives 612.5, which rounds to 612 and is
                                        // kept; a result of 450 or 7200 would be replaced by 1000.
                                        var trignumber = Convert.ToInt32((deviceSettings.TrigLevel / AppConfiguration.RefShuntValue) + Calibration.ForceOffset);
                                        if (trignumber < 500 || trignumber > 7000)
                                        {
                                             trignumber = 1000;
                                        }
                                        // Pre-trigger times outside 0..30 are replaced by 5; 0 and
                                        // 30 themselves are kept.
                                        var trigtime = deviceSettings.PreTrigTime;
                                        if (trigtime < 0 || trigtime > 30)
                                        {
                                             trigtime = 5;
                                        }

                                        // The arm chain is not awaited: it waits for drops as long as
                                        // the device stays armed, and the timer goes on checking the
                                        // link meanwhile. A chain that fails closes the link, unless
                                        // it was cancelled on purpose.
                                        var armToken = this.armTokenSoruce.Token;
                                        _ = this.Arm(trignumber, trigtime, armToken).ContinueWith(async armed =>
                                        {
                                             // Arm logs its own exceptions and returns false, so
                                             // reading Result here doesn't throw. A false result
                                             // after Stop or a newer chain cancelled the token is
                                             // expected, so only an uncancelled failure closes the
                                             // link.
                                             if (!armed.Result && !armToken.IsCancellationRequested)
                                             {
                                                  _ = await this.Disconnect(TimeSpan.FromMilliseconds(this.disconnectTimeMiliseconds));
                                             }
                                        });
                                   }
                              }
                         }
                    }
               }
               catch (Exception ex)
               {
                    Crashes.TrackError(ex);
               }
          }

          /// <summary>
          /// Tears down the link and resets all per-link state, returning true only after teardown.
          /// It returns false when the device doesn't confirm closing within the given time, which
          /// leaves the connection and characteristics in place for a later attempt, and when no
          /// connection exists, in which case State is put back to what it was.
          /// </summary>
          private async Task<bool> Disconnect(TimeSpan scanIntercal)
          {
               // Kept so a call with no connection can restore State; StateChanged then fires once
               // for Disconnected and again for the restored value.
               ServiceState prevState = this.state;
               this.State = ServiceState.Disconnected;
               if (this.connection != null)
               {
                    if (this.connection.IsConnected())
                    {
                         try
                         {
                              this.connection.CancelConnection();
                              // The first WhenDisconnected signal races the timeout; whichever
                              // finishes first decides the outcome.
                              var delay = Task.Delay(scanIntercal);
                              var ct = new CancellationTokenSource();
                              var disconnected = this.connection.WhenDisconnected().Take(1).ToTask(ct.Token);
                              if (await Task.WhenAny(new Task[] { disconnected, delay }) == delay)
                              {
                                   // Cancelling the token ends the pending wait on
                                   // WhenDisconnected so it doesn't linger after the timeout.
                                   ct.Cancel();
                                   return false;
                              }
                         }
                         catch (Exception ex)
                         {
                              // An exception while closing is logged and teardown goes ahead as if
                              // the link had closed.
                              Crashes.TrackError(ex);
                         }
                    }
                    // Set again in case State changed while the close was awaited.
                    this.State = ServiceState.Disconnected;
                    this.ClearQueues();
                    // Emptying the located devices means the next connect needs a fresh scan.
                    this.locatedDevices.Clear();
                    this.connection = null;
                    this.readCharacteristic = null;
                    this.writeCharacteristic = null;
                    if (this.readCharacteristicObserver != null)
                    {
                         this.readCharacteristicObserver.Dispose();
                         this.readCharacteristicObserver = null;
                    }
                    // Equipment is cleared too; callers that still want the device, such as
                    // OnTimerElapsed, assign it again.
                    this.Equipment = null;
                    return await Task.FromResult(true);
               }

               this.State = prevState;
               return false;
          }

          /// <summary>
          /// Connects to the scanned device within scanIntercal and, on success, resolves the
          /// service, subscribes to notifications and stores both characteristics. It returns true
          /// only when State ends as Connected, which the setter allows only once both
          /// characteristics are stored; permission denial, timeout or an exception gives false.
          /// </summary>
          private async Task<bool> Connect(TimeSpan scanIntercal, IScanResult sc)
          {
               try
               {
                    // Location permission is checked, and requested if missing; without it nothing
                    // else happens and the method returns false.
                    var access = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                    if (access != PermissionStatus.Granted)
                    {
                         var permissions = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                         access = permissions[Permission.Location];
                    }
                    if (access == PermissionStatus.Granted)
                    {
                         // The adapter is switched on only where the platform lets the app control
                         // it; elsewhere the connect goes ahead with the adapter as it is.
                         if (CrossBleAdapter.Current.CanControlAdapterState())
                         {
                              CrossBleAdapter.Current.SetAdapterState(true);
                         }
                         // An open link is closed first, since this class holds one connection at
                         // a time.
                         if (this.connection != null && this.connection.IsConnected())
                         {
                              _ = await this.Disconnect(scanIntercal);
                         }
                         this.connection = sc.Device;
                         if (this.connection.IsConnected())
                         {
                              _ = await this.Disconnect(scanIntercal);
                         }
                         IDisposable statusChange = null;
                         try
                         {
                              // Status changes are mirrored into State only while Connect is
                              // waiting; the subscription is disposed once the wait ends.
                              statusChange = this.connection.WhenStatusChanged()
                                       .Subscribe(this.OnConnectionStatusChanged, exception => Crashes.TrackError(exception));
                         }
                         catch (Exception ex)
                         {
                              Crashes.TrackError(ex);
                         }
                         // Connecting also stops OnTimerElapsed and EstablishConneciton from
                         // starting a second connect while this one waits.
                         this.State = ServiceState.Connecting;
                         try
                         {
                              if (this.connection != null)
                              {
                                   this.connection.Connect(new ConnectionConfig()
                                   {
                                        AndroidConnectionPriority = ConnectionPriority.LowPower,
                                        AutoConnect = false
                                   });
                              }
                         }
                         catch (Exception ex)
                         {
                              Crashes.TrackError(ex);
                         }
                         var delay = Task.Delay(scanIntercal);
                         // Polls every 100 ms until the device reports Connected or scanIntercal
                         // has passed; with 6 seconds this gives up after about 60 checks.
                         while (this.connection.Status != ConnectionStatus.Connected && !delay.IsCompleted)
                         {
                              await Task.Delay(100);
                         }
                         // From here on, status changes are no longer pushed into State;
                         // OnTimerElapsed notices a closed link through IsDisconnected instead.
                         statusChange?.Dispose();
                         // Bytes left from an earlier link are dropped before notifications start
                         // feeding the queue.
                         this.ClearQueues();
                         if (this.connection.Status == ConnectionStatus.Connected)
                         {
                              // Resolve services
                              IGattService service = await this.connection.GetKnownService(new Guid("49535343-fe7d-4ae5-8fa9-9fafd205e455"));
                              IGattCharacteristic readcharacteristic = await service.GetKnownCharacteristics(new Guid("49535343-1e4d-4bd9-ba61-23c647249616"));
                              IGattCharacteristic writecharacteristic = await service.GetKnownCharacteristics(new Guid("49535343-8841-43f4-a8d4-ecbe34729bb3"));
                              this.readCharacteristic = readcharacteristic;
                              if (this.readCharacteristicObserver != null)
                              {
                                   this.readCharacteristicObserver.Dispose();
                              }
                              // Each notification is split into single bytes and posted in order,
                              // so Read can assemble replies that span several notifications. Any
                              // previous subscription is disposed first so it no longer feeds the
                              // queue.
                              this.readCharacteristicObserver = this.readCharacteristic.RegisterAndNotify(false).Subscribe((r) =>
                              {
                                   foreach (Byte b in r.Data)
                                   {
                                        _ = this.RxQueue.Post(b);
                                   }
                              }, exception => Crashes.TrackError(exception));
                              // At this point writeCharacteristic is still null, so the setter
                              // stores Connecting; the assignment after writeCharacteristic is set
                              // is the one that yields Connected.
                              this.State = ServiceState.Connected;
                              this.writeCharacteristic = writecharacteristic;
                              this.State = ServiceState.Connected;
                              service = null;
                              readcharacteristic = null;
                         }
                         return this.State == ServiceState.Connected;
                    }
               }
               catch (Exception e)
               {
                    Crashes.TrackError(e);
               }
               return false;
          }

          /// <summary>
          /// The status argument is not used; the current connection status is read instead and
          /// cast to ServiceState by numeric value, so the two enums must keep matching values.
          /// Exceptions are logged.
          /// </summary>
          private void OnConnectionStatusChanged(ConnectionStatus status)
          {
               try
               {
                    this.State = (ServiceState)this.connection.Status;
               }
               catch (Exception ex)
               {
                    Crashes.TrackError(ex);
               }
          }

          /// <summary>
          /// Sends the abort command with up to 3 retries; true unless the command ends in Failure.
          /// </summary>
          private async Task<bool> DisArm(CancellationToken token)
          {
               CommandResponse comandResponse = await this.SendCommand(new CtrlAbortCommand(), token, 3);
               if (comandResponse.State == CommandResponseState.Failure)
               {
                    return false;
               }
               return true;
          }
          /// <summary>
          /// Arms the device, waits for one drop, then re-arms by calling itself, so a chain runs
          /// as long as each arm command succeeds. Setup is abort, measurement window, compression,
          /// then the arm command; a failure in any of the first three returns false, and any
          /// exception, including a cancellation that escapes SendCommand, is logged and returns
          /// false.
          /// </summary>
          private async Task<bool> Arm(int trigValue, int trigTime, CancellationToken token)
          {
               try
               {
                    if (!await this.DisArm(token))
                    {
                         return false;
                    }
                    CommandResponse comandResponse = await this.SendCommand(new SetWindowCommand(this.armingWindow), token, 3);
                    if (comandResponse.State == CommandResponseState.Failure)
                    {
                         return false;
                    }
                    comandResponse = await this.SendCommand(new SetCompressionCommand(CommpressionType.HuffmanCompression), token, 3);
                    if (comandResponse.State == CommandResponseState.Failure)
                    {
                         return false;
                    }
                    // Armed is set before the arm command is sent, because SendCommand returns
                    // only after the drop frame has arrived; OnTimerElapsed sees Armed while the
                    // device waits and leaves it alone.
                    this.DeviceState = DeviceMode.Armed;
                    CommandResponse armCommandResponse = await this.SendCommand(new CtrlArmCommand(trigValue, trigTime), token, 3);
                    if (armCommandResponse.State == CommandResponseState.Successful)
                    {
                         // The measured drop goes to DropMeasured listeners before the next arm
                         // begins.
                         OnDropMeasured(armCommandResponse.PayloadData);
                         // arm again
                         var settings = await modelProvider.GetDeviceSettings();
                         // The pause between drops comes from the device settings, read again for
                         // each drop.
                         await Task.Delay(settings.DelayBetweenDrops);
                         // The next trigger uses the shunt reference just measured: trigger level
                         // divided by (ForceSlope / ShuntedRefValue), plus ForceOffset, truncated
                         // toward zero by the int cast. Example: level 2000, slope 5 and reference
                         // 2 give 2000 / 2.5 = 800, and an offset of 10 gives 810. The same
                         // 500..7000 range applies, with 1000 as the fallback.
                         var aftertrig = (int)((settings.TrigLevel / (Calibration.ForceSlope / armCommandResponse.PayloadData.ShuntedRefValue)) + Calibration.ForceOffset);
                         if (aftertrig < 500 || aftertrig > 7000)
                         {
                             aftertrig = 1000;
                         }
                         // Each drop adds one nested call. The nested result isn't checked, so
                         // this level returns true once its own arm command has succeeded; the
                         // pre-trigger time stays as first given.
                         await this.Arm(aftertrig, trigTime, token);
                    }
                    else
                    {
                        // A failed arm reply leaves the device idle and closes the link here; the
                        // method still returns true, so the continuation in OnTimerElapsed doesn't
                        // disconnect a second time.
                        this.DeviceState = DeviceMode.Idle;
                        _ = await this.Disconnect(TimeSpan.FromMilliseconds(this.disconnectTimeMiliseconds));
                    }
               }
               catch (Exception ex)
               {
                    Crashes.TrackError(ex);
                    return false;
               }
               return true;
          }
          #endregion
          #region events
          /// <summary>
          /// Each event below is raised from a task started with Task.Factory.StartNew, so the
          /// raising code goes on without waiting for handlers.
          /// </summary>
          public event EventHandler<ServiceState> StateChanged;
          public event EventHandler<double> BatteryLevelChanged;
          public event EventHandler<DeviceMode> DeviceModeChanged;
          public event EventHandler DeviceShutDown;
          public event EventHandler<RawMeasurment> DropMeasured;
          public event EventHandler StartGettingDrop;
          /// <summary>
          /// Raised by SendCommand when a reply contains the powering-down text.
          /// </summary>
          private void OnDeviceShutdown()
          {
               _ = Task.Factory.StartNew(() => { DeviceShutDown?.Invoke(this, new EventArgs()); });
          }
          /// <summary>
          /// Raised after each battery read and when a reply contains the low-battery text. It
          /// carries Batterylevel as read when the task runs, which is NaN if no level has been
          /// stored.
          /// </summary>
          private void OnBatteryLevelLow()
          {
               _ = Task.Factory.StartNew(() => { this.BatteryLevelChanged?.Invoke(this, this.Batterylevel); });
          }
          /// <summary>
          /// For Connected, DeviceConfigured is checked again when the task runs, so listeners see
          /// Connecting if the characteristics have been cleared in the meantime.
          /// </summary>
          private void OnStateChanged(ServiceState e)
          {
               if (e == ServiceState.Connected)
               {
                    _ = Task.Factory.StartNew(() =>
                    {
                         this.StateChanged?.Invoke(this, this.DeviceConfigured ? e : ServiceState.Connecting);
                    });
               }
               else
               {
                    _ = Task.Factory.StartNew(() =>
                    {
                         this.StateChanged?.Invoke(this, e);
                    });
               }
          }
          /// <summary>
          /// Handler exceptions are logged rather than left in the discarded task.
          /// </summary>
          private void OnDeviceModeChanged(DeviceMode e)
          {
               _ = Task.Factory.StartNew(() =>
               {
                    try
                    {
                         this.DeviceModeChanged?.Invoke(this, e);
                    }
                    catch (Exception ex)
                    {
                         Crashes.TrackError(ex);
                    }
               });
          }
          /// <summary>
          /// Raised by Read as soon as the first byte of a binary frame arrives, before the rest of
          /// the frame is read.
          /// </summary>
          protected virtual void OnDropStarted()
          {
               _ = Task.Factory.StartNew(() =>
               {
                    try
                    {
                         this.StartGettingDrop?.Invoke(this, new EventArgs());
                    }
                    catch (Exception ex)
                    {
                         Crashes.TrackError(ex);
                    }
               });
          }
          /// <summary>
          /// Raised by Arm for each successful drop with the parsed measurement; handler exceptions
          /// are logged.
          /// </summary>
          protected virtual void OnDropMeasured(RawMeasurment e)
          {
               _ = Task.Factory.StartNew(() =>
               {
                    try
                    {
                         this.DropMeasured?.Invoke(this, e);
                    }
                    catch (Exception ex)
                    {
                         Crashes.TrackError(ex);
                    }
               });
          }
          #endregion
          #region communicationMethods

          /// <summary>
          /// Scans for scanIntercal, fills locatedDevices and calls scanResult for each new entry.
          /// Devices the system has already paired are added from one subscription, but only those
          /// with a name; the live scan adds every device it sees. State is Scanning during the
          /// scan and Disconnected afterwards whatever the outcome; the result is false on
          /// permission denial or an exception.
          /// </summary>
          public async Task<bool> ScanForDevicesCommand(TimeSpan scanIntercal, Func<IScanResult, Task> scanResult=null)
          {
               State = ServiceState.Scanning;
               bool scanStatus = true;
               try
               {
                    var access = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                    if (access != PermissionStatus.Granted)
                    {
                         var permissions = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                         access = permissions[Permission.Location];
                    }
                    if (access == PermissionStatus.Granted)
                    {
                         // Results of earlier scans are discarded, so only devices seen in this
                         // scan can be connected afterwards.
                         locatedDevices.Clear();
                         if (this.connection != null && this.connection.IsConnected())
                         {
                              _ = await this.Disconnect(scanIntercal);
                         }
                         if (CrossBleAdapter.Current.CanControlAdapterState())
                         {
                              CrossBleAdapter.Current.SetAdapterState(true);
                         }

                         /* scan  */
                         CrossBleAdapter.Current.GetPairedDevices()
                              .Subscribe(async devs =>
                              {
                                   foreach (var d in devs)
                                   {
                                        if (!locatedDevices.ContainsKey(d.Uuid.ToString()))
                                        {
                                             var item = new ScanResult(d);
                                             if (item.Name != null)
                                             {
                                                  locatedDevices.Add(d.Uuid.ToString(), item);
                                                  if (scanResult != null)
                                                  {
                                                       await scanResult(item);
                                                  }
                                             }
                                        }
                                   }
                              }, exception => Crashes.TrackError(exception));
                         // Any scan already running is stopped before the new one starts.
                         CrossBleAdapter.Current.StopScan();


                         var config = new ScanConfig()
                         {
                              ScanType = BleScanType.LowLatency,
                         };
                         var scanner = CrossBleAdapter.Current
                              .Scan(config)
                              .Subscribe(g =>
                              {
                                   // Each device is added once, at the first advertisement seen;
                                   // later advertisements from it are ignored.
                                   if (!locatedDevices.ContainsKey(g.Device.Uuid.ToString()))
                                   {
                                        var item = new ScanResult(g.Device);
                                        locatedDevices.Add(g.Device.Uuid.ToString(), item);
                                        if (scanResult != null)
                                        {
                                             // The callback is waited on synchronously inside the
                                             // subscription, so a slow callback holds up handling
                                             // of later scan results.
                                             scanResult(item).GetAwaiter().GetResult();
                                        }

                                   }
                              }, exception => Crashes.TrackError(exception));
                         // Wait for scan interval to occur
                         await Task.Delay(scanIntercal);
                         // Stopping the adapter scan and disposing the subscription together end
                         // result delivery once the window is over.
                         CrossBleAdapter.Current.StopScan();
                         scanner.Dispose();
                    }
                    else
                    {
                         scanStatus = false;
                    }
               }
               catch (Exception ex)
               {
                    Crashes.TrackError(ex);
                    scanStatus = false;
               }
               // Disconnected is set even on failure, so callers must check the returned flag
               // rather than State.
               this.State = ServiceState.Disconnected;
               return scanStatus;
          }

          /// <summary>
          /// Connects to a candidate device and reads its identity and calibration into a new
          /// PairedEquipment; this method stores nothing through modelProvider itself. NotConnected
          /// means the connect failed, FailedValidation that the serial number or a calibration
          /// command failed, Validated that all calibration commands succeeded. equipmentUpdate
          /// gets the same record each time a field is filled. The link stays open unless the
          /// serial number read failed.
          /// </summary>
          public async Task<DeviceConnectionValidation> ConnectToPotentialRalvitra(TimeSpan scanIntercal, IScanResult device,
               Func<PairedEquipment, Task> equipmentUpdate = null)
          {
               var initial = DeviceConnectionValidation.NotConnected;
               if (await this.Connect(scanIntercal, device))
               {
                    var pd = new PairedEquipment();
                    if (this.connection != null)
                    {
                         pd.Uuid = this.connection.Uuid.ToString();
                    }
                    pd.DeviceName = device.Name;
                    // One 60 second token covers all the commands that follow, so the whole
                    // sequence, not each command, must finish within a minute.
                    var commandToken = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                    // The serial number is required. The load cell and geophone serials below are
                    // optional: a successful reply with no value gives an empty string, and a
                    // failed command leaves the field unset.
                    var serialNumber = await this.SendCommand(new GetSystemCommand("SerialNumber"), commandToken.Token);
                    if (serialNumber.State == CommandResponseState.Failure)
                    {
                         _ = await this.Disconnect(scanIntercal);
                         return DeviceConnectionValidation.FailedValidation;
                    }
                    else
                    {
                         pd.DeviceSn = serialNumber.SimpleData;
                         if (equipmentUpdate != null)
                         {
                              await equipmentUpdate(pd);
                         }
                    }
                    var loadCellSn = await this.SendCommand(new GetSystemCommand("LcellSn"), commandToken.Token);
                    if (loadCellSn.State == CommandResponseState.Successful)
                    {
                         pd.LoadCellSn = loadCellSn.SimpleData != null ? loadCellSn.SimpleData : "";
                         if (equipmentUpdate != null)
                         {
                              await equipmentUpdate(pd);
                         }
                    }
                    var geosn = await this.SendCommand(new GetSystemCommand("Geo1Sn"), commandToken.Token);
                    if (geosn.State == CommandResponseState.Successful)
                    {
                         pd.GeophoneOneSn = geosn.SimpleData != null ? geosn.SimpleData : "";
                         if (equipmentUpdate != null)
                         {
                              await equipmentUpdate(pd);
                         }
                    }
                    geosn = await this.SendCommand(new GetSystemCommand("Geo2Sn"), commandToken.Token);
                    if (geosn.State == CommandResponseState.Successful)
                    {
                         pd.GeophoneTwoSn = geosn.SimpleData != null ? geosn.SimpleData : "";
                         if (equipmentUpdate != null)
                         {
                              await equipmentUpdate(pd);
                         }
                    }
                    geosn = await this.SendCommand(new GetSystemCommand("Geo3Sn"), commandToken.Token);
                    if (geosn.State == CommandResponseState.Successful)
                    {
                         pd.GeophoneThreeSn = geosn.SimpleData != null ? geosn.SimpleData : "";
                         if (equipmentUpdate != null)
                         {
                              await equipmentUpdate(pd);
                         }
                    }
                    // The serials read above go into the calibration record, which ReadCalibration
                    // then fills with the device's values.
                    Calibration cali = new Calibration()
                    {
                         LoadCellSerialNumber = pd.LoadCellSn,
                         GeophoneOneSerialNumber = pd.GeophoneOneSn,
                         GeophoneTwoSerialNumber = pd.GeophoneTwoSn,
                         GeophoneThreeSerialNumber = pd.GeophoneThreeSn
                    };

                    var readCali = await this.ReadCalibration(cali, commandToken.Token);
                    // The payload is stored even when ReadCalibration failed, holding only the
                    // values read before the first failure.
                    pd.CalibrationData = cali.GetCalibrationPayload();


                    if (equipmentUpdate != null)
                    {
                         await equipmentUpdate(pd);
                    }
                    if (readCali)
                    {
                         return DeviceConnectionValidation.Validated;
                    }
                    return DeviceConnectionValidation.FailedValidation;
               }
               return initial;
          }

          /// <summary>
          /// Makes the given device the default and last used one, creating its paired record if
          /// needed. A device not yet paired must match an equipment record by serial number, or
          /// nothing is saved and false is returned. A failed save returns false at once, leaving
          /// earlier saves, such as cleared defaults, in place.
          /// </summary>
          public async Task<bool> PairDeviceCommand(PairedEquipment device)
          {
               var uuid = device.Uuid;
               var pairedDevices = (await this.modelProvider.GetPairedEquipments()).ToList();
               // Existing pairings are matched by Uuid only.
               var pairedDevice = pairedDevices.FirstOrDefault(k => k.Uuid == uuid);
               if (pairedDevice == null)
               {
                    var eq = (await this.modelProvider.GetEquipments()).ToList().FirstOrDefault(h => h.SerialNumber == device.DeviceSn);
                    if (eq == null)
                    {
                         return false;
                    }
                    // The incoming record is created as a new pairing linked to the matched
                    // equipment and then used as the paired device.
                    device.PairedEquipmentId = 0;
                    device.EquipmentId = eq.EquipmentId;
                    var result = await this.modelProvider.CreatePairedEquipment(device);
                    if (!result)
                    {
                         return false;
                    }
                    pairedDevice = device;
               }
               // Defaults come from the list loaded before any creation, so a new record isn't
               // among them. If the paired device is already the default, it is saved once as
               // false here and again as true below.
               var defaultDevices = pairedDevices.Where(k => k.DefaultDevice).ToList();
               foreach (var dd in defaultDevices)
               {
                    dd.DefaultDevice = false;
                    var defaultresult = await this.modelProvider.SavePairedEquipment(dd);
                    if (!defaultresult)
                    {
                         return false;
                    }
               }
               pairedDevice.DefaultDevice = true;
               // Assign new calibration data if passed
               if (device.CalibrationData != null)
               {
                    // Calibration is replaced only when the caller passes some; null keeps the
                    // stored data.
                    pairedDevice.CalibrationData = device.CalibrationData;
               }
               var pairedResult = await this.modelProvider.SavePairedEquipment(pairedDevice);
               if (!pairedResult)
               {
                    return false;
               }
               var appSettings = await this.modelProvider.GetApplicationSettings();
               // OnTimerElapsed and EstablishConneciton pick their device by LastUsedDeviceId, so
               // from the next tick the service works with this one.
               appSettings.LastUsedDeviceId = pairedDevice.PairedEquipmentId;
               await this.modelProvider.SaveAppSettings(appSettings);
               return true;
          }

          /// <summary>
          /// Brings up a link to the last used device within attempTimout and reports whether State
          /// is Connected afterwards. It follows the steps of OnTimerElapsed, but looks the device
          /// up again after a scan so scan and connect happen in one call, and it never arms. When
          /// eq is given, the lookup and connect are skipped and the result is false.
          /// </summary>
          private async Task<bool> EstablishConneciton(TimeSpan attempTimout, PairedEquipment eq = null)
          {
               if (eq == null)
               {
                    // Resolve applcaition settings
                    var appSettgns = await this.modelProvider.GetApplicationSettings();
                    // Resolve mady paired devices
                    var pairedDevices = await this.modelProvider.GetPairedEquipments();
                    if (pairedDevices != null)
                    {
                         // Grab the list of paired devices from the collection above
                         var paireddevices = pairedDevices.ToList();
                         // Grab the last used device
                         eq = paireddevices.FirstOrDefault(k => k.PairedEquipmentId == appSettgns.LastUsedDeviceId);
                    }
                    if (eq != null)
                    {
                         // Should we update the equipment update as null
                         if (this.Equipment == null)
                         {
                              this.Equipment = eq;
                         }
                         if (this.Equipment.Uuid != eq.Uuid)
                         {
                              _ = await this.Disconnect(attempTimout);
                         }
                         if (this.connection != null && this.connection.IsDisconnected())
                         {
                              _ = await this.Disconnect(attempTimout);
                         }
                         this.Equipment = eq;
                         // Test if we are connected
                         if (this.State != ServiceState.Connected)
                         {
                              // Attempt to connect
                              // Look for the device in our found list
                              if (!this.locatedDevices.TryGetValue(this.Equipment.Uuid, out var hardwareDevice))
                              {
                                   if (this.State != ServiceState.Scanning)
                                   {
                                        // pop off a request to scan
                                        _ = await this.ScanForDevicesCommand(attempTimout);
                                        // Looked up again straight after the scan so the connect
                                        // below can use the result at once.
                                        _ = this.locatedDevices.TryGetValue(this.Equipment.Uuid, out hardwareDevice);
                                   }
                              }
                              if (hardwareDevice != null)
                              {
                                   if (this.State != ServiceState.Connecting)
                                   {
                                        _ = await this.Connect(attempTimout, hardwareDevice);
                                   }
                              }
                         }
                         // An existing Connected link returns true without any scan or connect.
                         if (this.State == ServiceState.Connected)
                         {
                              return true;
                         }

                    }
               }
               return false;
          }

          /// <summary>
          /// Reads the device's drop counter. Returns 0 when no link could be made, the command
          /// failed or the reply isn't an integer, so a failure looks the same as an empty counter.
          /// </summary>
          public async Task<int> GetDeviceDropCount(TimeSpan attempTimout, IScanResult device = null)
          {
               if (await this.EstablishConneciton(attempTimout))
               {
                    // Each step of EstablishConneciton and then this command each get the full
                    // attempTimout, so the whole call can take several times that long.
                    var commandToken = new CancellationTokenSource(attempTimout);
                    var dropCounter = await this.SendCommand(new GetProgramCommand("DropCount"), commandToken.Token);
                    if (dropCounter.State == CommandResponseState.Successful)
                    {
                         if (int.TryParse(dropCounter.SimpleData, out var val))
                         {
                              return val;
                         }
                    }
               }
               return 0;
          }
          /// <summary>
          /// Same path as GetDeviceDropCount, for the battery: the integer reply is turned into a
          /// level by BleServiceUtils.ResolveBatteryLevel, stored and announced through
          /// BatteryLevelChanged. NaN means no level was obtained.
          /// </summary>
          public async Task<double> GetBatteryLevel(TimeSpan attempTimout, IScanResult dev = null)
          {
               if (await this.EstablishConneciton(attempTimout))
               {
                    var commandToken = new CancellationTokenSource(attempTimout);
                    var batLevel = await this.SendCommand(new GetProgramCommand("BvoltageLevel"), commandToken.Token);
                    if (batLevel.State == CommandResponseState.Successful)
                    {
                         if (int.TryParse(batLevel.SimpleData, out var val))
                         {
                              var blvl = BleServiceUtils.ResolveBatteryLevel(val);
                              this.Batterylevel = blvl;
                              this.OnBatteryLevelLow();
                              return blvl;
                         }
                    }
               }
               return double.NaN;
          }

          /// <summary>
          /// Writes the load cell offset, then the gain as ForceSlope, formatted with the invariant
          /// culture so the decimal separator is a dot whatever the current culture. The gain is
          /// written only after the offset was accepted; a failure on the gain leaves the new
          /// offset on the device.
          /// </summary>
          public async Task<bool> SetDeviceLoadCellCalibration(TimeSpan attempTimout, double lcellOffset, double lcellGain, IScanResult device = null)
          {
               if (await this.EstablishConneciton(attempTimout))
               {
                    var commandToken = new CancellationTokenSource(attempTimout);
                    var lcellOffsetSetter = await this.SendCommand(new SetCalibrationCommand("ForceOffset",
                        lcellOffset.ToString(CultureInfo.InvariantCulture)), commandToken.Token);
                    if (lcellOffsetSetter.State == CommandResponseState.Successful)
                    {
                         var lcellslopeSetter = await this.SendCommand(new SetCalibrationCommand("ForceSlope",
                             lcellGain.ToString(CultureInfo.InvariantCulture)), commandToken.Token);
                         if (lcellslopeSetter.State == CommandResponseState.Successful)
                         {
                              return true;
                         }
                    }
               }
               return false;
          }
          /// <summary>
          /// Writes one geophone's values in the order resonance frequency, damping, offset, slope,
          /// each only after the previous one was accepted; true only when all four were. All four
          /// share one attempTimout token, and geoindex is passed through as given.
          /// </summary>
          public async Task<bool> SetDeviceGeophoneCalibration(TimeSpan attempTimout, int geoindex, double rfrequency, double damping,
              double channelOffset, double slope, IScanResult device = null)
          {

               if (await this.EstablishConneciton(attempTimout))
               {
                    var commandToken = new CancellationTokenSource(attempTimout);
                    var geoResSetter = await this.SendCommand(new SetCalibrationCommand("GeoResonanceFrequency",
                        geoindex, rfrequency.ToString(CultureInfo.InvariantCulture)), commandToken.Token);
                    if (geoResSetter.State == CommandResponseState.Successful)
                    {
                         var geoDampingSetter = await this.SendCommand(new SetCalibrationCommand("GeoDamping",
                             geoindex, damping.ToString(CultureInfo.InvariantCulture)), commandToken.Token);
                         if (geoDampingSetter.State == CommandResponseState.Successful)
                         {
                              var geoOffsetSetter = await this.SendCommand(new SetCalibrationCommand("GeoOffset", geoindex,
                                  channelOffset.ToString(CultureInfo.InvariantCulture)), commandToken.Token);
                              if (geoOffsetSetter.State == CommandResponseState.Successful)
                              {
                                   var geoslopeSetter = await this.SendCommand(new SetCalibrationCommand("GeoSlope", geoindex,
                                       slope.ToString(CultureInfo.InvariantCulture)), commandToken.Token);
                                   if (geoslopeSetter.State == CommandResponseState.Successful)
                                   {
                                        return true;
                                   }
                              }
                         }
                    }
               }
               return false;
          }

          /// <summary>
          /// Battery read for an established link: unlike GetBatteryLevel it doesn't try to
          /// connect, and it catches exceptions. On success it stores the level and raises
          /// BatteryLevelChanged; otherwise it returns NaN and leaves Batterylevel as it was.
          /// </summary>
          private async Task<double> GetBatteryLevelAfterConneciton(TimeSpan attempTimout)
          {
               var commandToken = new CancellationTokenSource(attempTimout);
               try {
                    var batLevel = await this.SendCommand(new GetProgramCommand("BvoltageLevel"), commandToken.Token);
                    if (batLevel.State == CommandResponseState.Successful)
                    {
                         if (int.TryParse(batLevel.SimpleData, out var val))
                         {
                              var blvl = BleServiceUtils.ResolveBatteryLevel(val);
                              this.Batterylevel = blvl;
                              this.OnBatteryLevelLow();
                              return blvl;
                         }
                    }
               }
               catch(Exception ex)
               {
                    Crashes.TrackError(ex);
               }
               return double.NaN;
          }
          /// <summary>
          /// Reads the force and the three geophone calibration values into cali. Every command is
          /// sent even after one fails, but once state is false no further value is stored.
          /// Example: if ForceOffset fails, ForceSlope keeps its read value, all geophone fields
          /// keep what cali already held, and the result is false. A reply that fails to parse
          /// leaves its field unchanged without making the result false.
          /// </summary>
          private async Task<bool> ReadCalibration(Calibration cali, CancellationToken token, int retryCount = 3)
          {
               bool state = true;
               var results = await SendCommand(new GetCalibrationCommand("ForceSlope"), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.ForceSlope = val;
                    }
               }
               results = await SendCommand(new GetCalibrationCommand("ForceOffset"), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.ForceOffset = val;
                    }
               }
               // Geophones 1 to 3 on the device map to indexes 0 to 2 in the arrays.
               results = await SendCommand(new GetCalibrationCommand("GeoOffset", 1), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.GeoOffset[0] = val;
                    }
               }
               results = await SendCommand(new GetCalibrationCommand("GeoOffset", 2), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.GeoOffset[1] = val;
                    }
               }
               results = await SendCommand(new GetCalibrationCommand("GeoOffset", 3), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.GeoOffset[2] = val;
                    }
               }

               results = await SendCommand(new GetCalibrationCommand("GeoSlope", 1), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.GeoSlope[0] = val;
                    }
               }
               results = await SendCommand(new GetCalibrationCommand("GeoSlope", 2), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.GeoSlope[1] = val;
                    }
               }
               results = await SendCommand(new GetCalibrationCommand("GeoSlope", 3), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.GeoSlope[2] = val;
                    }
               }

               results = await SendCommand(new GetCalibrationCommand("GeoDamping", 1), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.GeoDamping[0] = val;
                    }
               }
               results = await SendCommand(new GetCalibrationCommand("GeoDamping", 2), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.GeoDamping[1] = val;
                    }
               }
               results = await SendCommand(new GetCalibrationCommand("GeoDamping", 3), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.GeoDamping[2] = val;
                    }
               }

               results = await SendCommand(new GetCalibrationCommand("GeoResonanceFrequency", 1), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.GeoResonanceFrequency[0] = val;
                    }
               }
               results = await SendCommand(new GetCalibrationCommand("GeoResonanceFrequency", 2), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.GeoResonanceFrequency[1] = val;
                    }
               }
               results = await SendCommand(new GetCalibrationCommand("GeoResonanceFrequency", 3), token, retryCount);
               state &= results.State == CommandResponseState.Successful;
               if (state)
               {
                    if (double.TryParse(results.SimpleData, NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                         cali.GeoResonanceFrequency[2] = val;
                    }
               }
               return state;
          }
          /// <summary>
          /// Sends a command and waits for its reply, retrying up to retryCount more times, so 4
          /// attempts with the default of 3. A reply whose first byte is above 8 is a text line,
          /// one at or below 8 a binary frame; the command's Validate decides success. Low-battery
          /// and powering-down notices raise events and the command is sent again without using up
          /// an attempt.
          /// </summary>
          public async Task<CommandResponse> SendCommand(ICommand command, CancellationToken token, int retryCount = 3)
          {
               var payload = command.CraftCommandPayload();
               int tries = 0;
               bool state = false;
               byte[] commandResponse = null;
               CommandResponseType crtype = CommandResponseType.String;

               // Attempts are counted only when a write fails or a reply is validated; an
               // exception while reading is logged without counting.
               while (tries <= retryCount && !state)
               {
                    // Leftover bytes from earlier traffic are dropped so that the reply read next
                    // belongs to this write.
                    ClearQueues();
                    if (await Write(payload, token))
                    {
                         try
                         {
                              commandResponse = await Read(token);
                              // Read has already stopped at the newline of a text reply, and the
                              // newline is not included.
                              if (commandResponse[0] > 8)
                              {
                                   crtype = CommandResponseType.String;
                                   var test = Encoding.ASCII.GetString(commandResponse.ToArray());
                                   if (test.Contains("Battery Low Warning"))
                                   {
                                        try
                                        {
                                             this.OnBatteryLevelLow();
                                        }
                                        catch(Exception ex)
                                        {
                                             Crashes.TrackError(ex);
                                        }
                                        continue;
                                   }
                                   if (test.Contains("Powering Down"))
                                   {
                                        try
                                        {
                                             this.OnDeviceShutdown();
                                        }
                                        catch(Exception ex)
                                        {
                                             Crashes.TrackError(ex);
                                        }
                                        continue;
                                   }
                                   // Validate decides whether this text answers the command; false
                                   // leads to another attempt.
                                   state = command.Validate(commandResponse);
                                   tries++;
                              }
                              else
                              {
                                   crtype = CommandResponseType.ByteArray;
                                   state = command.Validate(commandResponse);
                                   tries++;
                              }
                         }
                         catch (Exception ex)
                         {
                              Crashes.TrackError(ex);
                         }

                    }
                    else
                    {
                         // A failed write counts as an attempt and nothing is read.
                         tries++;
                    }
               }
               // Built from the last attempt: on failure Response holds the last bytes read, or
               // null if no read completed.
               CommandResponse cr = new CommandResponse
               {
                    Response = commandResponse,
                    HasResponse = command.ReturnsValue,
                    State = state ? CommandResponseState.Successful : CommandResponseState.Failure,
                    Type = crtype,
               };
               if (state)
               {
                    bool parseArm = true;
                    // An arm command gets an acknowledgement first and the measurement later, so a
                    // second Read waits here until the drop frame arrives or the token is
                    // cancelled; a cancellation here is not caught.
                    if (command is CtrlArmCommand)
                    {
                         commandResponse = await Read(token);
                         if (commandResponse != null)
                         {
                              if (commandResponse[0] > 8)
                              {
                                   var test = Encoding.ASCII.GetString(commandResponse.ToArray());
                                   // A text reply in place of a drop frame means no measurement,
                                   // so parsing is skipped and PayloadData ends up null.
                                   parseArm = false;
                                   if (test.Contains("Powering Down"))
                                   {
                                        this.OnDeviceShutdown();
                                   }
                              }
                         }

                         crtype = CommandResponseType.ByteArray;
                         cr.Response = commandResponse;
                         cr.Type = crtype;
                    }
                    // Text replies give SimpleData only for commands that return a value; others
                    // succeed with no data.
                    if (cr.Type == CommandResponseType.String)
                    {
                         if (command.ReturnsValue)
                         {
                              cr.SimpleData = command.CommandValue(commandResponse) as string;
                         }
                    }
                    else
                    {
                         // Binary replies are parsed only when the first byte is below 8, so a
                         // frame starting with 8 gets no payload. The state then follows the
                         // payload: a null from CommandValue, or a value that isn't a
                         // RawMeasurment, turns the response into Failure.
                         if (commandResponse[0] < 8)
                         {
                              cr.PayloadData = parseArm ? command.CommandValue(commandResponse) as RawMeasurment : null;
                         }
                         else
                         {
                              cr.PayloadData = null;
                         }
                         cr.State = cr.PayloadData != null ? CommandResponseState.Successful : CommandResponseState.Failure;
                    }

               }
               return cr;
          }

          /// <summary>
          /// Assembles one reply from RxQueue, waiting for each byte until the token cancels. A
          /// first byte above 8 starts a text line, read up to the newline (10) and returned
          /// without it. Otherwise the bytes form a binary frame: an eight byte header, the rest of
          /// the frame up to the length in the header, then a trailer read through the next
          /// newline.
          /// </summary>
          private async Task<byte[]> Read(CancellationToken token)
          {
               var response = new List<byte>();
               var first = await this.RxQueue.ReceiveAsync(token);
               
               if (first > 8)
               {
                    while (first != 10)
                    {
                         response.Add(first);
                         first = await this.RxQueue.ReceiveAsync(token);
                    }
               }
               else
               {
                    // DropStarted fires as soon as a binary frame begins, before the rest has
                    // arrived.
                    OnDropStarted();
                    // command byte
                    response.Add(first);
                    var version = await this.RxQueue.ReceiveAsync(token);
                    response.Add(version);
                    // payload length
                    var payloadSize = await this.RxQueue.ReceiveAsync(token);
                    // Of the three length bytes only the last two form the length; the first is
                    // kept in the frame but not used.
                    var payloadSizeMSB = await this.RxQueue.ReceiveAsync(token);
                    var payloadSizeLSB = await this.RxQueue.ReceiveAsync(token);

                    response.Add(payloadSize);
                    response.Add(payloadSizeMSB);
                    response.Add(payloadSizeLSB);

                    // Now do commands
                    var commandByte = await this.RxQueue.ReceiveAsync(token);
                    var commandByteMSB = await this.RxQueue.ReceiveAsync(token);
                    var discard = await this.RxQueue.ReceiveAsync(token);
                    // Add them to the collection
                    response.Add(commandByte);
                    response.Add(commandByteMSB);
                    response.Add(discard);

                    // Resolve the payload size
                    var plsize = BitConverter.ToUInt16(new byte[] { payloadSizeLSB, payloadSizeMSB }, 0);
                    // The length counts the whole frame including the eight header bytes already
                    // added, so a length of 272 reads another 264 bytes.
                    while (response.Count < plsize)
                    {
                         response.Add(await this.RxQueue.ReceiveAsync(token));
                    }
                    // After the payload, the bytes through the next newline are appended as the
                    // trailer.
                    var afterPayload = new List<byte>();
                    first = await this.RxQueue.ReceiveAsync(token);
                    afterPayload.Add(first);
                    while (first != 10)
                    {
                         afterPayload.Add(first);
                         first = await this.RxQueue.ReceiveAsync(token);
                    }
                    afterPayload.Add(first);
                    response.AddRange(afterPayload);
               }
               return response.ToArray();
          }
          /// <summary>
          /// Sends bytes to the write characteristic with a newline (10) appended. Returns true
          /// only when the write is confirmed; false when State isn't Connected, when no write
          /// characteristic is set, when the write reports an error, or when the token is cancelled
          /// before any answer.
          /// </summary>
          private async Task<bool> Write(byte[] bytes, CancellationToken token)
          {
               bool? commandSent = null;
               if (this.State == ServiceState.Connected)
               {
                    try
                    {
                         if (this.writeCharacteristic != null)
                         {
                              var newarr = new byte[bytes.Length + 1];
                              for (int i = 0; i < bytes.Length; i++)
                              {
                                   newarr[i] = bytes[i];
                              }
                              newarr[bytes.Length] = 10;
                              var obs = this.writeCharacteristic.Write(newarr).Subscribe(result =>
                              {
                                   try
                                   {
                                        commandSent = true;
                                   }
                                   catch (Exception ex)
                                   {
                                        Crashes.TrackError(ex);
                                   }
                              }, exception =>
                              {
                                   try
                                   {
                                        commandSent = false;
                                   }
                                   catch (Exception ex)
                                   {
                                        Crashes.TrackError(ex);
                                   }
                                   Crashes.TrackError(exception);
                              });
                              // Polls every 100 ms for the write result; there is no separate
                              // timeout, so the token is the only way to stop waiting.
                              while (commandSent == null && !token.IsCancellationRequested)
                              {
                                   await Task.Delay(100);
                              }
                              // Disposing after the wait ends the write subscription whether or
                              // not it answered.
                              obs.Dispose();
                         }

                    }
                    catch (Exception ex)
                    {
                         Crashes.TrackError(ex);
                    }
                    // Null means the token was cancelled before the write answered, which counts
                    // as not sent.
                    return commandSent ?? false;
               }
               return false;
          }
          #endregion
     }
}
