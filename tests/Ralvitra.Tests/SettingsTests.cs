/*
 * Drives the settings pages as a user does and checks their values through a restart, the database
 * file and the calculations that read them. Each test starts an AppSession, taps through the host
 * by visible text, then waits for screen text or a stored row before it checks anything. The
 * helpers share one pattern: poll the host until a condition holds, then assert with the screen
 * dump as the failure message. Values are checked after app.Restart() so they must come from the
 * database. The last two tests follow saved values into the device's ARM command and into a drop
 * calculated from a built frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralvitra.Model.App;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe.Calibration;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;
using Ralvitra.ViewModels.Common;
using Ralvitra.ViewModels.Settings;
using Xunit;
using SimulatedDeflectometer = Plugin.BluetoothLE.SimulatedDeflectometer;
using DeviceCalibration = Ralvitra.Services.DeviceBluetoothLe.Device.Calibration;

namespace Ralvitra.Tests
{
    /// <summary>
    /// The settings pages (J25–J32), opened from the side menu's Settings as a user does.
    /// </summary>
    public class SettingsTests
    {
        private static void OpenSettings(AppSession app)
        {
            // The hub has no title to wait for, so its Statistics Settings row shows that it has
            // opened.
            app.Host.Tap("Menu");
            app.Host.Tap("Settings");
            Shows(app, "Statistics Settings");
        }

        /// <summary>Opens a page and, when given, waits until its view model has loaded what it shows.</summary>
        private static void Open(AppSession app, string row, string title, string loaded = null)
        {
            app.Host.Tap(row);
            // Waits for the page header first; the optional loaded text is awaited only after it,
            // because a page's fields can fill in after the page is shown.
            Shows(app, "=== " + title + " ===");
            if (loaded != null) Shows(app, loaded);
        }

        /// <summary>
        /// Reads BindingContext on the host's UI thread through Invoke; the cast throws if the open
        /// page's view model is not T.
        /// </summary>
        private static T ViewModel<T>(AppSession app) => (T)app.Host.Invoke(() => app.Host.CurrentPage.BindingContext);

        /// <summary>The settings row as stored in the private database now.</summary>
        private static T Stored<T>(AppSession app) where T : new()
        {
            // Opens its own connection to the app's database file, so it sees only what the app
            // has already written, not in-memory view model state.
            using (var db = new SQLite.SQLiteConnection(System.IO.Path.Combine(app.Home.Path, "Documents", "Ralvitra", "Ralvitra.db3")))
            {
                // First() throws if the table is empty, so it is only used once the app has
                // created the settings row.
                return db.Table<T>().First();
            }
        }

        /// <summary>Lets the app run until its asynchronous work (a save, a load) is done.</summary>
        private static void WaitUntil(AppSession app, Func<bool> done)
        {
            // Polls every 0.1 s for up to 10 s. done() is checked once more after the loop, so a
            // condition that turns true at the deadline still passes.
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < end) app.Host.Wait(0.1);
            Assert.True(done(), app.Host.Screen());
        }

        private static void Shows(AppSession app, string text) => Assert.True(app.Host.WaitFor(text), app.Host.Screen());

        /// <summary>
        /// Built on WaitUntil because WaitFor only waits for text to appear, not to go away.
        /// </summary>
        private static void Hides(AppSession app, string text) => WaitUntil(app, () => !app.Host.Screen().Contains(text));

        /// <summary>
        /// What pairing leaves for the simulated device: its PairedEquipment row. With the seeded
        /// Paid licence this makes the user Pro; no device is made the last used one.
        /// </summary>
        private static void SeedPairedDevice(AppSession app)
        {
            var models = app.Resolve<IModelProvider>();
            // Blocks on .Result; the first equipment row supplies the id and serial number the
            // paired row must match.
            var equipment = models.GetEquipments().Result.First();
            // The row carries the simulator's name and Uuid, so the app links it to the simulated
            // device; the test fails if creation returns false.
            Assert.True(models.CreatePairedEquipment(new PairedEquipment
            {
                EquipmentId = equipment.EquipmentId,
                DeviceSn = equipment.SerialNumber,
                DeviceName = SimulatedDeflectometer.Current.Name,
                Uuid = SimulatedDeflectometer.Current.Uuid.ToString()
            }).Result);
        }

        [Fact]
        public void SettingsHubOpensEachPageAndShowsCompactionOnlyToPro()
        {
            // First session: no pro flag and no paired device, so the hub must not offer
            // Compaction Settings.
            using (var app = AppSession.Started())
            {
                OpenSettings(app);
                // The hub looks the licence up after it opens.
                app.Host.Wait(1);
                // Checked only after the wait, because checking at once would pass before the
                // licence lookup had run.
                Assert.DoesNotContain("Compaction Settings", app.Host.Screen());
            }

            using (var app = AppSession.Started(pro: true))
            {
                SeedPairedDevice(app);
                OpenSettings(app);
                // Each row's text is also its page title, so the same string is the row to tap,
                // the header to wait for and the text that shows the page has loaded.
                foreach (var title in new[] { "Licenses", "General Settings", "Data Acquisition Settings", "Mechanical Settings",
                    "Calculation Settings", "Statistics Settings", "Compaction Settings" })
                {
                    Open(app, title, title);
                    app.Host.Back();
                    // Waiting for the hub header before the next tap keeps the next row from being
                    // tapped while the previous page is still on screen.
                    Shows(app, "=== Settings ===");
                }
            }
        }

        /// <summary>
        /// The name templates and the unit system survive a restart; the next project, session
        /// and location are named from the templates, and the settings pages show imperial units.
        /// </summary>
        [Fact]
        public void TemplatesNameNewItemsAndImperialUnitsAreShown()
        {
            // Environment variables are process-wide; this one is set before the session starts
            // and cleared in finally so later tests do not see it.
            Environment.SetEnvironmentVariable("RALVITRA_GPS", "47.1,8.5,400");
            try
            {
                using (var app = AppSession.Started())
                {
                    OpenSettings(app);
                    Open(app, "General Settings", "General Settings", "[Entry Project Name Template: Project {0}]");
                    app.Host.Type("Project Name Template", "Site {0}");
                    // Deliberately malformed placeholder; after the restart the test expects it
                    // back as "Day {0}", and the new session is named "Day 1".
                    app.Host.Type("Session Name Template", "Day {x");
                    app.Host.Type("Location Name Template", "Spot {0}");
                    app.Host.Pick("Measuring Units", "Imperial");
                    app.Host.Tap("Save");
                    // Only the unit system is polled; the templates are expected in the same saved
                    // AppSettings row.
                    WaitUntil(app, () => Stored<AppSettings>(app).MeasuringUnits == UnitSystem.Imperial);

                    // After the restart the pages can only show what was stored.
                    app.Restart();
                    OpenSettings(app);
                    Open(app, "General Settings", "General Settings");
                        Shows(app, "[Entry Project Name Template: Site {0}]");
                    Shows(app, "[Entry Session Name Template: Day {0}]");
                    Shows(app, "[Entry Location Name Template: Spot {0}]");
                    Shows(app, "[Picker Measuring Units: Imperial]");
                    app.Host.Back();
                    Open(app, "Data Acquisition Settings", "Data Acquisition Settings");
                    // The trigger level stays in kN in storage and is shown in lbf: the default
                    // 0.9 kN × 224.809 lbf per kN ≈ 202.328.
                    Shows(app, "[Entry Trigger Level: 202.32804879]");
                    Shows(app, "lbf");

                    app.Host.Tap("Menu");
                    app.Host.Tap("Home");
                    app.Host.Tap("Projects");
                    Open(app, "addProject50.png", "Create Project");
                    // First project with template "Site {0}", so {0} becomes 1.
                    Shows(app, "[Entry Title: Site 1]");
                    app.Host.Tap("Create");
                    Shows(app, "=== Project Summary ===");
                    app.Host.Tap("Sessions");
                    Open(app, "addSession50.png", "Create Session");
                    Shows(app, "[Entry Title: Day 1]");
                    app.Host.Tap("Create");
                    Shows(app, "=== Session Summary ===");
                    app.Host.Tap("Locations");
                    Open(app, "addLocation50.png", "Create Location");
                    Shows(app, "[Entry Name: Spot 1]");

                    // The data collection page offers the plates in inches and keeps the stored 300 mm.
                    app.Host.Tap("Create");
                    Shows(app, "=== Location Summary ===");
                    app.Host.Tap("Data Collection");
                    // The stored 300 mm is shown in inches: 300 / 25.4 = 11.811, displayed as
                    // 11.81.
                    Shows(app, "[Picker Load Plate Diameter: 11.81");
                    // Showing inches must not rewrite the stored diameter; 300 must hold to two
                    // decimals.
                    Assert.Equal(300, app.Resolve<IModelProvider>().GetDeviceSettings().Result.LoadPlateDiameter, 2);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("RALVITRA_GPS", null);
            }
        }

        /// <summary>
        /// The acquisition values are stored and come back after a restart; a sample time above
        /// the model's limit is refused and snaps back to 80 ms.
        /// </summary>
        [Fact]
        public void DataAcquisitionSettingsAreStored()
        {
            using (var app = AppSession.Started())
            {
                OpenSettings(app);
                // 0.9 is the default trigger level, so seeing it means the page has loaded its
                // settings.
                Open(app, "Data Acquisition Settings", "Data Acquisition Settings", "[Entry Trigger Level: 0.9]");
                app.Host.Type("Pre Sample Time", "10");
                app.Host.Type("Sample Time", "200");
                // 200 is over the limit; the test expects the entry to show 80 right away, before
                // Save.
                Shows(app, "[Entry Sample Time: 80]");
                app.Host.Type("Pulse Base", "5");
                app.Host.Type("Trigger Level", "1.5");
                app.Host.Type("Delay between Drops", "2500");
                app.Host.Tap("Save");
                // Delay between Drops is typed last, so its stored value shows that the whole row
                // was saved.
                WaitUntil(app, () => Stored<UserDeviceSettings>(app).DelayBetweenDrops == 2500);

                app.Restart();
                OpenSettings(app);
                Open(app, "Data Acquisition Settings", "Data Acquisition Settings");
                Shows(app, "[Entry Pre Sample Time: 10]");
                // The refused 200 must not have been stored; 80 comes back after the restart.
                Shows(app, "[Entry Sample Time: 80]");
                Shows(app, "[Entry Pulse Base: 5]");
                Shows(app, "[Entry Trigger Level: 1.5]");
                Shows(app, "[Entry Delay between Drops: 2500]");
            }
        }

        /// <summary>
        /// Leaving the page with Back stores the mechanical values, as its view model says.
        /// </summary>
        [Fact]
        public void MechanicalSettingsAreStoredWhenLeaving()
        {
            using (var app = AppSession.Started())
            {
                OpenSettings(app);
                // 300 is the default plate diameter and shows that the page has loaded.
                Open(app, "Mechanical Settings", "Mechanical Settings", "[Picker Load Plate Diameter: 300]");
                app.Host.Pick("Load Plate Diameter", "200");
                app.Host.Type("Number of Geophones", "2");
                app.Host.Type("Radial Offeset D1", "0");
                app.Host.Type("Radial Offeset D2", "40");
                app.Host.Type("Radial Offeset D3", "80");
                // There is no Save here; leaving the page is what writes the values.
                app.Host.Back();
                Shows(app, "=== Settings ===");
                // D3 is the last field typed, so its stored value marks the save as finished.
                WaitUntil(app, () => Stored<UserDeviceSettings>(app).RadialOffsetD3 == 80);

                app.Restart();
                OpenSettings(app);
                Open(app, "Mechanical Settings", "Mechanical Settings");
                Shows(app, "[Picker Load Plate Diameter: 200]");
                Shows(app, "[Entry Number of Geophones: 2]");
                Shows(app, "[Entry Radial Offeset D2: 40]");
                Shows(app, "[Entry Radial Offeset D3: 80]");
            }
        }

        /// <summary>
        /// Lab calculation (with its warning) and the mold height are stored; the info button opens
        /// the formula popup and its button closes it.
        /// </summary>
        [Fact]
        public void FormulaSettingsAreStoredAndTheFormulaPopupOpensAndCloses()
        {
            using (var app = AppSession.Started())
            {
                OpenSettings(app);
                Open(app, "Calculation Settings", "Calculation Settings", "[Entry Mold Height H: 114]");
                app.Host.Type("Stress Distribution f", "2.5");
                app.Host.Tap("Lab (Proctor mold)");
                // Choosing Lab raises this alert, and it must be answered before the page takes
                // more input.
                Shows(app, "This calculation will only use Geophone 1");
                app.Host.Answer("OK");
                app.Host.Type("Mold Height H", "120");

                app.Host.Tap("info.svg");
                Shows(app, "--- popup: FormulaPopupPage ---");
                app.Host.Tap("Ok");
                // Waits for the popup's name to leave the screen, so Save is not tapped while the
                // popup is still open.
                Hides(app, "FormulaPopupPage");
                app.Host.Tap("Save");
                // LabMoldHight is the stored column name as the model spells it.
                WaitUntil(app, () => Stored<UserCalculationSettings>(app).LabMoldHight == 120);

                app.Restart();
                OpenSettings(app);
                Open(app, "Calculation Settings", "Calculation Settings");
                var vm = ViewModel<FormulaSettingsPageViewModel>(app);
                // The flag must be restored from the stored settings, not only set by tapping Lab.
                Assert.True(vm.LablTapped);
                Assert.Equal(CalculationType.Lab, vm.CalculationSettings.Calculation);
                Shows(app, "[Entry Stress Distribution f: 2.5]");
                Shows(app, "[Entry Mold Height H: 120]");
            }
        }

        /// <summary>
        /// Statistics templates are added, edited, deleted and reset level by level, and a new
        /// project, session and location start with copies of their level's templates.
        /// </summary>
        [Fact]
        public void StatisticsTemplatesAreEditedAndCopiedIntoNewItems()
        {
            Environment.SetEnvironmentVariable("RALVITRA_GPS", "47.1,8.5,400");
            try
            {
                using (var app = AppSession.Started())
                {
                    OpenSettings(app);
                    Open(app, "Statistics Settings", "Statistics Settings");
                    app.Host.Tap("Location Statistics > plus");
                    // Waits until the new statistic form lists D1 before picking from it.
                    Shows(app, "| D1 |");
                    app.Host.Pick("Statistic Input", "D1");
                    app.Host.Pick("Statistics Type", "Avg");
                    app.Host.Tap("Create");
                    Shows(app, "Avg D1");

                    app.Host.Tap("Avg D1 > Edit");
                    Shows(app, "[Picker Aggregation Type: Avg]");
                    app.Host.Pick("Aggregation Type", "Max");
                    app.Host.Tap("Save");
                    Shows(app, "Max D1");

                    // Deletes a project-level template; the reset then has to bring it back.
                    app.Host.Tap("Sessions > Delete");
                    app.Host.Answer("Yes");
                    Hides(app, "Sessions · Count");
                    app.Host.Tap("Project Statistics > reset");
                    app.Host.Answer("Yes");
                    // Reset restores the level's defaults, so the deleted Sessions Count row
                    // reappears.
                    Shows(app, "Sessions · Count");
                    app.Host.Tap("Locations > Delete");
                    app.Host.Answer("Yes");
                    // The project's row goes; the session's Locations row stays.
                    WaitUntil(app, () => app.Host.Screen().Split("• Locations · Count").Length == 2);

                    app.Host.Tap("Menu");
                    app.Host.Tap("Home");
                    app.Host.Tap("Projects");
                    Open(app, "addProject50.png", "Create Project", "[Entry Title: Project 1]");
                    app.Host.Tap("Create");
                    // The project copies its level's templates: the restored Sessions Count is
                    // there and the deleted Locations Count is not.
                    Shows(app, "• Sessions · 0");
                    Assert.DoesNotContain("• Locations · 0", app.Host.Screen());
                    app.Host.Tap("Sessions");
                    Open(app, "addSession50.png", "Create Session", "[Entry Title: Session 1]");
                    app.Host.Tap("Create");
                    // A new session starts with its own level's templates, shown at zero.
                    Shows(app, "• Drops · 0");
                    app.Host.Tap("Locations");
                    Open(app, "addLocation50.png", "Create Location", "[Entry Name: Location 1]");
                    app.Host.Tap("Create");
                    Shows(app, "• Images · 0");
                    // The location got a copy of the edited template, Max rather than Avg.
                    Shows(app, "• Max D1");
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("RALVITRA_GPS", null);
            }
        }

        /// <summary>
        /// A Pro user picks the E-modulus criterion with its targets; Save stores them and returns,
        /// and each of the four formula popups opens and closes.
        /// </summary>
        [Fact]
        public void CompactionCriteriaAreStoredAndTheirFormulasOpen()
        {
            using (var app = AppSession.Started(pro: true))
            {
                // Compaction Settings is shown only to a Pro user, which needs both the pro
                // licence and a paired device.
                SeedPairedDevice(app);
                OpenSettings(app);
                // Waits for "Selected", which shows the criteria have loaded.
                Open(app, "Compaction Settings", "Compaction Settings", "Selected");
                app.Host.Tap("E-Modulus");
                app.Host.Type("Target E-Modulus", "80");
                app.Host.Type("Target E-Modulus Percentage", "0.9");
                // Turns on the drop count requirement so the E-Modulus Drops entry takes the typed
                // 4.
                app.Host.Tap("E-Modulus Drops Required");
                app.Host.Type("E-Modulus Drops", "4");
                foreach (var popup in new[] { "E-Modulus", "Deflection", "Delta Deflection", "Corrected E-Modulus" })
                {
                    app.Host.Tap(popup + " Formula");
                    // Any popup header will do, since each formula button opens a different popup
                    // page.
                    Shows(app, "--- popup: ");
                    app.Host.Tap("Ok");
                    Hides(app, "--- popup: ");
                }
                app.Host.Tap("Save");
                // Unlike the other pages, Save on this page also returns to the hub.
                Shows(app, "=== Settings ===");
                // The drop count is set last, so its stored value marks the save as finished.
                WaitUntil(app, () => Stored<UserCompactionSettings>(app).TargetEmoduliDropsRequiredCount == 4);

                app.Restart();
                OpenSettings(app);
                Open(app, "Compaction Settings", "Compaction Settings");
                Shows(app, "[Entry Target E-Modulus: 80]");
                Shows(app, "[Entry Target E-Modulus Percentage: 0.9]");
                Shows(app, "[Entry E-Modulus Drops: 4]");
                // Having picked E-Modulus, the stored criterion must no longer be the disabled
                // one.
                Assert.False(ViewModel<CompactionSettingsPageViewModel>(app).DisabledSelected);
            }
        }

        /// <summary>
        /// The combined device settings page, which the menu's User Options opens, loads the
        /// stored device settings and saves its edits.
        /// </summary>
        [Fact]
        public void UserSettingsPageLoadsAndSavesTheDeviceSettings()
        {
            using (var app = AppSession.Started())
            {
                void OpenUserSettings()
                {
                    app.Host.Tap("Menu");
                    app.Host.Tap("User Options");
                    // Waits for the entry label without its value, so the same helper works before
                    // and after the edit.
                    Shows(app, "[Entry Sample Time");
                }

                OpenUserSettings();
                // Defaults of the device settings row: 60 for sample time and a 300 mm plate.
                Shows(app, "[Entry Sample Time: 60]");
                Shows(app, "[Picker Load Plate Diameter: 300]");
                app.Host.Type("Sample Time", "70");
                app.Host.Pick("Load Plate Diameter", "150");
                app.Host.Tap("Save");
                // Sample time alone is polled; the plate diameter is saved in the same row.
                WaitUntil(app, () => Stored<UserDeviceSettings>(app).SampleTime == 70);

                app.Restart();
                OpenUserSettings();
                Shows(app, "[Entry Sample Time: 70]");
                Shows(app, "[Picker Load Plate Diameter: 150]");
            }
        }

        /// <summary>
        /// UnitsUtils: imperial display values convert back to the stored metric ones, and text
        /// that is not a number gives each conversion's default.
        /// </summary>
        [Fact]
        public void UnitsConvertBothWaysAndUnreadableTextGivesTheDefaults()
        {
            var imperial = UnitSystem.Imperial;
            // 1 kN is 224.809 lbf, formatted with F1 as 224.8.
            Assert.Equal("224.8", UnitsUtils.ForceConvert(1, imperial, "F1"));
            // A round trip must return the original value to nine decimals.
            Assert.Equal(2.0, UnitsUtils.ForceConvertBack(UnitsUtils.ForceConvert(2, imperial), imperial), 9);
            Assert.Equal("11.81", UnitsUtils.DistaceMmConvert(300, imperial, "F2"));
            // 11.811 in × 25.4 = 299.9994 mm, within one decimal of 300.
            Assert.Equal(300, UnitsUtils.DistaceMmConvertBack("11.811", imperial), 1);
            Assert.Equal("11.81", UnitsUtils.DistaceCmConvert(30, imperial, "F2"));
            // Centimetres use 2.54: 11.811 × 2.54 = 29.99994, within two decimals of 30.
            Assert.Equal(30, UnitsUtils.DistaceCmConvertBack("11.811", imperial), 2);
            // Deflection also converts by 25.4: 254 / 25.4 = 10.
            Assert.Equal("10", UnitsUtils.DeflectionConvert(254, imperial));
            Assert.Equal(254, UnitsUtils.DeflectionConvertBack("10", imperial), 9);
            // 200 MPa × about 0.14504 = 29.008, formatted with F2 as 29.01.
            Assert.Equal("29.01", UnitsUtils.PressureMpaConvert(200, imperial, "F2"));
            Assert.Equal(200, UnitsUtils.PressureConvertBack(UnitsUtils.PressureMpaConvert(200, imperial), imperial), 9);
            // Metric passes through unchanged in both directions.
            Assert.Equal("1.5", UnitsUtils.ForceConvert(1.5, UnitSystem.Metric));
            Assert.Equal(1.5, UnitsUtils.ForceConvertBack("1.5", UnitSystem.Metric));

            // Empty, non-numeric or null text does not throw; each ConvertBack returns its own
            // fixed value.
            Assert.Equal(0.9, UnitsUtils.ForceConvertBack("", imperial));
            Assert.Equal(300, UnitsUtils.DistaceMmConvertBack("x", imperial));
            Assert.Equal(30, UnitsUtils.DistaceCmConvertBack(null, imperial));
            Assert.Equal(50, UnitsUtils.DeflectionConvertBack("", imperial));
            Assert.Equal(50, UnitsUtils.PressureConvertBack("", imperial));
        }

        /// <summary>
        /// The trigger force and pre-trigger set on the acquisition page are what the app arms the
        /// device with: it is paired the way the pairing page does it (scan, connect, pair through
        /// AutoConectService) and the auto-connect loop then sends CTRL ARM.
        /// </summary>
        [Fact]
        public async Task AcquisitionSettingsReachCtrlArm()
        {
            // Runs with the simulated device, which records what it is armed with.
            using (var app = AppSession.Started(device: true))
            {
                OpenSettings(app);
                Open(app, "Data Acquisition Settings", "Data Acquisition Settings", "[Entry Trigger Level: 0.9]");
                app.Host.Type("Pre Sample Time", "12");
                app.Host.Type("Trigger Level", "2");
                // Save must store 12 ms and 2 kN; the auto-connect loop reads them when it arms
                // the device later.
                app.Host.Tap("Save");

                var sim = SimulatedDeflectometer.Current;
                var service = app.Resolve<IAutoConectService>();
                // The auto-connect loop is stopped so that scanning and connecting run by hand
                // without it.
                await service.Stop();
                IScanResult found = null;
                await service.ScanForDevicesCommand(TimeSpan.FromSeconds(10), r =>
                {
                    // Keeps only the simulator's result; other scan results are ignored.
                    if (r.Name == sim.Name) found = r;
                    return Task.CompletedTask;
                });
                Assert.NotNull(found);
                var device = new PairedEquipment { DeviceName = found.Name, Uuid = found.Uuid.ToString() };
                // The callback copies the serial number and calibration read from the device into
                // the row that is paired next.
                var state = await service.ConnectToPotentialRalvitra(TimeSpan.FromSeconds(30), found, ep =>
                {
                    device.DeviceSn = ep.DeviceSn;
                    device.CalibrationDate = ep.CalibrationDate;
                    device.CalibrationData = ep.CalibrationData;
                    return Task.CompletedTask;
                });
                Assert.Equal(DeviceConnectionValidation.Validated, state);
                Assert.True(await service.PairDeviceCommand(device));
                // Restarting the loop makes it connect to the newly paired device and send ARM.
                await service.Start();

                // Up to 40 s, since the loop has to reconnect before it arms.
                Assert.True(await sim.WaitForArmAsync(TimeSpan.FromSeconds(40)));
                // 2 kN over the reference shunt value 0.0025, plus the load cell's zero reading 1000.
                Assert.Equal(1800, sim.TriggerLevel);
                // The pre-trigger time reaches the device unchanged, in ms.
                Assert.Equal(12, sim.PretriggerMs);
            }
        }

        /// <summary>
        /// A known frame, calculated with the mechanical, formula and acquisition settings stored
        /// through their pages: the plate diameter, offsets, Poisson ratio, stress distribution,
        /// pulse base and number of geophones reach the drop's values, in Field and in Lab.
        /// </summary>
        [Fact]
        public async Task StoredSettingsReachTheDropCalculation()
        {
            using (var app = AppSession.Started())
            {
                OpenSettings(app);
                // Mechanical, formula and acquisition values are set through their pages and then
                // read by StoreDrop.
                Open(app, "Mechanical Settings", "Mechanical Settings", "[Picker Load Plate Diameter: 300]");
                app.Host.Pick("Load Plate Diameter", "200");
                app.Host.Type("Number of Geophones", "2");
                app.Host.Type("Radial Offeset D2", "40");
                app.Host.Back();
                Open(app, "Calculation Settings", "Calculation Settings", "[Entry Mold Height H: 114]");
                app.Host.Type("Poisson's Ratio v", "0.4");
                app.Host.Type("Stress Distribution f", "2.5");
                app.Host.Back();
                Open(app, "Data Acquisition Settings", "Data Acquisition Settings", "[Entry Trigger Level: 0.9]");
                app.Host.Type("Pulse Base", "50");
                app.Host.Back();

                var models = app.Resolve<IModelProvider>();
                // Only the id and serial number are set; the calibration comes from
                // KnownCalibration.
                var equipment = new PairedEquipment { EquipmentId = 1, DeviceSn = "SIM-0001" };
                var drop = await DropUtils.StoreDrop(models, 1, 0, KnownFrame(), equipment, KnownCalibration());

                // 2 kN on a 200 mm plate.
                var pressure = 2.0 / (Math.PI * 0.1 * 0.1);
                // Peak force: 1800 − 1000 = 800 counts, with a 2000-count shunt step for 5 kN,
                // gives 800 / 2000 × 5 = 2 kN.
                Assert.Equal(2.0, drop.PeakF, 6);
                // 2 kN over π·0.1² m² ≈ 63.66.
                Assert.Equal(pressure, drop.PeakP, 6);
                Assert.True(drop.PeakD1 > 0 && drop.PeakD2 > 0);
                // 0.16 is the stored Poisson ratio 0.4 squared, so 1 − ν² = 0.84; 2.5 is the
                // stored stress distribution f.
                Assert.Equal((1 - 0.16) * 2.5 * pressure * 100 / drop.PeakD1, drop.E1, 6);
                // 100 is the radius of the 200 mm plate and 40 the stored D2 offset.
                Assert.Equal((1 - 0.16) * pressure * 100 * 100 / (40 * 10 * drop.PeakD2), drop.E2, 6);
                // The load is a 30 ms half-sine: above half its peak for 20 ms.
                Assert.Equal(20, drop.LoadPulseDuration, 0);
                Assert.Equal(2, drop.IndexEnd);

                // Waiting for 0.4 shows that the Poisson ratio entered earlier was stored.
                Open(app, "Calculation Settings", "Calculation Settings", "[Entry Poisson's Ratio v: 0.4]");
                app.Host.Tap("Lab (Proctor mold)");
                app.Host.Answer("OK");
                app.Host.Type("Mold Height H", "120");
                app.Host.Back();
                var lab = await DropUtils.StoreDrop(models, 1, 1, KnownFrame(), equipment, KnownCalibration());
                // The expected Lab value uses 0.35, not the stored 0.4: 1 − 2·0.35²/0.65 ≈ 0.6231,
                // times the mold height 120 and the pressure, over PeakD1.
                Assert.Equal((1 - 2 * 0.35 * 0.35 / (1 - 0.35)) * 120 * pressure / lab.PeakD1, lab.E1, 6);
                // Lab uses only geophone 1, as the alert says, so E2 is expected to be 0.
                Assert.Equal(0, lab.E2);
            }
        }

        /// <summary>
        /// An uncompressed device frame of 60 ms at 0.25 ms: a 30 ms half-sine load of 2 kN (800
        /// counts over the shunt step of 2000 counts for 5 kN) and a geophone velocity pulse on
        /// each channel.
        /// </summary>
        private static RawMeasurment KnownFrame()
        {
            // The fixed leading bytes that ExtractMeasurment expects before the samples.
            var frame = new List<byte> { 1, 1, 0, 0, 0, 1, 0, 0 };
            // Appends one value as a big-endian 16-bit word; negative velocities are stored as
            // two's complement through the short cast.
            void Add(double v)
            {
                var s = (short)Math.Round(v);
                frame.Add((byte)(s >> 8));
                frame.Add((byte)s);
            }
            // 240 samples of 0.25 ms make the 60 ms frame, each with four words: load and three
            // geophone channels.
            for (var i = 0; i < 240; i++)
            {
                // Half-sine over samples 20 to 140 (120 samples, 30 ms), peaking at 800 counts
                // above the 1000 zero reading.
                var load = i >= 20 && i <= 140 ? Math.Sin(Math.PI * (i - 20) / 120) : 0;
                // One full negative-then-positive sine period starting 4 samples after the load;
                // the three channels differ only in amplitude, 300, 100 and 50.
                var velocity = i >= 24 && i <= 144 ? -Math.Sin(2 * Math.PI * (i - 24) / 120) : 0;
                Add(1000 + 800 * load);
                Add(300 * velocity);
                Add(100 * velocity);
                Add(50 * velocity);
            }
            // The shunt pair 3000 and 1000 gives the 2000-count step used for the force scale,
            // followed by two zero words.
            foreach (var v in new double[] { 3000, 1000, 0, 0 }) Add(v);
            // The frame ends with this ASCII text after the values.
            frame.AddRange(System.Text.Encoding.ASCII.GetBytes("AACK DATA OK\n"));
            return CalibrationCalculation.ExtractMeasurment(frame.ToArray());
        }

        private static DeviceCalibration KnownCalibration()
        {
            // The offset matches the frame's 1000-count zero reading.
            var calibration = new DeviceCalibration { ForceSlope = 5, ForceOffset = 1000, LoadCellSerialNumber = "LC", GeophoneOneSerialNumber = "G1", GeophoneTwoSerialNumber = "G2", GeophoneThreeSerialNumber = "G3" };
            // The three geophones get identical constants, so their readings differ only by the
            // frame amplitudes.
            for (var k = 0; k < 3; k++)
            {
                calibration.GeoSlope[k] = 1;
                calibration.GeoResonanceFrequency[k] = 4.5;
                calibration.GeoDamping[k] = 0.7;
            }
            return calibration;
        }
    }
}
