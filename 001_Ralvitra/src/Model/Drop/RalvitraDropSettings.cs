/*
 * Persisted acquisition settings with defaults, plus change notification for the geophone count,
 * which is clamped to 1 through 3.
 */
using Prism.Mvvm;
using SQLite;

namespace Ralvitra.Model.Drop
{
    public class RalvitraDropSettings : BindableBase
    {
        [PrimaryKey, AutoIncrement]
        public int RalvitraDropSettingsId { get; set; }
        [Indexed]
        public int DropId { get; set; }
        public int SampleTime { get; set; } = 60;
        public double PulseBase { get; set; } = 2;
        private int numberOfGeo = 1;
        public int NoOfGeophones 
        {
            get => numberOfGeo;
            // An out-of-range value is stored first and then replaced by the clamped one, so two
            // notifications fire: setting 5 stores 5, then 3. SetProperty notifies only on a
            // change, so this makes a bound view re-read the value even when it was already 3.
            set { if (value < 1) { SetProperty(ref numberOfGeo, value); SetProperty(ref numberOfGeo, 1); return; } 
                    else if (value > 3) { SetProperty(ref numberOfGeo, value); SetProperty(ref numberOfGeo, 3); return; }
                    else SetProperty(ref numberOfGeo, value); } 
        }
        public double RadialOffsetD1 { get; set; } = 0;
        public double RadialOffsetD2 { get; set; } = 30;
        public double RadialOffsetD3 { get; set; } = 60;
        public double LoadPlateRadius { get; set; } = 150;
        public double PoissonsRatio { get; set; } = 0.35;
        public double StressDistribution { get; set; } = 2;
        public int DelayBetweenDrops { get; set; } = 1600;
        public byte PreTrigTime { get; set; } = 5;
        public double TrigLevel { get; set; } = 0.9;
    }
}
