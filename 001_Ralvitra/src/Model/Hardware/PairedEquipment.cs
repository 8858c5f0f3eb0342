/*
 * Stored record of a device paired to an equipment row. It holds the device's identifiers, the
 * serial numbers of the device, the load cell and three geophones, and the calibration date and
 * data. Name and serial setters raise change notification only when the value differs. CanPair and
 * DefaultDevice are kept out of the table.
 */
using Prism.Mvvm;
using SQLite;

namespace Ralvitra.Model.Hardware
{
    public class PairedEquipment : BindableBase
    {
        string deviceName;

        [PrimaryKey, AutoIncrement]
        public int PairedEquipmentId { get; set; }
        /// <summary>
        /// Indexed for lookups of paired devices by equipment id.
        /// </summary>
        [Indexed]
        public int EquipmentId { get; set; }

        public string Uuid { get; set; }
        public string DeviceName
        {
            get { return deviceName; }
            set
            {
                // Skips SetProperty when the value is unchanged, so no change event fires; the
                // other serial setters below work the same way.
                if (deviceName != value)
                    SetProperty(ref deviceName, value);
            }
        }

        string deviceSn;
        public string DeviceSn
        {
            get { return deviceSn; }
            set
            {
                if (deviceSn != value)
                    SetProperty(ref deviceSn, value);
            }
        }

        public string CalibrationDate { get; set; }
        /// <summary>
        /// Calibration bytes stored as a single column.
        /// </summary>
        public byte[] CalibrationData { get; set; }

        string loadCellSn;
        public string LoadCellSn
        {
            get { return loadCellSn; }
            set
            {
                if (loadCellSn != value)
                    SetProperty(ref loadCellSn, value);
            }
        }

        string geophoneOneSn;
        public string GeophoneOneSn
        {
            get { return geophoneOneSn; }
            set
            {
                if (geophoneOneSn != value)
                    SetProperty(ref geophoneOneSn, value);
            }
        }

        string geophoneTwoSn;
        public string GeophoneTwoSn
        {
            get { return geophoneTwoSn; }
            set
            {
                if (geophoneTwoSn != value)
                    SetProperty(ref geophoneTwoSn, value);
            }
        }

        string geophoneThreeSn;
        public string GeophoneThreeSn
        {
            get { return geophoneThreeSn; }
            set
            {
                if (geophoneThreeSn != value)
                    SetProperty(ref geophoneThreeSn, value);
            }
        }

        bool canPair;
        /// <summary>
        /// Not stored; notifies bindings when it changes.
        /// </summary>
        [Ignore]
        public bool CanPair
        {
            get { return canPair; }
            set { SetProperty(ref canPair, value); }
        }

        /// <summary>
        /// Not stored, and unlike CanPair it raises no change notification.
        /// </summary>
        [Ignore]
        public bool DefaultDevice { get; set; }
    }
}
