/*
 * Stored per-system calculation settings: the calculation type, Poisson's ratio and stress
 * distribution for field use, and Poisson's ratio and mold height for lab use.
 */
using SQLite;

namespace Ralvitra.Model.Settings
{
    public class UserCalculationSettings
    {
        [PrimaryKey, AutoIncrement]
        public int UserCalculationSettingsId { get; set; }
        [Indexed]
        public int AppSystemId { get; set; }

        public CalculationType Calculation { get; set; }
        public double FieldPoissonsRatio { get; set; }
        public double FieldStressDistribution { get; set; }
        public double LabPoissonsRatio { get; set; }
        public double LabMoldHight { get; set; }
    }
}
