namespace Ralvitra.Model.Settings
{
    /// <summary>
    /// Aggregation type
    /// </summary>
    public enum AggregationType
    {
        /// <summary>
        /// Values start at 1, so default(AggregationType) is 0 and matches no member.
        /// </summary>
        Avg = 1,
        Min = 2,
        Max = 3,
        Count = 4
    }
}
