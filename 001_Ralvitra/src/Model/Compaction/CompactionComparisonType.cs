/*
 * Two comparison directions, less-or-equal at 0 and more-or-equal at 1.
 */
namespace Ralvitra.Model.Compaction
{
    public enum CompactionComparisonType
    {
        LessOrEqual,
        MoreOrEqual
    }
}
