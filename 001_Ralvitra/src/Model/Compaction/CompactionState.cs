/*
 * Compacted and NotCompacted are aliases of Passed and Failed and share their values.
 */
namespace Ralvitra.Model.Compaction
{
    public enum CompactionState
    {
       NotEnabled,
       NotComputed,
       Failed,
       Passed,
       Compacted = Passed,
       NotCompacted = Failed
    }
}
