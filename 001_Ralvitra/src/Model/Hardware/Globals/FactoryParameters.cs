/*
 * Packs the sample frequency (2 bytes at 0) and a 22-byte serial number (at 2) into a reused
 * 24-byte buffer. The setter reads back only the serial number, leaving SampleFrequency unchanged.
 */
using System;
namespace Ralvitra.Model.Hardware.Globals
{
    public class FactoryParameters
    {
        public short SampleFrequency = 4000;
        public byte[] SerialNumber = new byte[22];

        private byte[] FPA = new byte[24];

        public byte[] Serialized
        {
            get
            {
                BitConverter.GetBytes(SampleFrequency).CopyTo(FPA, 0);
                SerialNumber.CopyTo(FPA, 2);

                return FPA;
            }
            set
            {
                Array.Copy(value, 2, SerialNumber, 0, SerialNumber.Length);
            }
        }
    }
}
