/*
 * In-memory record of one drop as public fields: peak values, pulse, four sample arrays, the
 * settings in force, temperature, GPS and client text.
 */
namespace Ralvitra.Model.Hardware.Globals
{
    public class Drop
    {
        public double PeakF;
        public double PeakP;
        public double Pulse;
        public double PeakD1;
        public double PeakD2;
        public double PeakD3;
        public double E1;
        public double E2;
        public double E3;

        /// <summary>
        /// Each array has a fixed 480 entries, so any sample index used with P, D1, D2 and D3 must
        /// stay below 480.
        /// </summary>
        public double[] P = new double[480];
        public double[] D1 = new double[480];
        public double[] D2 = new double[480];
        public double[] D3 = new double[480];
        public int NoOfSamples;
        public bool UpDateGraph;

        /// <summary>
        /// Text fields start empty rather than null.
        /// </summary>
        public string Location = "";
        public string Description = "";
        public string Remarks = "";
        public string Temperature = "";
        public string GpsType = "";
        public string SatInUse = "";
        public string HDOP = "";
        public string TemperatureAir = "";
        public string TemperatureSurface = "";
        public string TemperatureMaterial = "";
        public ushort SampleTime;
        public double PulseBase;
        public int NoOfGeophones;
        public double RadialOffsetD1;
        public double RadialOffsetD2;
        public double RadialOffsetD3;
        public double LoadPlateRadius;
        public double PoissonsRatio;
        public double StressDistribution;
        public double Latitude;
        public double Longitude;
        public double Altitude;

        public string clientCode = "";
        public string clientName = "";

        public int databaseVersion = 2; // default for this class

    }
}
