using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Launcher;
using OxyPlot.Series;
using Plugin.BluetoothLE;
using Ralvitra.Model.Hardware;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe.Calibration;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Ralvitra.ViewModels.Compaction;
using Ralvitra.ViewModels.DataCollection;
using Ralvitra.ViewModels.Hardware;
using Xunit;

namespace Ralvitra.Tests
{
    /// <summary>
    /// The device jobs through the real App and AutoConectService, with the simulated
    /// deflectometer behind the Bluetooth LE stand-in.
    /// </summary>
    public class DeviceTests
    {
        private static SimulatedDeflectometer Device => SimulatedDeflectometer.Current;

        /// <summary>
        /// Pairing is refused while no licence data names the device; once the Equipment row of a
        /// licence sync is there, "Set As Default" pairs it, and deleting another paired device
        /// keeps it the default. The information page then reads battery and drop count from the
        /// device, 10 taps on the serial number open calibration, a wrong code and a gain with a
        /// comma are refused, a geophone code and the load cell values reach the device and
        /// the stored calibration, and unpairing removes the device.
        /// </summary>
        [Fact]
        public void PairReadInformationCalibrateAndUnpair()
        {
            using (var app = AppSession.Started())
            {
                var host = app.Host;
                var models = app.Resolve<IModelProvider>();
                host.Tap("Hardware");
                host.Tap("Add Device");
                ScanAndConnect(host);

                host.Tap("Set As Default");
                Assert.True(host.WaitFor("make sure you have the latest license information"), host.Screen());
                host.Answer("Ok");
                Assert.Empty(models.GetPairedEquipments().Result);

                Assert.True(models.CreateEquipment(new Equipment() { SerialNumber = Device.SerialNumber, Guid = Guid.NewGuid().ToString() }).Result);
                host.Tap("Set As Default");
                Assert.True(host.WaitFor("My Devices"), host.Screen());
                var paired = models.GetPairedEquipments().Result.Single();
                Assert.Equal(Device.SerialNumber, paired.DeviceSn);
                Assert.Equal(paired.PairedEquipmentId, models.GetApplicationSettings().Result.LastUsedDeviceId);

                // Deleting another paired device keeps the default.
                Assert.True(models.CreatePairedEquipment(new PairedEquipment() { DeviceSn = "SPARE1" }).Result);
                host.Tap(Device.SerialNumber);
                Assert.True(host.WaitFor("Device Information"), host.Screen());
                host.Back();
                host.Tap("SPARE1 > Delete");
                host.Answer("Yes");
                Assert.True(host.WaitFor("My Devices"), host.Screen());
                Assert.Single(models.GetPairedEquipments().Result);
                Assert.Equal(paired.PairedEquipmentId, models.GetApplicationSettings().Result.LastUsedDeviceId);

                // Device information: both values come from the device when refreshed.
                host.Tap(Device.SerialNumber);
                Assert.True(host.WaitFor("Device Information"), host.Screen());
                Device.BatteryMillivolts = 3550;
                Device.DropCount = 1234;
                host.Tap("Battery level");
                Assert.True(host.WaitFor("66 %", 40), host.Screen());
                host.Tap("Drop Count");
                Assert.True(host.WaitFor("1234", 20), host.Screen());

                for (var i = 0; i < 10; i++)
                {
                    host.Tap(Device.SerialNumber);
                }
                host.Tap("Calibration");
                Assert.True(host.WaitFor("Set Geophone Calibration"), host.Screen());

                host.Type("Calibration Code", "ABCDEFGH");
                host.Tap("Set Geophone Calibration");
                Assert.True(host.WaitFor("Calibration Code is invalid!"), host.Screen());
                host.Answer("Ok");

                // The code of a 10 Hz geophone with damping 0.6.
                host.Pick("Geophone", "Geophone 2");
                host.Type("Calibration Code", "@>NBBHVF");
                // A comma is no decimal mark here, so "9,8" is refused rather than read as 98.
                host.Type("Geophone Gain", "9,8");
                host.Tap("Set Geophone Calibration");
                Assert.True(host.WaitFor("Geophone 2 Gain value is not set"), host.Screen());
                host.Answer("Ok");
                host.Type("Geophone Gain", "98000");
                host.Tap("Set Geophone Calibration");
                host.Answer("Ok");
                Assert.True(host.WaitFor("Geophone Calibration was saved on the device", 60), host.Screen());
                host.Answer("Ok");
                Assert.Equal(10.0, Number(Device.CalibrationValue("GeoResonanceFrequency 2")), 2);
                Assert.Equal(0.6, Number(Device.CalibrationValue("GeoDamping 2")), 3);
                Assert.Equal(98000, Number(Device.CalibrationValue("GeoSlope 2")));

                host.Type("Load Cell Gain", "5.5");
                host.Tap("Set Load Cell Calibration");
                host.Answer("Ok");
                Assert.True(host.WaitFor("Load Cell Calibration was saved on the device", 60), host.Screen());
                host.Answer("Ok");
                Assert.Equal(5.5, Number(Device.CalibrationValue("ForceSlope")));

                var stored = Calibration.GetCalibration(models.GetPairedEquipments().Result.Single().CalibrationData);
                Assert.Equal(10.0, stored.GeoResonanceFrequency[1], 2);
                Assert.Equal(0.6, stored.GeoDamping[1], 3);
                Assert.Equal(98000, stored.GeoSlope[1]);
                Assert.Equal(4.5, stored.GeoResonanceFrequency[0]);
                Assert.Equal(5.5, stored.ForceSlope);

                host.Back();
                host.Tap("Unpair Device");
                host.Answer("Yes");
                Assert.True(host.WaitFor("My Devices"), host.Screen());
                Assert.Empty(models.GetPairedEquipments().Result);
                Assert.Equal(0, models.GetApplicationSettings().Result.LastUsedDeviceId);
            }
        }

