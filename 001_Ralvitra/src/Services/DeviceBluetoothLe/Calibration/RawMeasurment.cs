/*
 * Holds one calibration measurement as plain settable properties: the device payload bytes,
 * shunted and unshunted reference values, and four separate signals.
 */
namespace Ralvitra.Services.DeviceBluetoothLe.Calibration {
    public class RawMeasurment {
        public byte[] DevicePayload { get; set; }
        public double ShuntedRefValue { get; set; }
        public double UnshuntedRefValue { get; set; }
        public Library.Signal LoadCellSignal { get; set; }
        /// <summary>
        /// The three geophone signals sit in fixed numbered properties rather than a collection.
        /// </summary>
        public Library.Signal GeophoneOneSignal { get; set; }
        public Library.Signal GeophoneTwoSignal { get; set; }
        public Library.Signal GeophoneThreeSignal { get; set; }
    }
}
