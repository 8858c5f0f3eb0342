/*
 * Converts a set of calibration values to and from one fixed-layout byte payload of 416 bytes.
 * GetCalibrationPayload writes six space-padded UTF-8 text fields (160 bytes), then 32 doubles of
 * 8 bytes each. GetCalibration reads the same offsets back, so the two methods must change
 * together. Doubles use BitConverter's machine byte order on both sides, so the round trip holds
 * between machines of the same endianness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ralvitra.Services.DeviceBluetoothLe.Device
{
    public class Calibration
    {
        /// <summary>
        /// Date and initials default to empty strings, so they pad to all spaces when unset. The
        /// four serial numbers have no default and must be assigned before GetCalibrationPayload,
        /// because calling PadRight on null throws.
        /// </summary>
        public string CalibrationDate { get; set; } = "";
        public string Initials { get; set; } = "";
        public string LoadCellSerialNumber { get; set; }
        public string GeophoneOneSerialNumber { get; set; }
        public string GeophoneTwoSerialNumber { get; set; }
        public string GeophoneThreeSerialNumber { get; set; }
        public double ForceOffset;
        public double ForceSlope;
        /// <summary>
        /// The two 3×3 matrices are written and read row by row, so element [r,c] sits at its block
        /// start plus (3r+c)×8 bytes.
        /// </summary>
        public double[,] Grc = new double[3, 3];
        public double[,] Gfc = new double[3, 3];
        /// <summary>
        /// Each of these four arrays holds three values, written in index order as consecutive
        /// 24-byte blocks after Gfc.
        /// </summary>
        public double[] GeoOffset = new double[3];
        public double[] GeoSlope = new double[3];
        public double[] GeoDamping = new double[3];
        public double[] GeoResonanceFrequency = new double[3];

        /// <summary>
        /// Builds the payload by appending fields in a fixed order. Offsets come only from that
        /// order and the field widths and are not stored, so inserting or reordering a field moves
        /// every later offset that GetCalibration reads.
        /// </summary>
        public byte[] GetCalibrationPayload()
        {
            var buffer = new List<byte>();
            // PadRight only adds spaces and never truncates. Each text field has its stated byte
            // width only when the string is at most that many characters and encodes to one byte
            // per character; anything longer shifts all later fields.
            buffer.AddRange(Encoding.UTF8.GetBytes(CalibrationDate.PadRight(16)));
            buffer.AddRange(Encoding.UTF8.GetBytes(Initials.PadRight(16)));
            buffer.AddRange(Encoding.UTF8.GetBytes(LoadCellSerialNumber.PadRight(32)));
            buffer.AddRange(Encoding.UTF8.GetBytes(GeophoneOneSerialNumber.PadRight(32)));
            buffer.AddRange(Encoding.UTF8.GetBytes(GeophoneTwoSerialNumber.PadRight(32)));
            buffer.AddRange(Encoding.UTF8.GetBytes(GeophoneThreeSerialNumber.PadRight(32)));
            // From here on each double adds exactly 8 bytes, starting at offset 160 (16 + 16 +
            // 4×32).
            buffer.AddRange(BitConverter.GetBytes(ForceOffset));
            buffer.AddRange(BitConverter.GetBytes(ForceSlope));
            // Grc fills offsets 176 to 247. For example, Grc[1,2] lands at 176 + (3×1+2)×8 = 216,
            // which matches what GetCalibration reads.
            buffer.AddRange(BitConverter.GetBytes(Grc[0, 0]));
            buffer.AddRange(BitConverter.GetBytes(Grc[0, 1]));
            buffer.AddRange(BitConverter.GetBytes(Grc[0, 2]));
            buffer.AddRange(BitConverter.GetBytes(Grc[1, 0]));
            buffer.AddRange(BitConverter.GetBytes(Grc[1, 1]));
            buffer.AddRange(BitConverter.GetBytes(Grc[1, 2]));
            buffer.AddRange(BitConverter.GetBytes(Grc[2, 0]));
            buffer.AddRange(BitConverter.GetBytes(Grc[2, 1]));
            buffer.AddRange(BitConverter.GetBytes(Grc[2, 2]));
            buffer.AddRange(BitConverter.GetBytes(Gfc[0, 0]));
            buffer.AddRange(BitConverter.GetBytes(Gfc[0, 1]));
            buffer.AddRange(BitConverter.GetBytes(Gfc[0, 2]));
            buffer.AddRange(BitConverter.GetBytes(Gfc[1, 0]));
            buffer.AddRange(BitConverter.GetBytes(Gfc[1, 1]));
            buffer.AddRange(BitConverter.GetBytes(Gfc[1, 2]));
            buffer.AddRange(BitConverter.GetBytes(Gfc[2, 0]));
            buffer.AddRange(BitConverter.GetBytes(Gfc[2, 1]));
            buffer.AddRange(BitConverter.GetBytes(Gfc[2, 2]));
            // GeoOffset starts at 320, GeoSlope at 344, GeoDamping at 368 and
            // GeoResonanceFrequency at 392, ending the payload at 416 bytes.
            buffer.AddRange(BitConverter.GetBytes(GeoOffset[0]));
            buffer.AddRange(BitConverter.GetBytes(GeoOffset[1]));
            buffer.AddRange(BitConverter.GetBytes(GeoOffset[2]));
            buffer.AddRange(BitConverter.GetBytes(GeoSlope[0]));
            buffer.AddRange(BitConverter.GetBytes(GeoSlope[1]));
            buffer.AddRange(BitConverter.GetBytes(GeoSlope[2]));
            buffer.AddRange(BitConverter.GetBytes(GeoDamping[0]));
            buffer.AddRange(BitConverter.GetBytes(GeoDamping[1]));
            buffer.AddRange(BitConverter.GetBytes(GeoDamping[2]));
            buffer.AddRange(BitConverter.GetBytes(GeoResonanceFrequency[0]));
            buffer.AddRange(BitConverter.GetBytes(GeoResonanceFrequency[1]));
            buffer.AddRange(BitConverter.GetBytes(GeoResonanceFrequency[2]));
            return buffer.ToArray();
        }
        public static Calibration GetCalibration(byte[] payload)
        {
            // Strings and the two force values are set in the initializer. The matrices and arrays
            // are filled afterward, into the instances the field initializers already created.
            var calibration = new Calibration
            {
                CalibrationDate = Encoding.UTF8.GetString(payload.Take(16).ToArray()),
                Initials = Encoding.UTF8.GetString(payload.Skip(16).Take(16).ToArray()),
                LoadCellSerialNumber = Encoding.UTF8.GetString(payload.Skip(32).Take(32).ToArray()),
                GeophoneOneSerialNumber = Encoding.UTF8.GetString(payload.Skip(64).Take(32).ToArray()),
                GeophoneTwoSerialNumber = Encoding.UTF8.GetString(payload.Skip(96).Take(32).ToArray()),
                GeophoneThreeSerialNumber = Encoding.UTF8.GetString(payload.Skip(128).Take(32).ToArray()),
                ForceOffset = BitConverter.ToDouble(payload.Skip(160).Take(8).ToArray(), 0),
                ForceSlope = BitConverter.ToDouble(payload.Skip(168).Take(8).ToArray(), 0)
            };
            calibration.Grc[0,0] = BitConverter.ToDouble(payload.Skip(176).Take(8).ToArray(), 0);
            calibration.Grc[0,1] = BitConverter.ToDouble(payload.Skip(184).Take(8).ToArray(), 0);
            calibration.Grc[0,2] = BitConverter.ToDouble(payload.Skip(192).Take(8).ToArray(), 0);
            calibration.Grc[1,0] = BitConverter.ToDouble(payload.Skip(200).Take(8).ToArray(), 0);
            calibration.Grc[1,1] = BitConverter.ToDouble(payload.Skip(208).Take(8).ToArray(), 0);
            calibration.Grc[1,2] = BitConverter.ToDouble(payload.Skip(216).Take(8).ToArray(), 0);
            calibration.Grc[2,0] = BitConverter.ToDouble(payload.Skip(224).Take(8).ToArray(), 0);
            calibration.Grc[2,1] = BitConverter.ToDouble(payload.Skip(232).Take(8).ToArray(), 0);
            calibration.Grc[2,2] = BitConverter.ToDouble(payload.Skip(240).Take(8).ToArray(), 0);
            calibration.Gfc[0,0] = BitConverter.ToDouble(payload.Skip(248).Take(8).ToArray(), 0);
            calibration.Gfc[0,1] = BitConverter.ToDouble(payload.Skip(256).Take(8).ToArray(), 0);
            calibration.Gfc[0,2] = BitConverter.ToDouble(payload.Skip(264).Take(8).ToArray(), 0);
            calibration.Gfc[1,0] = BitConverter.ToDouble(payload.Skip(272).Take(8).ToArray(), 0);
            calibration.Gfc[1,1] = BitConverter.ToDouble(payload.Skip(280).Take(8).ToArray(), 0);
            calibration.Gfc[1,2] = BitConverter.ToDouble(payload.Skip(288).Take(8).ToArray(), 0);
            calibration.Gfc[2,0] = BitConverter.ToDouble(payload.Skip(296).Take(8).ToArray(), 0);
            calibration.Gfc[2,1] = BitConverter.ToDouble(payload.Skip(304).Take(8).ToArray(), 0);
            calibration.Gfc[2,2] = BitConverter.ToDouble(payload.Skip(312).Take(8).ToArray(), 0);
            // Reads the four three-value arrays from offsets 320 to 415, the last block of the
            // payload.
            calibration.GeoOffset[0] = BitConverter.ToDouble(payload.Skip(320).Take(8).ToArray(), 0);
            calibration.GeoOffset[1] = BitConverter.ToDouble(payload.Skip(328).Take(8).ToArray(), 0);
            calibration.GeoOffset[2] = BitConverter.ToDouble(payload.Skip(336).Take(8).ToArray(), 0);
            calibration.GeoSlope[0] = BitConverter.ToDouble(payload.Skip(344).Take(8).ToArray(), 0);
            calibration.GeoSlope[1] = BitConverter.ToDouble(payload.Skip(352).Take(8).ToArray(), 0);
            calibration.GeoSlope[2] = BitConverter.ToDouble(payload.Skip(360).Take(8).ToArray(), 0);
            calibration.GeoDamping[0] = BitConverter.ToDouble(payload.Skip(368).Take(8).ToArray(), 0);
            calibration.GeoDamping[1] = BitConverter.ToDouble(payload.Skip(376).Take(8).ToArray(), 0);
            calibration.GeoDamping[2] = BitConverter.ToDouble(payload.Skip(384).Take(8).ToArray(), 0);
            calibration.GeoResonanceFrequency[0] = BitConverter.ToDouble(payload.Skip(392).Take(8).ToArray(), 0);
            calibration.GeoResonanceFrequency[1] = BitConverter.ToDouble(payload.Skip(400).Take(8).ToArray(), 0);
            calibration.GeoResonanceFrequency[2] = BitConverter.ToDouble(payload.Skip(408).Take(8).ToArray(), 0);
            return calibration;
        }
    }
}
