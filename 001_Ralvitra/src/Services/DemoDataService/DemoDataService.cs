/*
 * Fills the database with one demo data set built from bundled raw data. The project, session,
 * location and compaction are created first, then one drop per raw-data entry that yields a
 * measurement, and finally the location's average E-modulus and deflection are saved. Each step
 * passes ids created by the step before it. Every create and save result is ANDed into one flag,
 * so a single false result makes the whole call return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralvitra.AppResources;
using Ralvitra.Model.Compaction;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.Location;
using Ralvitra.Model.Session;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe.Calibration;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Microsoft.AppCenter.Crashes;

namespace Ralvitra.Services.DemoDataService
{
    public class DemoDataService : IDemoDataService
    {
        /// <summary>
        /// An exception that leaves the main block is logged, and the flag is returned as it stood
        /// at that point.
        /// </summary>
        public async Task<bool> InitDemoData(IBleService service, IModelProvider modelProvider)
        {
            var overallState = true;
            try
            {
                var prj = new Model.Project.Project
                {
                    Name = "Evredor Office Project", Description = "Verification Project of Devices",
                    ProjectStart = DateTime.UtcNow, ProjectEnd = DateTime.UtcNow.AddMonths(3)
                };
                // The project has to be created before the session is built, because the session
                // copies prj.RalvitraProjectId, which is read only after this call.
                overallState &= await modelProvider.CreateRalvitraProject(prj);
                var session1 = new RalvitraSession
                {
                    Name = "Evredor Office",
                    Description = "First floor SWD and Workshop",
                    ProjectId = prj.RalvitraProjectId,
                    SessionStart = DateTime.UtcNow
                };
                overallState &= await modelProvider.CreateRalvitraSession(session1);
                // The location is not yet stored here, so its id is not final until
                // CreateRalvitraLocation below.
                var loc1 = new RalvitraLocation
                {
                    Name = "First Floor SW Department",
                    Description = "Base drops validation",
                    SoilMoistureContent = 0.05,
                    TemperatureAir = 22.3,
                    TemperatureMaterial = 18.6,
                    TemperatureSurface = 18.9,
                    LocationStart = DateTime.UtcNow.AddMinutes(6),
                    Latitude = 55.737069809,
                    Longitude = 12.4871743164,
                    Altitude = 0,
                    RalvitraSessionId = session1.RalvitraSessionId,
                    EnableCompaction = true,
                };
                // The compaction's target and comparison values are taken from the stored
                // compaction settings.
                var s = await modelProvider.GetCompactionSettings();
                var compaction = new Compaction
                {
                    LocationId = loc1.RalvitraLocationId,
                    Type = CustomCompactionType.Deflection,
                    CompactionValue = 0.97134,
                    DeflectionComparison = s.DeflectionComparison,
                    DeltaDeflectionComparison = s.DeltaDeflectionComparison,
                    EmoduliComparison = s.EmoduliComparison,
                    TargetDeflection = s.TargetDeflection,
                    TargetEmoduli = s.TargetEmoduli,
                    TargetPercentageDeflection = s.TargetPercentageDeflection,
                    TargetPercentageDeltaDeflection = s.TargetPercentageDeltaDeflection,
                    TargetPercentageEmoduli = s.TargetPercentageEmoduli,
                    State = CompactionState.Passed
                };
                // The compaction object was built before this call, so its location id is set
                // again once the location has been created.
                overallState &= await modelProvider.CreateRalvitraLocation(loc1);
                compaction.LocationId = loc1.RalvitraLocationId;
                overallState &= await modelProvider.CreateCompaction(compaction);
                var userSettings = await modelProvider.GetDeviceSettings();
                var userCalculationSettings = await modelProvider.GetCalculationSettings();
                var drops = new List<RalvitraDrop>();
                // The same index reads DropRawData and CalibrationRawData, so the calibration list
                // needs at least as many entries as the drop list.
                for (var i = 0; i < DemoData.DropRawData.Count; i++)
                {
                    var rawData = DemoData.DropRawData[i];
                    var rawCalibration = DemoData.CalibrationRawData[i];
                    var measurment = CalibrationCalculation.ExtractMeasurment(rawData, 0.25);
                    // Entries that give no measurement are skipped, but names still use the list
                    // index. If index 1 gives null, the drops are named "Drop - 1" and "Drop - 3".
                    if (measurment != null)
                    {
                        var calibration = Calibration.GetCalibration(rawCalibration);
                        // Per-drop settings are copied from the user's device settings.
                        // LoadPlateRadius is half the configured diameter, so a diameter of 300
                        // gives 150.
                        var dSettings = new RalvitraDropSettings
                        {
                            PoissonsRatio = userSettings.PoissonsRatio,
                            NoOfGeophones = userSettings.NoOfGeophones,
                            PulseBase = userSettings.PulseBase,
                            StressDistribution = userSettings.StressDistribution,
                            TrigLevel = userSettings.TrigLevel,
                            DelayBetweenDrops = userSettings.DelayBetweenDrops,
                            LoadPlateRadius = userSettings.LoadPlateDiameter / 2,
                            PreTrigTime = userSettings.PreTrigTime,
                            SampleTime = userSettings.SampleTime,
                            RadialOffsetD1 = userSettings.RadialOffsetD1,
                            RadialOffsetD2 = userSettings.RadialOffsetD2,
                            RadialOffsetD3 = userSettings.RadialOffsetD3
                        };
                        // Every demo drop is tied to the first demo equipment name.
                        var device = AppConfiguration.DemoEquipmentNames[0];
                        var drop =
                            CalibrationCalculation.CreateDrop(measurment, dSettings, userCalculationSettings,
                                calibration);
                        try
                        {
                            // The equipment is looked up by serial number on each pass. It is
                            // created on the first pass when missing, and later passes find it.
                            var equipments = await modelProvider.GetEquipments();
                            var dbEquipment = equipments.FirstOrDefault(g => g.SerialNumber == device);
                            if (dbEquipment == null)
                            {
                                dbEquipment = new Equipment
                                {
                                    SerialNumber = device,
                                    Guid = Guid.NewGuid().ToString()
                                };
                                await modelProvider.CreateEquipment(dbEquipment);
                            }

                            drop.EquipmentId = dbEquipment.EquipmentId;
                        }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e);
                            overallState = false;
                        }


                        drop.EquipmentSn = device;
                        drop.Name = $"Drop - {i + 1}";
                        drop.RalvitraDropSettings = dSettings;
                        drop.LocationId = loc1.RalvitraLocationId;
                        // Writes follow a fixed order: the drop is created first to get RalvitraDropId,
                        // then raw data and settings that point to it, then the drop is saved
                        // again to store DropSettingsId, and last the measurements.
                        overallState &= await modelProvider.CreateRalvitraDrop(drop);
                        var rawDev = new RalvitraDropRawData
                        {
                            DropId = drop.RalvitraDropId,
                            RawBuffer = measurment.DevicePayload,
                            CalibrationParams = calibration.GetCalibrationPayload(),
                            Encoded = true
                        };
                        overallState &= await modelProvider.CreateRalvitraDropRawData(rawDev);
                        dSettings.DropId = drop.RalvitraDropId;
                        overallState &= await modelProvider.CreateRalvitraDropSettings(dSettings);
                        drop.DropSettingsId = dSettings.RalvitraDropSettingsId;
                        overallState &= await modelProvider.SaveRalvitraDrop(drop);
                        // Measurements can take the drop id only after the drop has been created.
                        foreach (var dropMeasurment in drop.Measurments)
                        {
                            dropMeasurment.DropId = drop.RalvitraDropId;
                        }

                        overallState &= await modelProvider.CreateRalvitraDropMeasurment(drop.Measurments);
                        // Only drops that were built and written are collected for the averages
                        // below.
                        drops.Add(drop);
                    }
                }

                // The location is read back from the database, and its averages are set across all
                // demo drops from this run. E1 values of 100 and 120 give an AverageE of 110.
                var dbLoc = await modelProvider.GetRalvitraLocation(loc1.RalvitraLocationId);
                var eModuli = drops.Select(t => t.E1).ToList();
                dbLoc.AverageE = eModuli.Average();
                var deflections = drops.Select(t => t.PeakD1).ToList();
                dbLoc.AverageD = deflections.Average();
                overallState &= await modelProvider.SaveRalvitraLocation(dbLoc);
            }
            catch (Exception err)
            {
                Crashes.TrackError(err);
            }

            return overallState;
        }
    }
}
