/*
 * Stored project that groups sessions, with name, description, start and end times and an optional
 * user. Name, the counts and the sync flag notify bindings when they change. Sessions, counts,
 * sync flag and sync state are marked Ignore and are not stored.
 */
using Ralvitra.Model.Session;
using Ralvitra.Model.Synching;
using Ralvitra.Services.DataAccess;
using Prism.Mvvm;
using SQLite;
using System;
using System.Collections.Generic;

namespace Ralvitra.Model.Project
{
    /// <summary>
    /// Stored in table RalvitraProject rather than under the class name.
    /// </summary>
    [Table("RalvitraProject")]
    public class Project : BindableBase, ISupportSynching
    {
        [PrimaryKey, AutoIncrement]
        public int RalvitraProjectId { get; set; }

        /// <summary>
        /// Each new instance gets a fresh GUID string, apart from the auto-increment key.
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
        /// Start and end both default to the creation time.
        /// </summary>
        public DateTime ProjectStart { get; set; } = DateTime.Now;
        public DateTime ProjectEnd { get; set; } = DateTime.Now;
        /// <summary>
        /// Nullable, so a project can exist without a user.
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// Backing field for SessionCount further down.
        /// </summary>
        int sessionCount;
        /// <summary>
        /// Not stored; sessions are loaded apart from the project row.
        /// </summary>
        [Ignore]
        public virtual ICollection<RalvitraSession> Sessions { get; set; }
        public bool Sync(IModelProvider modelProvider, bool recursive = false)
        {
            throw new NotImplementedException();
        }

        public int? CloudEntityId { get; set; }

        public string CloudEntityIdentifier { get; set; }

        [Ignore]
        public int SessionCount
        {
            get { return sessionCount; }
            set { SetProperty(ref sessionCount, value); }
        }

        /// <summary>
        /// Backing field for LocationCount.
        /// </summary>
        int locationCOunt;
        [Ignore]
        public int LocationCount
        {
            get { return locationCOunt; }
            set { SetProperty(ref locationCOunt, value); }
        }

        bool cloudSyncEnabled;
        [Ignore]
        public bool CloudSyncEnabled
        {
            get { return cloudSyncEnabled; }
            set { SetProperty(ref cloudSyncEnabled, value); }
        }

        [Ignore]
        public ProcessState SyncingState { get; set; }
    }
}
