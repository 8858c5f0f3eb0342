/*
 * Stored measurement location within a session, with name, position, temperatures, moisture and
 * average modulus and deflection. Name, position and the averages notify bindings when they
 * change. DropCount, the drop, file and compaction collections, and the sync flag and state are
 * marked Ignore, so they live only in memory and are not filled here.
 */
using Ralvitra.Model.Compaction;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Synching;
using Ralvitra.Services.DataAccess;
using SQLite;
using System;
using System.Collections.Generic;

namespace Ralvitra.Model.Location
{
    public class RalvitraLocation : Prism.Mvvm.BindableBase, ISupportSynching
    {
        [PrimaryKey, AutoIncrement]
        public int RalvitraLocationId { get; set; }

        /// <summary>
        /// Each new instance gets a fresh GUID string, an id apart from the auto-increment key.
        /// </summary>
        public string Guid { get; set; } = System.Guid.NewGuid().ToString();

        string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }
        public string Description { get; set; }

        /// <summary>
        /// Indexed for lookups of a session's locations.
        /// </summary>
        [Indexed]
        public int RalvitraSessionId { get; set; }

        /// <summary>
        /// Defaults to local time at creation.
        /// </summary>
        public DateTime LocationStart { get; set; } = DateTime.Now;

        double longitude;
        public double Longitude
        {
            get { return longitude; }
            set { SetProperty(ref longitude, value); }
        }
        double latitude;
        public double Latitude
        {
            get { return latitude; }
            set { SetProperty(ref latitude, value); }
        }
        double altitude;
        public double Altitude
        {
            get { return altitude; }
            set { SetProperty(ref altitude, value); }
        }

        public double TemperatureAir { get; set; }
        public double TemperatureSurface { get; set; }
        public double TemperatureMaterial { get; set; }
        public double SoilMoistureContent { get; set; }

        double averageE;
        public double AverageE
        {
            get { return averageE; }
            set { SetProperty(ref averageE, value); }
        }
        double averageD;
        public double AverageD
        {
            get { return averageD; }
            set { SetProperty(ref averageD, value); }
        }

        int dropCount;
        /// <summary>
        /// Not stored; a count kept for display.
        /// </summary>
        [Ignore]
        public int DropCount
        {
            get { return dropCount; }
            set { SetProperty(ref dropCount, value); }
        }

        public bool EnableCompaction { get; set; }

        /// <summary>
        /// Not stored: these collections must be loaded and saved apart from the location row.
        /// </summary>
        [Ignore]
        public virtual ICollection<RalvitraDrop> Drops { get; set; }
        [Ignore]
        public virtual ICollection<RalvitraLocationFile> Files { get; set; }
        [Ignore]
        public ICollection<Compaction.Compaction> Compactions { get; set; }
        [Ignore]
        public bool CloudSyncEnabled { get; set; }

        public bool Sync(IModelProvider modelProvider, bool recursive = false)
        {
            throw new NotImplementedException();
        }

        [Ignore]
        public ProcessState SyncingState { get; set; }

        /// <summary>
        /// Nullable, so a location can be stored before it has a cloud id.
        /// </summary>
        public int? CloudEntityId { get; set; }

        public string CloudEntityIdentifier { get; set; }
    }
}
