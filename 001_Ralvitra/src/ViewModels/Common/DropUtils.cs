/*
 * Turns a raw device measurement into stored drop records and keeps the owning location's derived
 * values current. StoreDrop and StoreDemoDrop both copy the user's device settings into a per-drop
 * settings snapshot and compute the drop through CalibrationCalculation.CreateDrop. They then
 * insert the drop, its raw data, its settings and its measurements in an order that lets each row
 * carry the drop's id. Both return null when a settings record is missing or the calculation
 * yields nothing. On an exception they report the error and return the drop object as far as it
 * got, whose rows may be only partly written.
 */
using Ralvitra.Model.App;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe.Calibration;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Microsoft.AppCenter.Crashes;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Ralvitra.ViewModels.Common
{
    public class DropUtils
    {

        /// <summary>
        /// The equipment supplies the id and serial stored on the drop. After all rows are written,
        /// the location averages are refreshed. Compactions are recomputed only when AccountUtils
        /// reports a pro license for the device serial.
        /// </summary>
        public static async Task<RalvitraDrop> StoreDrop(IModelProvider modelProvider, int locationId, int dropCount, RawMeasurment measurment, PairedEquipment equipment, Calibration calibration)
        {           
            RalvitraDrop drop = null;
            try
            {
                UserDeviceSettings userDevSettings = await modelProvider.GetDeviceSettings();
                UserCalculationSettings calcSettings = await modelProvider.GetCalculationSettings();
                if (userDevSettings == null)
                {
                    return drop;
                }
                if (calcSettings == null)
                {
                    return drop;
                }
                // The settings are copied into a new object that is stored with the drop, so the
                // drop keeps the values it was measured with. LoadPlateRadius is half the stored
                // diameter: for example, a diameter of 300 gives 150.
                RalvitraDropSettings dSettings = new RalvitraDropSettings
                {
                    SampleTime = userDevSettings.SampleTime,
                    PulseBase = userDevSettings.PulseBase,
                    NoOfGeophones = userDevSettings.NoOfGeophones,
                    RadialOffsetD1 = userDevSettings.RadialOffsetD1,
                    RadialOffsetD2 = userDevSettings.RadialOffsetD2,
                    RadialOffsetD3 = userDevSettings.RadialOffsetD3,
                    LoadPlateRadius = userDevSettings.LoadPlateDiameter / 2,
                    PoissonsRatio = userDevSettings.PoissonsRatio,
                    StressDistribution = userDevSettings.StressDistribution,
                    DelayBetweenDrops = userDevSettings.DelayBetweenDrops,
                    PreTrigTime = userDevSettings.PreTrigTime,
                    TrigLevel = userDevSettings.TrigLevel
                };
                drop = CalibrationCalculation.CreateDrop(measurment, dSettings, calcSettings, calibration);
                if(drop == null)
                {
                    return drop;
                }
                drop.EquipmentId = equipment.EquipmentId;
                drop.EquipmentSn = equipment.DeviceSn;
                // The name is one-based on dropCount: a count of 2 gives "Drop - 3".
                drop.Name = $"Drop - {dropCount + 1}";
                drop.RalvitraDropSettings = dSettings;
                drop.LocationId = locationId;
                // The drop is created first so that its RalvitraDropId exists for the raw data,
                // settings and measurement rows that point at it.
                await modelProvider.CreateRalvitraDrop(drop);
                // The raw device payload is stored together with the calibration parameters
                // applied to it, so the drop's inputs stay attached to its id.
                RalvitraDropRawData dRaw = new RalvitraDropRawData
                {
                    DropId = drop.RalvitraDropId,
                    RawBuffer = measurment.DevicePayload,
                    CalibrationParams = calibration.GetCalibrationPayload(),
                    Encoded = true
                };
                await modelProvider.CreateRalvitraDropRawData(dRaw);
                // The settings row can be linked only after the drop id exists. The settings id is
                // read back after its create, written onto the drop, and the drop is then saved a
                // second time to persist that link.
                dSettings.DropId = drop.RalvitraDropId;
                await modelProvider.CreateRalvitraDropSettings(dSettings);
                drop.DropSettingsId = dSettings.RalvitraDropSettingsId;
                await modelProvider.SaveRalvitraDrop(drop);
                // Every measurement produced by CreateDrop gets the drop id before the batch
                // insert. Without this step, the rows would not point at their drop.
                foreach (var dItem in drop.Measurments)
                {
                    dItem.DropId = drop.RalvitraDropId;
                }
                await modelProvider.CreateRalvitraDropMeasurment(drop.Measurments);
                // The averages are recomputed from the location's drops as read back after the
                // inserts above.
                await UpdateLocationAverages(modelProvider, locationId);
                if (await AccountUtils.HasProLicense(modelProvider, equipment.DeviceSn))
                {
                    await CompactionUtils.UpdateCompactions(locationId, modelProvider, userDevSettings);
                }
            }
            catch (Exception ex)
            {
                // Failures in reading settings, calculating or storing are reported to App Center
                // and swallowed. The result is null if the failure came before CreateDrop;
                // otherwise it is the drop object, whose rows may be only partly written.
                Crashes.TrackError(ex);
                return drop;
            }
            return drop;
        }
        /// <summary>
        /// Same steps as StoreDrop, with three differences: the drop gets equipment id 0 and serial
        /// "DEMO", location averages are not recomputed, and compactions are updated with no
        /// license check.
        /// </summary>
        public static async Task<RalvitraDrop> StoreDemoDrop(IModelProvider modelProvider, int locationId, int dropCount, RawMeasurment measurment, Calibration calibration)
        {
            RalvitraDrop drop = null;
            try
            {
                UserDeviceSettings userDevSettings = await modelProvider.GetDeviceSettings();
                UserCalculationSettings calcSettings = await modelProvider.GetCalculationSettings();
                if (userDevSettings == null)
                {
                    return drop;
                }
                if (calcSettings == null)
                {
                    return drop;
                }
                RalvitraDropSettings dSettings = new RalvitraDropSettings
                {
                    SampleTime = userDevSettings.SampleTime,
                    PulseBase = userDevSettings.PulseBase,
                    NoOfGeophones = userDevSettings.NoOfGeophones,
                    RadialOffsetD1 = userDevSettings.RadialOffsetD1,
                    RadialOffsetD2 = userDevSettings.RadialOffsetD2,
                    RadialOffsetD3 = userDevSettings.RadialOffsetD3,
                    LoadPlateRadius = userDevSettings.LoadPlateDiameter / 2,
                    PoissonsRatio = userDevSettings.PoissonsRatio,
                    StressDistribution = userDevSettings.StressDistribution,
                    DelayBetweenDrops = userDevSettings.DelayBetweenDrops,
                    PreTrigTime = userDevSettings.PreTrigTime,
                    TrigLevel = userDevSettings.TrigLevel
                };
                drop = CalibrationCalculation.CreateDrop(measurment, dSettings, calcSettings, calibration);
                if (drop == null)
                {
                    return drop;
                }
                drop.EquipmentId = 0;
                drop.EquipmentSn = "DEMO";
                drop.Name = $"Drop - {dropCount + 1}";
                drop.RalvitraDropSettings = dSettings;
                drop.LocationId = locationId;
                await modelProvider.CreateRalvitraDrop(drop);
                RalvitraDropRawData dRaw = new RalvitraDropRawData
                {
                    DropId = drop.RalvitraDropId,
                    RawBuffer = measurment.DevicePayload,
                    CalibrationParams = calibration.GetCalibrationPayload(),
                    Encoded = true
                };
                await modelProvider.CreateRalvitraDropRawData(dRaw);
                dSettings.DropId = drop.RalvitraDropId;
                await modelProvider.CreateRalvitraDropSettings(dSettings);
                drop.DropSettingsId = dSettings.RalvitraDropSettingsId;
                await modelProvider.SaveRalvitraDrop(drop);
                foreach (var dItem in drop.Measurments)
                {
                    dItem.DropId = drop.RalvitraDropId;
                }
                await modelProvider.CreateRalvitraDropMeasurment(drop.Measurments);                
                await CompactionUtils.UpdateCompactions(locationId, modelProvider, userDevSettings);
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                return drop;
            }
            return drop;
        }

        /// <summary>
        /// Stores on the location the averages of its drops' E1 and PeakD1, as the demo data
        /// service does; a location without drops gets 0 for both.
        /// </summary>
        public static async Task UpdateLocationAverages(IModelProvider modelProvider, int locationId)
        {
            var drops = (await modelProvider.GetRalvitraDrops(locationId)).ToList();
            var location = await modelProvider.GetRalvitraLocation(locationId);
            // ToList reads the drops once, so Any and both Average calls work on the same list.
            // For example, E1 values of 100 and 120 give an AverageE of 110.
            location.AverageE = drops.Any() ? drops.Average(t => t.E1) : 0;
            location.AverageD = drops.Any() ? drops.Average(t => t.PeakD1) : 0;
            await modelProvider.SaveRalvitraLocation(location);
        }
    }
}
