/*
 * Stored per-system device settings with defaults; SampleTime is clamped to PreTrigTime + 1
 * through 80 and NoOfGeophones to 1 through 3.
 */
using SQLite;

namespace Ralvitra.Model.Settings
{
	public class UserDeviceSettings : Prism.Mvvm.BindableBase
	{
        [PrimaryKey, AutoIncrement]
        public int UserDeviceSettingsId { get; set; }
        [Indexed]
        public int AppSystemId { get; set; }

        public double LoadPlateDiameter { get; set; } = 300;
		public double PulseBase { get; set; } = 2;
        

        private int sampleTime = 60;
		public int SampleTime
		{
			get { return sampleTime; }
			set
			{
                // Out-of-range input is stored first and then replaced by the limit, so two change
                // events fire and a bound control is reset even when the limit was already stored;
                // a single SetProperty(80) on a stored 80 would raise nothing. The floor reads
                // PreTrigTime at set time: with PreTrigTime 5, input 3 stores 6, and a later
                // PreTrigTime change does not re-clamp.
                if (value < PreTrigTime + 1)
                {
                    SetProperty(ref sampleTime, value);
                    SetProperty(ref sampleTime, PreTrigTime + 1);
                }
                else if (value > 80)
                {
                    SetProperty(ref sampleTime, value);
                    SetProperty(ref sampleTime, 80);
                }
                else
                {
                    SetProperty(ref sampleTime, value);
                }
			}
		}

		private int numberOfGeo = 1;
		public int NoOfGeophones
		{
			get { return numberOfGeo; }
			set
			{
				// Same two-step clamp, so e.g. 0 becomes 1 and 5 becomes 3.
				if (value < 1)
				{
					SetProperty(ref numberOfGeo, value);
					SetProperty(ref numberOfGeo, 1);

				}
				else if (value > 3)
				{
					SetProperty(ref numberOfGeo, value);
					SetProperty(ref numberOfGeo, 3);
				}
				else
				{
					SetProperty(ref numberOfGeo, value);
				}
			}
		}

		public double RadialOffsetD1 { get; set; }
		public double RadialOffsetD2 { get; set; } = 30;
		public double RadialOffsetD3 { get; set; } = 60;
		public double PoissonsRatio { get; set; } = 0.35;
		public double StressDistribution { get; set; } = 2.0;    
    
		public int DelayBetweenDrops { get; set; } = 1600;
		public byte PreTrigTime { get; set; } = 5;
		public double TrigLevel { get; set; } = 0.9;   
    
	}
}
