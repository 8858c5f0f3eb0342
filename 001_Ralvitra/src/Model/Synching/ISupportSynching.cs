/*
 * Contract for an entity that syncs with the cloud, tracking its sync state and cloud-side
 * identifiers.
 */
using Ralvitra.Services.DataAccess;

namespace Ralvitra.Model.Synching
{
    /// <summary>
    /// Supports synch
    /// </summary>
    public interface ISupportSynching
    {
        bool CloudSyncEnabled { get; set; }

        ProcessState SyncingState { get; set; }

        bool Sync(IModelProvider modelProvider, bool recursive = false);

        /// <summary>
        /// CloudEntityId is nullable, so it can stay unset.
        /// </summary>
        int? CloudEntityId { get; set; }

        string CloudEntityIdentifier { get; set; }
    }
}
