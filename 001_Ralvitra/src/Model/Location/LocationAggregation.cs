/*
 * Stored row choosing an aggregation type and input for one location, with display order and
 * color; LocationId is indexed for lookups by location.
 */
using Ralvitra.Model.Settings;
using Ralvitra.Model.Synching;
using SQLite;
using System;

namespace Ralvitra.Model.Location
{
    public class LocationAggregation
    {
        [PrimaryKey, AutoIncrement]
        public int LocationAggregationId { get; set; }
        [Indexed]
        public int LocationId { get; set; }
        public AggregationType Type { get; set; }
        public InputType Input { get; set; }
        public int Order { get; set; }
        public string Color { get; set; }
    }
}
