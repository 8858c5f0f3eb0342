/*
 * Metric is an alias of Mertic, so both are value 0 and compare equal.
 */
namespace Ralvitra.Model.App
{
    public enum UnitSystem
    {
        Mertic,
        Imperial,
        Metric = Mertic
    }
}
