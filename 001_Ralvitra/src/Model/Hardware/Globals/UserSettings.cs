/*
 * Holds application settings in static fields, so they are shared across the process, and exposes
 * them through lowercase instance properties that read and write those statics. PowerSaveTime
 * converts between the millisecond PowerDownTimeout and a small integer.
 */
using System;
namespace Ralvitra.Model.Hardware.Globals
{
    public class UserSettings
    {
        /// <summary>
        /// These defaults match those of RalvitraDropSettings.
        /// </summary>
        public static ushort SampleTime = 60;
        public static double PulseBase = 2;
        public static int NoOfGeophones = 1;
        public static double RadialOffsetD1 = 0;
        public static double RadialOffsetD2 = 30;
        public static double RadialOffsetD3 = 60;
        public static double LoadPlateRadius = 150;
        public static double PoissonsRatio = 0.35;
        public static double StressDistribution = 2;
        public static string LastConnectedSN = "-";
        public static bool CustomaryUsUnits = false;
        public static bool ConnectAtStartUp = false;
        public static string ComName = "COM5";
        public static double PowerDownTimeout = 5000; // Milliseconds
        public static byte PreTrigTime = 5;
        public static double TrigLevel = 0.9;
        public static string FilePath = "";
        public static string LastFileUsed = "";
        public static uint LastConnectedDrops = 0;
        /// <summary>
        /// PlateDiameterValues hands out this same array, so a change made through it is seen by
        /// every reader.
        /// </summary>
        public static double[] plateDiameterValues = new double[]{
            100, 150, 200, 300
        };
        public static string GpsPort = "COM8";
        public static string GpsBaurate = "4800";
        public static int GpsFormat = 2;//0=Leica,1=NMEA,2=NMEA systemadaptation,3=Dam
        

        /// <summary>
        /// The getter and setter use different scales: the setter takes an index from 0 to 7, and
        /// the getter returns the timeout in seconds. Setting 6 stores 10000 ms, which reads back
        /// as 10. Setting 0 stores 65535, which matches no case and reads back as 0. Any other
        /// value leaves the timeout unchanged.
        /// </summary>
        public static int PowerSaveTime
        {
            get
            {
                // Convert.ToUInt16 rounds to the nearest integer and throws OverflowException for
                // values outside 0 to 65535, such as a timeout of 70000.
                switch (Convert.ToUInt16(PowerDownTimeout))
                {
                    case 1000: return 1;
                    case 2000: return 2;
                    case 3000: return 3;
                    case 4000: return 4;
                    case 5000: return 5;
                    case 10000: return 10;
                    case 15000: return 15;
                    default: return 0;
                }
            }
            set { 
                switch (value)
                {
                    // 65535 is the largest value the getter's ushort conversion accepts, and it
                    // matches no getter case, so it reads back as 0.
                    case 0: PowerDownTimeout = (double)(65535); break;
                    case 1: PowerDownTimeout = 1000; break;
                    case 2: PowerDownTimeout = 2000; break;
                    case 3: PowerDownTimeout = 3000; break;
                    case 4: PowerDownTimeout = 4000; break;
                    case 5: PowerDownTimeout = 5000; break;
                    case 6: PowerDownTimeout = 10000; break;
                    case 7: PowerDownTimeout = 15000; break;
                    default: break;
                }
            }
        }

        // ucRalvitraInterface Compatibility
        public ushort sampleTime { get => SampleTime; set => SampleTime = value; }
        /// <summary>
        /// Each accessor forwards to a static field, so writing through any instance changes the
        /// value for every instance and for static readers.
        /// </summary>
        public double pulseBase { get => PulseBase; set => PulseBase = value; }
        public int noOfGeophones { get => NoOfGeophones; set => NoOfGeophones = value; }
        public double radialOffsetD1 { get => RadialOffsetD1; set => RadialOffsetD1 = value; }
        public double radialOffsetD2 { get => RadialOffsetD2; set => RadialOffsetD2 = value; }
        public double radialOffsetD3 { get => RadialOffsetD3; set => RadialOffsetD3 = value; }
        public double loadPlateRadius { get => LoadPlateRadius; set => LoadPlateRadius = value; }
        public double poissonsRatio { get => PoissonsRatio; set => PoissonsRatio = value; }
        public double stressDistribution { get => StressDistribution; set => StressDistribution = value; }
        public string lastConnectedSN { get => LastConnectedSN; set => LastConnectedSN = value; }
        public bool customaryUsUnits { get => CustomaryUsUnits; set => CustomaryUsUnits = value; }
        public bool connectAtStartUp { get => ConnectAtStartUp; set => ConnectAtStartUp = value; }
        public string comName { get => ComName; set => ComName = value; }
        public double powerDownTimeout { get => PowerDownTimeout; set => PowerDownTimeout = value; }
        public byte preTrigTime { get => PreTrigTime; set => PreTrigTime = value; }
        public double trigLevel { get => TrigLevel; set => TrigLevel = value; }
        public string filePath { get => FilePath; set => FilePath = value; }
        public string lastFileUsed { get => LastFileUsed; set => LastFileUsed = value; }
        public uint lastConnectedDrops { get => LastConnectedDrops; set => LastConnectedDrops = value; }
        public double[] PlateDiameterValues { get => plateDiameterValues; set => plateDiameterValues = value; }
        public string gpsPort { get => GpsPort; set => GpsPort = value; }
        public string gpsBaurate { get => GpsBaurate; set => GpsBaurate = value; }
        public int gpsFormat { get => GpsFormat; set => GpsFormat = value; }

        public static void Load()
        {
        }    

        public static void Save()
        {
        }
    }    
}
