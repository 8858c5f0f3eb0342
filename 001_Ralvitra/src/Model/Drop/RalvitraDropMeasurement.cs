/*
 * One stored sample of a drop, holding time, pressure and three deflection readings, tied to its
 * drop by the indexed DropId so a drop's samples can be queried together.
 */
using SQLite;

namespace Ralvitra.Model.Drop
{
    public class RalvitraDropMeasurement
    {
        [PrimaryKey, AutoIncrement]
        public int RalvitraDropMeasurementId { get; set; }
        [Indexed]
        public int DropId { get; set; }
        public double Time { get; set; }
        public double Pressure { get; set; }
        public double Deflection { get; set; }
        public double Deflection2 { get; set; }
        public double Deflection3 { get; set; }
    }
}
