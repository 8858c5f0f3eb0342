/*
 * Compaction types: None is 0, followed by four named types valued 1 to 4.
 */
namespace Ralvitra.Model.Compaction
{
    public enum CompactionType
    {
        None,
        MnDot,
        InDot,
        Europe,
        Uk
     }
}
