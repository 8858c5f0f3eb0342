/*
 * Keeps filter parameters in static fields shared by the whole process and derives numbers from
 * them. Decrypt unpacks a string of up to eight characters into two floats. CreateFilterCoef turns
 * GeoResFreq and GeoDamping into three forward and three reverse coefficients, written into the
 * existing static arrays. FileFormat is an instance view whose properties read and write those
 * same statics, so every FileFormat object sees the same values. GeoResFreq and GeoDamping have to
 * be set before CreateFilterCoef is called.
 */
namespace Ralvitra.Model.Hardware.Implementation
{
    using System;

    public class FilterCalculation
    {
        public class FileFormat
        {
            public string FileVersion
            {
                get => FilterCalculation.FileVersion;
                set => FilterCalculation.FileVersion = value;
            }
            public string serialNumber
            {
                get => FilterCalculation.SerialNumber;
                set => FilterCalculation.SerialNumber = value;
            }
            public double Gain
            {
                get => FilterCalculation.Gain;
                set => FilterCalculation.Gain = value;
            }
            public string CalibrationCode
            {
                get => FilterCalculation.CalibrationCode;
                set => FilterCalculation.CalibrationCode = value;
            }
        }

        // Lagra diverse parametrar från fil...
        private static string _fileVersion = "1.00";
        public static string FileVersion
        {
            get => _fileVersion;
            set => _fileVersion = value;
        }

        private static string _serialNumber = "";
        public static string SerialNumber
        {
            get => _serialNumber;
            set => _serialNumber = value;
        }

        private static double _gain = 0;
        public static double Gain
        {
            get => _gain;
            set => _gain = value;
        }

        private static string _calibrationCode = "";
        public static string CalibrationCode
        {
            get => _calibrationCode;
            set => _calibrationCode = value;
        }

        private static double _GeoDamping = 0;
        public static double GeoDamping
        {
            get => _GeoDamping;
            set => _GeoDamping = value;
        }

        private static double _GeoResFreq = 0;
        public static double GeoResFreq
        {
            get => _GeoResFreq;
            set => _GeoResFreq = value;
        }

        /// <summary>
        /// The arrays are replaced only through the setters; CreateFilterCoef writes into whatever
        /// arrays are current.
        /// </summary>
        private static double[] _GeoReverseCoefLocal = new double[3];

        public static double[] GeoReverseCoefLocal
        {
            get => _GeoReverseCoefLocal;
            set => _GeoReverseCoefLocal = value;
        }

        private static double[] _GeoForwardCoefLocal = new double[3];

        public static double[] GeoForwardCoefLocal
        {
            get => _GeoForwardCoefLocal;
            set => _GeoForwardCoefLocal = value;
        }

        /// <summary>
        /// Every two characters build one byte. The even one contributes bits 1–4 shifted into the
        /// high nibble, and the odd one bits 1–4 shifted into the low nibble. Example: 'F' (0x46)
        /// &amp; 0x1E = 0x06, shifted left by 3 gives 0x30; 'C' (0x43) &amp; 0x1E = 0x02, shifted
        /// right by 1 gives 0x01; the byte is 0x31. More than eight characters overflows the
        /// four-byte array and throws, and shorter input leaves trailing bytes zero.
        /// </summary>
        public static float[] Decrypt(string encryptedString)
        {
            var toBeDecrypredArray = new byte[4];

            for (var i = 0; i < encryptedString.Length; i++)
            {
                // The first byte of the char's two-byte encoding, which is the low byte on
                // little-endian machines.
                var currentByte = BitConverter.GetBytes(encryptedString[i])[0];
                currentByte &= 0x1E;
                if (i % 2 == 0)
                {
                    currentByte <<= 3;
                }
                else
                {
                    currentByte >>= 1;
                }
                toBeDecrypredArray[i / 2] += currentByte;

            }

            // "Amplitude", "OneMagnitudeFreqAmp" och CrcValues är Little-Endian och vända om innan decryptering
            // (ej möjligt med encryptering innan decryptering)
            if ( BitConverter.IsLittleEndian )
            {
                // The swaps make each pair read big-endian: the first decoded byte becomes the
                // high byte of each Int16.
                byte tempByte = toBeDecrypredArray[0];
                toBeDecrypredArray[0] = toBeDecrypredArray[1];
                toBeDecrypredArray[1] = tempByte;
                tempByte = toBeDecrypredArray[2];
                toBeDecrypredArray[2] = toBeDecrypredArray[3];
                toBeDecrypredArray[3] = tempByte;
            }

            var xAmp = BitConverter.ToInt16(toBeDecrypredArray, 0);
            var oneMagnitudeFreqAmp = BitConverter.ToInt16(toBeDecrypredArray, 2);           // Fs -> freq  0-4095*3 mV   /    (828 * 8,273) Same as one magnitude amplitude

            float freqResHz = 0;

            // Values of 1 or less, including negatives, give a frequency of 0, and both outputs
            // stay 0.
            if (oneMagnitudeFreqAmp > 1)
            {
                freqResHz = Convert.ToSingle(Math.Sqrt(oneMagnitudeFreqAmp / 1.3422));
            }

            

            var decryptedFilterParameter = new float[2];
            decryptedFilterParameter[0] = Convert.ToSingle(freqResHz / (2 * Math.PI));        // Fs = 828    / (2 * PI) 

            decryptedFilterParameter[1] = 0;
            if (freqResHz > 0)
            {
                // Example: oneMagnitudeFreqAmp 1342 gives √(1342 / 1.3422) ≈ 31.62, so element 0 ≈
                // 5.033. With xAmp 1000, element 1 = 1000 / (31.62 × 104.857) ≈ 0.302.
                decryptedFilterParameter[1] = Convert.ToSingle(xAmp / (freqResHz * 104.857));   //  Cd = Amplitude  /  (Fs * 104,857 = (8000 / 2 / (2 * PI))     )
            }

            return decryptedFilterParameter;
        }

        /// <summary>
        /// Computes v = cot(π·f/4000) and divides each forward term by v². Example: GeoResFreq 10
        /// and GeoDamping 0.7 give v ≈ 127.32 and v² ≈ 16210.8, so forward ≈ 1.01106, −1.99988,
        /// 0.98907. A GeoResFreq of 0 makes v infinite and the coefficients NaN, yet the method
        /// still returns true. The catch covers cases such as a null or shorter array assigned
        /// through a setter.
        /// </summary>
        public static bool CreateFilterCoef()
        {
            double fSample = 4000;     /* in HERTZ */


            try
            {
                var v = 1 / Math.Tan(Math.PI * _GeoResFreq / fSample);
                var c = Math.Pow(v, 2);
                _GeoForwardCoefLocal[0] = (1 + 2 * _GeoDamping * v + Math.Pow(v, 2) ) / c; 
                _GeoForwardCoefLocal[1] = (2 - 2 * Math.Pow(v, 2) ) / c;                    
                _GeoForwardCoefLocal[2] = (1 - 2 * _GeoDamping * v + Math.Pow(v, 2) ) / c;  
                
                _GeoReverseCoefLocal[0] = 1;
                _GeoReverseCoefLocal[1] = -2;
                _GeoReverseCoefLocal[2] = 1;

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
