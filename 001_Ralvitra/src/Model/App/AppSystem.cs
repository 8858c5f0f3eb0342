/*
 * A root SQLite-net row that points, through nullable indexed id columns, to the app, device,
 * compaction and calculation settings rows. AggregationSettings carries Ignore, so SQLite-net
 * stores no column for it.
 */
using System.Collections.Generic;
using SQLite;
using Ralvitra.Model.Settings;

namespace Ralvitra.Model.App
{
    public class AppSystem
    {
        #region public properties

        [PrimaryKey, AutoIncrement]
        public int AppSystemId { get; set; }

        public string SqlVersion { get; set; }

        [Indexed]
        public int? AppSettingsId { get; set; }

        [Indexed]
        public int? DeviceSettingsId { get; set; }

        [Indexed]
        public int? CompactionSettingsId { get; set; }

        [Indexed]
        public int? CalculationSettingsId { get; set; }

        [Ignore]
        public virtual ICollection<UserAggregationSettings> AggregationSettings { get; set; }

        #endregion public properties
    }
}
