/*
 * Stored row choosing an aggregation type and input for one session, with display order and color;
 * SessionId is indexed.
 */
using Ralvitra.Model.Settings;
using Ralvitra.Model.Synching;
using Prism.Mvvm;
using SQLite;
using System;

namespace Ralvitra.Model.Session
{
    public class SessionAggregation
    {
        [PrimaryKey, AutoIncrement]
        public int SessionAggregationId { get; set; }
        [Indexed]
        public int SessionId { get; set; }
        public AggregationType Type { get; set; }
        public InputType Input { get; set; }
        public int Order { get; set; }
        public string Color { get; set; }
    }
}
