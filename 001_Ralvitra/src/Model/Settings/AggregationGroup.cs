namespace Ralvitra.Model.Settings
{
    /// <summary>
    /// Aggregation group
    /// </summary>
    public enum AggregationGroup
    {
        /// <summary>
        /// Explicit values start at 1, so 0 is not a valid group and is what an unset field holds.
        /// </summary>
        Project = 1,
        Session = 2,
        Location = 3
    }
}
