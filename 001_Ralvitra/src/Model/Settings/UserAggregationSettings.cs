/*
 * Stored per-system aggregation choice: group, type, input, display order and color, indexed by
 * AppSystemId.
 */
using SQLite;
using System;

namespace Ralvitra.Model.Settings
{
    public class UserAggregationSettings
    {
        [PrimaryKey, AutoIncrement]
        public int UserAggregationSettingsId { get; set; }
        [Indexed]
        public int AppSystemId { get; set; }

        public AggregationGroup Group { get; set; }
        public AggregationType Type { get; set; }
        public InputType Input { get; set; }
        public int Order { get; set; }
        public string Color { get; set; }
    }
}