        /// <summary>
        /// After pairing (and a look at the device page, which stops the service until left), the
        /// service connects and arms. With a Paid licence for the paired device and the E-Modulus criterion selected, each
        /// drop at a new location is stored and shown with its own force, deflection, E-modulus
        /// and graph; Previous/Next step through them, delete removes one; the Compaction tab
        /// shows the state the drops computed and opens the formula popup. A text line where the
        /// drop frame belongs stores nothing and drops the link, and a link lost without a word is
        /// found and armed again. The drops are still there after a restart, and deleting them
        /// leaves none selected.
        /// </summary>
        [Fact]
        public void DropsAtALocationAreStoredShownAndUpdateTheCompaction()
        {
            Environment.SetEnvironmentVariable("RALVITRA_GPS", "52.1,4.3,2");
            try
            {
                using (var app = new AppSession(device: true, pro: true))
                {
                    app.Start();
                    var host = app.Host;
                    host.Tap("Hardware");
                    host.Tap("Add Device");
                    ScanAndConnect(host);
                    host.Tap("Set As Default");
                    Assert.True(host.WaitFor("My Devices"), host.Screen());
                    // The device page stops the service; leaving it with the Back key starts it again.
                    host.Tap(Device.SerialNumber);
                    Assert.True(host.WaitFor("Device Information"), host.Screen());
                    host.Back();

                    host.Tap("Menu");
                    host.Tap("Settings");
                    host.Tap("Compaction Settings");
                    host.Tap("E-Modulus");
                    host.Tap("Save");

                    CreateLocation(host);
                    host.Tap("Compaction");
                    Assert.True(host.WaitFor("There is no compaction data for this location."), host.Screen());

                    host.Tap("Data Collection");
                    var forces = new[] { 10.0, 15.0, 20.0 };
                    for (var i = 0; i < forces.Length; i++)
                    {
                        DropWhenArmed(host, forces[i]);
                        Assert.True(host.WaitFor($"Drop - {i + 1} ·"), host.Screen());
                    }
                    // The message shown while a drop comes in can be dismissed at once.
                    host.Tap("Dismiss");
                    Assert.DoesNotContain("Retrieving Data", host.Screen());
                    var dataCollection = (DataCollectionPageViewModel)host.Invoke(() => host.CurrentPage.BindingContext);
                    Assert.True(host.WaitFor("20.0"), host.Screen());
                    var drops = dataCollection.Drops.ToList();
                    Assert.Equal(forces, drops.Select(d => Math.Round(d.PeakF, 2)));
                    Assert.Equal(3, drops.Select(d => d.PeakD1).Distinct().Count());
                    Assert.All(drops, d => Assert.InRange(d.E1, 40, 60));
                    var load = (IEnumerable<OxyPlot.DataPoint>)host.Invoke(() => ((LineSeries)dataCollection.GraphModel.Series.Single(s => s.Title == "F")).ItemsSource);
                    Assert.Equal(drops[2].PeakP, load.Max(p => p.Y), 1);

                    host.Tap("Previous Drop");
                    Assert.True(host.WaitFor("15.0"), host.Screen());
                    Assert.Equal("Drop - 2", dataCollection.SelectedDrop.Name);
                    host.Tap("Next Drop");
                    Assert.True(host.WaitFor("20.0"), host.Screen());
                    host.Tap("Delete Drop");
                    host.Answer("Yes");
                    Assert.True(host.WaitFor("15.0"), host.Screen());
                    Assert.DoesNotContain("Drop - 3", host.Screen());
                    Assert.Equal("Drop - 2", dataCollection.SelectedDrop.Name);

                    host.Tap("Compaction");
                    Assert.True(host.WaitFor("State: Passed"), host.Screen());
                    var compaction = (CompactionInfoPageViewModel)host.Invoke(() => host.CurrentPage.BindingContext);
                    Assert.InRange(compaction.EmoduliCompaction.CompactionValue, 0.95, 1.05);
                    host.Tap("E-Modulus Formula");
                    Assert.Contains("EmoduliFormulaPopupPage", host.Screen());
                    host.Tap("Ok");
                    Assert.DoesNotContain("EmoduliFormulaPopupPage", host.Screen());

                    // A text line where the drop frame belongs: nothing is stored, the device is
                    // idle and the link is closed for the timer to open again.
                    host.Tap("Data Collection");
                    Assert.True(Device.WaitForArmAsync(TimeSpan.FromSeconds(40)).Result, host.Screen());
                    Device.SendBatteryLowWarning();
                    Assert.True(host.WaitFor("Device State: Disconnected"), host.Screen());
                    Assert.False(Device.IsConnected);
                    Assert.Equal(2, dataCollection.Drops.Count);

                    // The phone's Bluetooth going off while the device is armed loses the link
                    // without a word from the device; the timer connects and arms it again.
                    Assert.True(Device.WaitForArmAsync(TimeSpan.FromSeconds(40)).Result, host.Screen());
                    CrossBleAdapter.Current.SetAdapterState(false);
                    Assert.False(Device.IsArmed);
                    Assert.True(Device.WaitForArmAsync(TimeSpan.FromSeconds(40)).Result, host.Screen());

                    app.Restart();
                    OpenLocation(app.Host);
                    Assert.True(app.Host.WaitFor("Drops: 2"), app.Host.Screen());
                    app.Host.Tap("Data Collection");
                    Assert.True(app.Host.WaitFor("Drop - 2 ·"), app.Host.Screen());
                    Assert.True(app.Host.WaitFor("15.0"), app.Host.Screen());
                    app.Host.Tap("Previous Drop");
                    Assert.True(app.Host.WaitFor("10.0"), app.Host.Screen());

                    // The location's stored averages are those of its two remaining drops.
                    app.Host.Back();
                    Assert.True(app.Host.WaitFor("Location 1 · 2"), app.Host.Screen());
                    app.Host.Tap("Session Summary");
                    Assert.True(app.Host.WaitFor($"Average E-Modulus: {(drops[0].E1 + drops[1].E1) / 2:F2}"), app.Host.Screen());
                    Assert.True(app.Host.WaitFor($"Average Deflection: {(drops[0].PeakD1 + drops[1].PeakD1) / 2:F2}"), app.Host.Screen());

                    // Deleting the first of two drops selects the other one; deleting the only drop
                    // leaves none listed and none selected.
                    app.Host.Tap("Locations");
                    app.Host.Tap("Location 1");
                    app.Host.Tap("Data Collection");
                    Assert.True(app.Host.WaitFor("15.0"), app.Host.Screen());
                    app.Host.Tap("Previous Drop");
                    Assert.True(app.Host.WaitFor("10.0"), app.Host.Screen());
                    var remaining = (DataCollectionPageViewModel)app.Host.Invoke(() => app.Host.CurrentPage.BindingContext);
                    app.Host.Tap("Delete Drop");
                    app.Host.Answer("Yes");
                    Assert.True(app.Host.WaitFor("15.0"), app.Host.Screen());
                    Assert.Equal("Drop - 2", remaining.SelectedDrop.Name);
                    Assert.DoesNotContain("Drop - 1 ·", app.Host.Screen());
                    app.Host.Tap("Delete Drop");
                    app.Host.Answer("Yes");
                    for (var i = 0; i < 20 && remaining.Drops.Any(); i++)
                    {
                        app.Host.Wait(0.5);
                    }
                    Assert.Empty(remaining.Drops);
                    Assert.Null(remaining.SelectedDrop);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("RALVITRA_GPS", null);
            }
        }

        /// <summary>
        /// A compressed frame built with the codes of BleServiceUtils' trees decodes back to the
        /// samples: each row is a load cell major and minor delta, then a geophone major and
        /// minor delta for each of the three geophones.
        /// </summary>
        [Fact]
        public void CompressedFrameDecodesToTheEncodedSamples()
        {
            var rows = new[] { (lc: (10, 1), geo: (0, -1)), (lc: (-20, -3), geo: (10, 1)), (lc: (0, 0), geo: (-10, 0)) };
            var bits = new List<bool>();
            foreach (var (lc, geo) in rows)
            {
                bits.AddRange(BleServiceUtils.LoadCellMajorTree.Codes[lc.Item1]);
                bits.AddRange(BleServiceUtils.LoadCellMinorTree.Codes[lc.Item2]);
                for (var g = 0; g < 3; g++)
                {
                    bits.AddRange(BleServiceUtils.GeophoneMajorTree.Codes[geo.Item1]);
                    bits.AddRange(BleServiceUtils.GeophoneMinorTree.Codes[geo.Item2]);
                }
            }
            var stream = new byte[(bits.Count + 7) / 8];
            new BitArray(bits.ToArray()).CopyTo(stream, 0);

            // Header with the compression marker, then shunted 3000, unshunted 1000 and the start
            // values 5, 6 and 7 of the geophones, the bit stream, and a 13-byte trailer.
            var frame = new byte[] { 1, 1, 0, 0, 0, 1, 0x30, 0x11, 0x0B, 0xB8, 0x03, 0xE8, 0, 5, 0, 6, 0, 7 }
                .Concat(stream).Concat(System.Text.Encoding.ASCII.GetBytes("AACK DATA OK\n")).ToArray();

            var m = CalibrationCalculation.ExtractMeasurment(frame);

            Assert.Equal(3000, m.ShuntedRefValue);
            Assert.Equal(1000, m.UnshuntedRefValue);
            Assert.Equal(new double[] { 1011, 988, 988 }, m.LoadCellSignal.Samples.Take(3));
            Assert.Equal(new double[] { 4, 15, 5 }, m.GeophoneOneSignal.Samples.Take(3));
            Assert.Equal(new double[] { 6, 17, 7 }, m.GeophoneThreeSignal.Samples.Take(3));
        }

        /// <summary>On PairDevicePage: Scan finds the device, Connect reads and validates it.</summary>
        private static void ScanAndConnect(Host host)
        {
            host.Tap("Scan");
            Assert.True(host.WaitFor("Found Devices:: " + Device.Name, 5), host.Screen());
            // The scan runs its full 10 seconds.
            var pairing = (PairDevicePageViewModel)host.Invoke(() => host.CurrentPage.BindingContext);
            for (var i = 0; i < 30 && pairing.Scanning; i++)
            {
                host.Wait(0.5);
            }
            host.Tap("Connect");
            Assert.True(host.WaitFor("Set As Default", 30), host.Screen());
            Assert.Contains(Device.SerialNumber, host.Screen());
        }

        /// <summary>A new project, session and location through the UI; ends on the location's tabs.</summary>
        private static void CreateLocation(Host host)
        {
            host.Tap("Menu");
            host.Tap("Home");
            host.Tap("Projects");
            host.Tap("addProject50.png");
            host.Tap("Create");
            Assert.True(host.WaitFor("Project Summary"), host.Screen());
            host.Tap("Sessions");
            host.Tap("addSession50.png");
            host.Tap("Create");
            Assert.True(host.WaitFor("Session Summary"), host.Screen());
            host.Tap("Locations");
            host.Tap("addLocation50.png");
            host.Tap("Create");
            Assert.True(host.WaitFor("Location Summary"), host.Screen());
        }

        private static void OpenLocation(Host host)
        {
            host.Tap("Projects");
            host.Tap("Project 1");
            host.Tap("Sessions");
            host.Tap("Session 1");
            host.Tap("Locations");
            host.Tap("Location 1");
            Assert.True(host.WaitFor("Location Summary"), host.Screen());
        }

        private static void DropWhenArmed(Host host, double force)
        {
            Assert.True(Device.WaitForArmAsync(TimeSpan.FromSeconds(40)).Result, host.Screen());
            host.Drop(force);
        }

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);
    }
}
