/*
 * Stored row choosing an aggregation type and input for one project, with display order and color;
 * ProjectId is indexed.
 */
using Ralvitra.Model.Settings;
using Prism.Mvvm;
using SQLite;
using System;

namespace Ralvitra.Model.Project
{
    public class ProjectAggregation
    {
        [PrimaryKey, AutoIncrement]
        public int ProjectAggregationId { get; set; }
        [Indexed]
        public int ProjectId { get; set; }
        public AggregationType Type { get; set; }
        public InputType Input { get; set; }
        public int Order { get; set; }
        public string Color { get; set; }
    }
}
