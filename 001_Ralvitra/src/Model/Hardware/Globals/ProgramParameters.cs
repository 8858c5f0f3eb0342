/*
 * Packs the update date (8 bytes at 0), the drop count (4 bytes at 8) and the maximum and minimum
 * temperatures (2 bytes each at 12 and 14) into a reused 16-byte buffer. The setter reads the same
 * offsets back.
 */
using System;
namespace Ralvitra.Model.Hardware.Globals
{
    public class ProgramParameters
    {
        public double UpdateDate;
        public uint DropCount;
        public short TempMax;
        public short TempMin;

        private byte[] PPA = new byte[16];

        public byte[] Serialized
        {
            get
            {
                BitConverter.GetBytes(UpdateDate).CopyTo(PPA, 0);
                BitConverter.GetBytes(DropCount).CopyTo(PPA, 8);
                BitConverter.GetBytes(TempMax).CopyTo(PPA, 12);
                BitConverter.GetBytes(TempMin).CopyTo(PPA, 14);

                return PPA;
            }
            set
            {
                UpdateDate = BitConverter.ToDouble(value, 0);
                DropCount = BitConverter.ToUInt32(value, 8);
                TempMax = BitConverter.ToInt16(value, 12);
                TempMin = BitConverter.ToInt16(value, 14);
            }
        }
    }
}
