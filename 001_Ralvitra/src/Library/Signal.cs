/*
 * A uniformly sampled signal: an array of samples plus the spacing between them, with static
 * helpers for slicing, shifting, shaping, mirroring, serialising and arithmetic. Most operators
 * and Shift work on a Copy and leave their source untouched. ShapeSignal, however, changes the
 * array it is given, and the constructor stores the caller's array rather than copying it.
 * ToXDataYData and ToSignalXy turn the implicit time axis into explicit X values, each one the
 * sample index times SampleInterval.
 */
using Ralvitra.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralvitra.Library
{
    public class Signal
    {
        public double[] Samples { get; set; }
        /// <summary>
        /// This is the spacing between samples in X units. GetLength and ToXDataYData multiply it
        /// by sample counts and indexes.
        /// </summary>
        public double SampleInterval { get; set; }

        public Signal(double[] samples, double sampleInterval)
        {
            Samples = samples;
            SampleInterval = sampleInterval;
        }

        public static Signal[] CopyArray(Signal[] array)
        {
            Signal[] array1 = new Signal[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                // Each element is copied through Copy, so the new array shares no sample arrays
                // with the old one.
                array1[i] = array[i].Copy();
            }
            return array1;
        }

        public static Signal GetSlice(Signal source, int startindex, int length)
        {
            return new Signal(GetSlice(source.Samples, startindex, length), source.SampleInterval);
        }

        public static Signal GetSlice(Signal source, int startindex)
        {
            return new Signal(GetSlice(source.Samples, startindex), source.SampleInterval);
        }

        public static double[] GetSlice(double[] source, int startindex)
        {
            int length = source.Length - startindex;
            return GetSlice(source, startindex, length);
        }

        public static double[] GetSlice(double[] source, int startindex, int length)
        {
            // The length is clipped to what remains after startindex. Asking for 10 samples from
            // index 7 of a 12-sample array returns 5.
            length = Math.Min(length, source.Length - startindex);
            double[] subSgn = new double[length];
            for (int k = 0; k < subSgn.Length; k++)
            {
                subSgn[k] = source[k + startindex];
            }
            return subSgn;
        }

        public static Signal FromFirstOrderTaylorPolynomium(FirstOrderTaylorPolynomium<double> polynomium, double a, double b, double xstep)
        {
            List<double> list = new List<double>();
            // X runs from a up to b, inclusive, in steps of xstep. Only the polynomial values are
            // kept, with xstep as the sample interval. For example, a=0, b=1 and xstep=0.25 give
            // five samples.
            for (double i = a; i <= b; i += xstep)
            {
                list.Add(polynomium.Intercept + i * polynomium.Slope);
            }
            return new Signal(list.ToArray(), xstep);
        }

        public static Signal[] ToSignalArray(double[][] array, double sampleInterval)
        {
            List<Signal> list = new List<Signal>(array.Length);
            for (int i = 0; i < array.Length; i++)
            {
                Signal s = new Signal(array[i], sampleInterval);
                list.Add(s);
            }
            return list.ToArray();
        }

        public static Signal Shift(Signal signal, int indexshift)
        {
            Signal signal1 = signal.Copy();
            double[] nsamples = new double[signal1.Samples.Length];
            // Sample i takes the value at index i+indexshift, so a positive shift moves the
            // content toward the start. Indexes off either end repeat the first or the last
            // sample. Samples [1,2,3] shifted by 1 give [2,3,3].
            for (int i = 0; i < nsamples.Length; i++)
            {
                double v;
                int index = i + indexshift;
                if (index < 0)
                {
                    v = signal1.Samples[0];
                }
                else if (index > signal1.Samples.Length - 1)
                {
                    v = signal1.Samples[signal1.Samples.Length - 1];
                }
                else
                {
                    v = signal1.Samples[index];
                }
                nsamples[i] = v;
            }
            signal1.Samples = nsamples;
            return signal1;
        }

        public static double[] CreateLinearShapingArray(int numberOfSamples, double startValue, double endValue)
        {
            List<double> array = new List<double>();
            // The step is (end-start)/n, so endValue itself is never reached. Four samples from 0
            // to 1 give 0, 0.25, 0.5 and 0.75.
            double sampleInterval = (endValue - startValue) / Convert.ToDouble(numberOfSamples);
            for (int k = 0; k < numberOfSamples; k++)
            {
                array.Add(startValue + (sampleInterval * k));
            }
            return array.ToArray();
        }

        public static double[] ShapeSignal(double[] input, double[] shape)
        {
            // Only the overlapping part is scaled, in place. Any samples beyond the shape's length
            // keep their values, and the same array is returned.
            int minLen = Math.Min(input.Length, shape.Length);
            for (int i = 0; i < minLen; i++)
            {
                input[i] *= shape[i];
            }
            return input;
        }

        public static double[] PointMirrorSignal(double[] input, int samplesToMirror)
        {
            // The count is capped at Length-1 so that the mirrored indexes stay inside the array.
            samplesToMirror = Math.Min(input.Length - 1, samplesToMirror);
            List<double> signalWithMirroredPart = new List<double>();
            double[] shifted = (double[])input.Clone();
            // The copy is moved so that it starts at zero, and the mirror is taken relative to the
            // first sample.
            double startValue = shifted[0];
            for (int i = 0; i < shifted.Length; i++)
            {
                shifted[i] -= startValue;
            }
            // The mirrored part is built in reverse order and negated, then the unchanged input is
            // appended after it. For input [5,6,8] and 2 samples, the shifted copy is [0,1,3] and
            // the result is [-3,-1,5,6,8].
            for (int i = samplesToMirror; i > 0; i--)
            {
                signalWithMirroredPart.Add(-shifted[i]);
            }
            signalWithMirroredPart.AddRange(input);
            return signalWithMirroredPart.ToArray();
        }

        public static string ToCharStream(Signal signal)
        {
            string returnSignal = string.Empty;
            foreach (double d in signal.Samples)
            {
                // Each sample is narrowed to a 4-byte float, and each byte is written as three
                // decimal digits, so every sample adds 12 characters. The byte order follows
                // BitConverter on the running platform.
                byte[] bytes = BitConverter.GetBytes(Convert.ToSingle(d));
                foreach (byte b in bytes)
                {
                    returnSignal += b.ToString().PadLeft(3, '0');
                }
            }
            return returnSignal;
        }

        public static Signal operator +(Signal a, Signal b)
        {
            // Only the common length is added, and the result takes the interval of a.
            int comlen = a.Samples.Length < b.Samples.Length ? a.Samples.Length : b.Samples.Length;
            List<double> list = new List<double>();
            for (int i = 0; i < comlen; i++)
            {
                list.Add(a.Samples[i] + b.Samples[i]);
            }
            return new Signal(list.ToArray(), a.SampleInterval);
        }

        public static Signal operator +(Signal a, double c)
        {
            Signal signal = a.Copy();
            for (int i = 0; i < signal.Samples.Length; i++)
            {
                signal.Samples[i] += c;
            }
            return signal;
        }

        public static Signal operator -(Signal a, double c)
        {
            Signal signal = a.Copy();
            for (int i = 0; i < signal.Samples.Length; i++)
            {
                signal.Samples[i] -= c;
            }
            return signal;
        }

        public static Signal operator *(double c, Signal a)
        {
            Signal signal = a.Copy();
            for (int i = 0; i < signal.Samples.Length; i++)
            {
                signal.Samples[i] *= c;
            }
            return signal;
        }

        public static Signal operator *(Signal a, double c)
        {
            Signal signal = a.Copy();
            return c * signal;
        }

        public Signal Copy()
        {
            double[] ns = new double[this.Samples.Length];
            for (int i = 0; i < this.Samples.Length; i++)
            {
                ns[i] = this.Samples[i];
            }
            return new Signal(ns, this.SampleInterval);
        }

        public double[][] ToXDataYData()
        {
            double[][] returnArray = new double[][] { new double[Samples.Length], new double[Samples.Length] };
            for (int i = 0; i < Samples.Length; i++)
            {
                // The X value is the sample index times the interval, starting at 0.
                returnArray[0][i] = Convert.ToDouble(i) * SampleInterval;
                returnArray[1][i] = this.Samples[i];
            }
            return returnArray;
        }

        public short[] GetSamplesAsInt16()
        {
            short[] returnArray = new short[Samples.Length];
            for (int i = 0; i < returnArray.Length; i++)
            {
                // Convert.ToInt16 rounds to the nearest integer, sending halves to the even one,
                // and throws OverflowException outside the short range.
                returnArray[i] = Convert.ToInt16(Samples[i]);
            }
            return returnArray;
        }

        public double GetLength()
        {
            // This is the duration, count times interval: 100 samples at 0.01 give 1.0.
            return this.SampleInterval * this.Samples.Length;
        }

        public SignalXy ToSignalXy()
        {
            double[][] xy = this.ToXDataYData();
            return new SignalXy() { X = xy[0], Y = xy[1] };
        }
    }
}
