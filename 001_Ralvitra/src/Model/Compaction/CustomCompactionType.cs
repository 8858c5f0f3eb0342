/*
 * Custom compaction kinds; None is 0 and the four named kinds take values 1 to 4.
 */
namespace Ralvitra.Model.Compaction
{
    /// <summary>
    /// CustomCompactionType
    /// </summary>
    public enum CustomCompactionType
    {
        None,
        Emoduli,
        Deflection,
        DeflectionDelta,
        TargetCorrectedEmoduli
    }
}
