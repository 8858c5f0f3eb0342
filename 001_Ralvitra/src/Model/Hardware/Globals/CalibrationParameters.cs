/*
 * Holds calibration constants and converts them to and from a fixed 296-byte block. The Serialized
 * getter writes every field into a private buffer at fixed offsets with BitConverter, and the
 * setter reads the same offsets back. Both sides must agree on the layout and on byte order, which
 * is that of the running machine.
 */
using System;
namespace Ralvitra.Model.Hardware.Globals
{
    public class CalibrationParameters
    {
        public byte[] Initials = new byte[16];
        public double CalibrationDate;
        public double ForceOffset;
        public double ForceSlope;
        public double[,] GeoReverseCoef = new double[3, 3];
        public double[,] GeoForwardCoef = new double[3, 3];
        public double[] GeoOffset = new double[3];
        public double[] GeoSlope = new double[3];
        public double[] GeoLowFreq = new double[3];        //Number 1, 2 and 3
        public double[] GeoHighFreq = new double[3];
        public double TempOffset;
        public double TempSlope;

        /// <summary>
        /// Every read of Serialized reuses this buffer, so the array returned by one read is the
        /// same instance the next read overwrites; copy it if it must be kept.
        /// </summary>
        private byte[] CPA = new byte[296];

        public byte[] Serialized
        {
            get
            {
                // The layout puts the date at 0 to 7, Initials at 8 to 23, and force offset and
                // slope at 24 and 32. The two 3x3 tables start at 40 and 112, the four geophone
                // arrays at 184, 208, 232 and 256, then temperature offset and slope at 280 and
                // 288, ending at byte 295.
                BitConverter.GetBytes(CalibrationDate).CopyTo(CPA, 0);
                Initials.CopyTo(CPA, 8);

                BitConverter.GetBytes(ForceOffset).CopyTo(CPA, 24);
                BitConverter.GetBytes(ForceSlope).CopyTo(CPA, 32);

                // Written row by row: element [i, j] lands at 40 + 8 * (3 * i + j), so [2, 2]
                // fills 104 to 111, just before the forward table at 112.
                for (int i = 0, index = 40; i < 3; i++)
                    for (int j = 0; j < 3; j++, index += 8)
                        BitConverter.GetBytes(GeoReverseCoef[i, j]).CopyTo(CPA, index);

                for (int i = 0, index = 112; i < 3; i++)
                    for (int j = 0; j < 3; j++, index += 8)
                        BitConverter.GetBytes(GeoForwardCoef[i, j]).CopyTo(CPA, index);

                // Each array has a 24-byte slot, so these arrays must keep length 3, and Initials
                // length 16, to stay within their slots.
                for (int i = 0, index = 184; i < GeoOffset.Length; i++, index += 8)
                    BitConverter.GetBytes(GeoOffset[i]).CopyTo(CPA, index);
                for (int i = 0, index = 208; i < GeoSlope.Length; i++, index += 8)
                    BitConverter.GetBytes(GeoSlope[i]).CopyTo(CPA, index);
                for (int i = 0, index = 232; i < GeoLowFreq.Length; i++, index += 8)
                    BitConverter.GetBytes(GeoLowFreq[i]).CopyTo(CPA, index);
                for (int i = 0, index = 256; i < GeoHighFreq.Length; i++, index += 8)
                    BitConverter.GetBytes(GeoHighFreq[i]).CopyTo(CPA, index);

                BitConverter.GetBytes(TempOffset).CopyTo(CPA, 280);
                BitConverter.GetBytes(TempSlope).CopyTo(CPA, 288);

                return CPA;
            }
            set
            {
                // value must hold at least 296 bytes; otherwise a read throws partway through,
                // leaving the fields read before it already changed.
                CalibrationDate = BitConverter.ToDouble(value, 0);
                Array.Copy(value, 8, Initials, 0, Initials.Length);

                ForceOffset = BitConverter.ToDouble(value, 24);
                ForceSlope = BitConverter.ToDouble(value, 32);

                for (int i = 0, index = 40; i < 3; i++)
                    for (int j = 0; j < 3; j++, index += 8)
                        GeoReverseCoef[i, j] = BitConverter.ToDouble(value, index);

                for (int i = 0, index = 112; i < 3; i++)
                    for (int j = 0; j < 3; j++, index += 8)
                        GeoForwardCoef[i, j] = BitConverter.ToDouble(value, index);

                for (int i = 0; i < GeoOffset.Length; i++)
                    GeoOffset[i] = BitConverter.ToDouble(value, 184 + 8 * i);
                for (int i = 0; i < GeoSlope.Length; i++)
                    GeoSlope[i] = BitConverter.ToDouble(value, 208 + 8 * i);
                for (int i = 0; i < GeoLowFreq.Length; i++)
                    GeoLowFreq[i] = BitConverter.ToDouble(value, 232 + 8 * i);
                for (int i = 0; i < GeoHighFreq.Length; i++)
                    GeoHighFreq[i] = BitConverter.ToDouble(value, 256 + 8 * i);

                TempOffset = BitConverter.ToDouble(value, 280);
                TempSlope = BitConverter.ToDouble(value, 288);
            }
        }
    }
}
