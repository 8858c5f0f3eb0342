/*
 * Three composition kinds valued 0 to 2: unbound, and bound with fast or slow curing.
 */
namespace Ralvitra.Model.Compaction
{
    public enum UkCompositionType
    {
        Unbound,
        BoundFastCuring,
        BoundSlowCuring
    }
}
