using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Services.DeviceBluetoothLe.Calibration;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Xunit;

namespace Ralvitra.Tests
{
    public class DeviceProtocolTests
    {
        /// <summary>
        /// A compressed frame built with the codes of BleServiceUtils' trees decodes back to the
        /// samples: each row is a load cell major and minor delta, then a geophone major and
        /// minor delta for each of the three geophones.
        /// </summary>
        [Fact]
        public void CompressedFrameDecodesToTheEncodedSamples()
        {
            var rows = new[] { (lc: (10, 1), geo: (0, -1)), (lc: (-20, -3), geo: (10, 1)), (lc: (0, 0), geo: (-10, 0)) };
            var bits = new List<bool>();
            foreach (var (lc, geo) in rows)
            {
                bits.AddRange(BleServiceUtils.LoadCellMajorTree.Codes[lc.Item1]);
                bits.AddRange(BleServiceUtils.LoadCellMinorTree.Codes[lc.Item2]);
                for (var g = 0; g < 3; g++)
                {
                    bits.AddRange(BleServiceUtils.GeophoneMajorTree.Codes[geo.Item1]);
                    bits.AddRange(BleServiceUtils.GeophoneMinorTree.Codes[geo.Item2]);
                }
            }
            var stream = new byte[(bits.Count + 7) / 8];
            new BitArray(bits.ToArray()).CopyTo(stream, 0);

            // Header with the compression marker, then shunted 3000, unshunted 1000 and the start
            // values 5, 6 and 7 of the geophones, the bit stream, and a 13-byte trailer.
            var frame = new byte[] { 1, 1, 0, 0, 0, 1, 0x30, 0x11, 0x0B, 0xB8, 0x03, 0xE8, 0, 5, 0, 6, 0, 7 }
                .Concat(stream).Concat(System.Text.Encoding.ASCII.GetBytes("AACK DATA OK\n")).ToArray();

            var m = CalibrationCalculation.ExtractMeasurment(frame);

            Assert.Equal(3000, m.ShuntedRefValue);
            Assert.Equal(1000, m.UnshuntedRefValue);
            Assert.Equal(new double[] { 1011, 988, 988 }, m.LoadCellSignal.Samples.Take(3));
            Assert.Equal(new double[] { 4, 15, 5 }, m.GeophoneOneSignal.Samples.Take(3));
            Assert.Equal(new double[] { 6, 17, 7 }, m.GeophoneThreeSignal.Samples.Take(3));
        }
    }
}
