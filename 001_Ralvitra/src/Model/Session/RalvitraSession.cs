/*
 * Stored session within a project, indexed by ProjectId, with name, description, start time and a
 * GUID set on creation. Its locations, sync flag, sync state and location count are marked Ignore,
 * so they are kept only in memory.
 */
using Ralvitra.Model.Location;
using Ralvitra.Model.Synching;
using Ralvitra.Services.DataAccess;
using SQLite;
using System;
using System.Collections.Generic;

namespace Ralvitra.Model.Session
{
    public class RalvitraSession : Prism.Mvvm.BindableBase, ISupportSynching
    {
        [PrimaryKey, AutoIncrement]
        public int RalvitraSessionId { get; set; }

        public string Guid { get; set; } = System.Guid.NewGuid().ToString();


        /// <summary>
        /// Indexed for lookups of a project's sessions.
        /// </summary>
        [Indexed]
        public int ProjectId { get; set; }


        string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public string Description { get; set; }
        public DateTime SessionStart { get; set; } = DateTime.Now;

        /// <summary>
        /// Not stored; locations are loaded apart from the session row.
        /// </summary>
        [Ignore]
        public virtual ICollection<RalvitraLocation> Locations { get; set; }
        bool cloudSyncEnabled;
        [Ignore]
        public bool CloudSyncEnabled
        {
            get { return cloudSyncEnabled; }
            set { SetProperty(ref cloudSyncEnabled, value); }
        }

        public bool Sync(IModelProvider modelProvider, bool recursive = false)
        {
            throw new NotImplementedException();
        }

        [Ignore]
        public ProcessState SyncingState { get; set; }

        public int? CloudEntityId { get; set; }

        public string CloudEntityIdentifier { get; set; }

        /// <summary>
        /// Not stored, and unlike CloudSyncEnabled it raises no change notification.
        /// </summary>
        [Ignore]
        public int LocationCount { get; set; }


    }
}
