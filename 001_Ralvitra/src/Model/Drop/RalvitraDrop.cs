/*
 * Persists one drop as an SQLite row with its peak readings, sample indexes and sensor and client
 * identifiers. Indexed ids link it to a location, equipment and a settings row. Name, the settings
 * object and the measurement list are marked Ignore, so they are not stored and must be filled
 * from their own tables after loading.
 */
using Prism.Mvvm;
using SQLite;
using System;
using System.Collections.Generic;

namespace Ralvitra.Model.Drop
{
    public class RalvitraDrop : BindableBase
    {
        [PrimaryKey, AutoIncrement]
        public int RalvitraDropId { get; set; }
        [Ignore]
        public string Name { get; set; }
        public string TimeStamp { get; set; }
        public string TimeStampUtc { get; set; }
        [Indexed]
        public int LocationId { get; set; }
        /// <summary>
        /// A new Guid string is made for each constructed instance, so a drop has an identifier
        /// before it is ever inserted.
        /// </summary>
        public string Guid { get; set; } = System.Guid.NewGuid().ToString();
        [Indexed]
        public int EquipmentId { get; set; }
        /// <summary>
        /// Sensor serials start as empty strings rather than null; EquipmentSn has no default and
        /// starts null.
        /// </summary>
        public string LoadCellSn { get; set; } = "";
        public string Geo1Sn { get; set; } = "";
        public string Geo2Sn { get; set; } = "";
        public string Geo3Sn { get; set; } = "";
        public string EquipmentSn { get; set; }
        [Indexed]
        public int DropSettingsId { get; set; }
        RalvitraDropSettings ralvitraDropSettings;
        /// <summary>
        /// Only this property raises change notification through SetProperty; the others are plain
        /// auto-properties.
        /// </summary>
        [Ignore]
        public RalvitraDropSettings RalvitraDropSettings
        {
            get => ralvitraDropSettings;
            set => SetProperty(ref ralvitraDropSettings, value); }
        public double PeakF { get; set; }
        public double PeakP { get; set; }
        public double LoadPulseDuration { get; set; }
        public double PeakD1 { get; set; }
        public double PeakD2 { get; set; }
        public double PeakD3 { get; set; }
        // Second iteration
        public double E1 { get; set; }
        public double E2 { get; set; }
        public double E3 { get; set; }
        [Ignore]
        public List<RalvitraDropMeasurement> Measurments { get; set; }
        public int NoOfSamples { get; set; }
        public int IndexStart { get; set; }
        public int IndexEnd { get; set; }
        public string ClientCode { get; set; }
        public string ClientName { get; set; }
    }
}
