/*
 * Curve analysis on sample arrays and Signal objects: peak search, rise start, slices around a
 * peak, smoothing, integration, differentiation and error measures. The peak searches start from
 * zero and take the first sample whose value, or magnitude when absolute is set, is strictly
 * larger. Ties therefore keep the earliest index, and a curve with nothing above zero reports
 * index 0. GetPeakInterval and GetRiseStartIndex chain GetPeak and GetPeakIndex. The signal
 * Compare builds on GetPeak and the array Compare.
 */
using System;
using System.Collections.Generic;
using Ralvitra.Library.Calculators;

namespace Ralvitra.Library.DataTypes
{
	public static class Curve
	{
		/// <summary>
		/// Peak index minus the index where the curve, walked back from the peak, first drops below
		/// 10% of the peak.
		/// </summary>
		public static int GetPeakInterval(double[] curve, bool absolute)
		{
			return GetPeakIndex(curve, absolute) - GetRiseStartIndex(curve, 10, absolute);
		}

		public static double StandardDeviation(double[] data)
		{
			var mean = MeanArray(data, 0, data.Length);
			var f = 0.0;
			for (int i = 0; i < data.Length; i++)
			{
				f += Math.Pow(data[i] - mean, 2);
			}

			f /= data.Length;
			f = Math.Sqrt(f);
			return f;
		}

		public static Signal MovingAverage(Signal input, int windowsize)
		{
			var newSamples = new double[input.Samples.Length];

			for (var i = 0; i < newSamples.Length; i++)
			{
				var counter = 0;
				var sum = 0.0;
				// The window runs from i - windowsize / 2, rounded by Convert.ToInt32, to
				// windowsize samples further, inclusive, clipped to the array. At i = 0 a
				// windowsize of 4 covers -2 .. 2, so only 3 samples are averaged.
				var startwindowindex = Convert.ToInt32(Convert.ToDouble(i) - Convert.ToDouble(windowsize) / 2.0);
				var endwindowindex = startwindowindex + windowsize;
				for (var k = startwindowindex; k <= endwindowindex; k++)
				{
					if (k >= 0 && k < input.Samples.Length)
					{
						sum += input.Samples[k];
						counter++;
					}
				}
				sum /= counter;
				newSamples[i] = sum;
			}

			return new Signal(newSamples, input.SampleInterval);
		}

		/// <summary>
		/// Scanning from the right, finds the first sample above limit, then the next sample
		/// further left that is below limit and more than indexSkip away. It returns the
		/// peak-magnitude index between the two. Index 0 is never checked, and 0 is returned if
		/// either is missing. {0, 0, 5, 6, 0} with limit 3 and indexSkip 1 gives 3 and 1, returning
		/// 3.
		/// </summary>
		public static int GetPeakIndexFromRight(double[] signal, int limit, int indexSkip, bool absolute)
		{
			int? higherIndex = null;
			int? smallerIndex = null;

			for (var i = signal.Length - 1; i > 0; i--)
			{
				if (!higherIndex.HasValue)
				{
					if (signal[i] > limit)
						higherIndex = i;
					continue;
				}

				if (signal[i] >= limit)
					continue;

				if (higherIndex.Value - i <= indexSkip)
					continue;

				smallerIndex = i;
				break;
			}

			if (!higherIndex.HasValue || !smallerIndex.HasValue)
				return 0;

			return GetPeakIndex(signal, smallerIndex.Value, higherIndex.Value, true);
		}

		public static int GetRiseStartIndex(double[] curve, double riseTimeStartRatioPeak, bool absolute)
		{
			// The threshold is riseTimeStartRatioPeak percent of the signed peak value, so peak 8
			// with ratio 10 gives 0.8. Walking left from the peak, the first index below it is
			// returned, compared by magnitude when absolute is set, or 0.
			var f = GetPeak(curve, absolute);
			f = f * (riseTimeStartRatioPeak / 100.0);
			var peakIndex = GetPeakIndex(curve, absolute);
			for (var i = peakIndex; i > 0; i--)
			{
				if (absolute)
				{
					if (Math.Abs(curve[i]) < Math.Abs(f))
					{
						return i;
					}
				}
				else
				{
					if (curve[i] < f)
					{
						return i;
					}
				}
			}

			return 0;
		}

		public static int GetPeakIndex(double[] curve, int i1, int i2, bool absolute)
		{
			var peak = 0d;
			var number = 0;
			// Bounds are inclusive; a range with no sample above zero returns 0.
			for (var i = i1; i <= i2; i++)
			{
				var a = curve[i];
				if (absolute)
				{
					a = Math.Abs(a);
				}

				if (a > peak)
				{
					number = i;
					peak = a;
				}
			}

			return number;
		}

		public static int GetPeakIndex(double[] curve, bool absolute)
		{
			var peak = 0d;
			var peakIndex = 0;
			for (var i = 0; i < curve.Length; i++)
			{
				var a = curve[i];
				if (absolute)
				{
					a = Math.Abs(a);
				}

				if (a > peak)
				{
					peakIndex = i;
					peak = a;
				}
			}

			return peakIndex;
		}

		public static double[] GetFirstOrderPolynomium(double x1, double y1, double x2, double y2)
		{
			var x1n = x1;
			var x2n = x2;
			var y1n = y1;
			var y2n = y2;
			if (x2 < x1)
			{
				x1n = x2;
				x2n = x1;
				y1n = y2;
				y2n = y1;
			}

			// Result is {intercept, slope}: (1, 3) and (3, 7) give slope 2 and intercept 1. Equal
			// x values divide by zero.
			var a = (y2n - y1n) / (x2n - x1n);
			var b = (-a) * x1n + y1n;

			return new[] { b, a };
		}

		public static double[] OrderArray(double[] data)
		{
			var sorted = new double[data.Length];
			Array.Copy(data, sorted, data.Length);
			Array.Sort(sorted);
			return sorted;
		}

		public static double MeanArray(double[] data, int start, int length)
		{
			var mean = 0.0;
			for (var i = start; i < start + length; i++)
			{
				mean += data[i];
			}

			mean /= length;
			return mean;
		}

		public static double MeanArray(double[] data)
		{
			return MeanArray(data, 0, data.Length);
		}

		public static double GetPeak(double[] curve, bool absolute)
		{
			var peak = 0d;
			var number = 0;
			for (var i = 0; i < curve.Length; i++)
			{
				var a = curve[i];
				if (absolute)
				{
					a = Math.Abs(a);
				}

				if (a > peak)
				{
					number = i;
					peak = a;
				}
			}

			// Returns the signed value at the peak-magnitude index, so {1, -5, 3} with absolute
			// gives -5; empty input throws.
			return curve[number];
		}

		/// <summary>
		/// Only the reversed search is handled; otherwise -1 is returned. A hit counts when a
		/// sample is within 0.00001 of value or when it and its right neighbour lie on opposite sides
		/// of value.
		/// </summary>
		public static int GetIndexOfNthCrossOver(double[] curve, double value, int n, bool reversed)
		{
			if (curve.Length == 0)
			{
				return -1;
			}

			if (reversed)
			{
				var z = 0;
				// Starting at Length - 2 keeps i + 1 in range, and index 0 is never tested. {0, 2,
				// 0, 2} with value 1 and n 2 crosses at i = 2, then at i = 1, which is returned.
				for (var i = curve.Length - 2; i > 0; i--)
				{
					if (Math.Abs(curve[i] - value) < 0.00001)
					{
						z = z + 1;
					}
					else
					{
						if ((curve[i] - value) * (curve[i + 1] - value) < 0)
						{
							z = z + 1;
						}
					}

					if (z == n)
					{
						return i;
					}
				}
			}

			return -1;
		}

		public static Signal GetSliceAroundPeak(Signal signal, int resultSamples, bool absolutePeak)
		{
			var peakIndex = GetPeakIndex(signal.Samples, absolutePeak);
			var ary = new double[resultSamples];
			// A peak at index 10 with 6 result samples gives start 7, which copies indices 7 ..
			// 12.
			var startIndex = peakIndex - resultSamples / 2;

			if (startIndex < 0)
				startIndex = 0;

			// Upper clamp lets the slice end on the last sample, and a result longer than the signal
			// gives a negative start.
			if (startIndex > signal.Samples.Length - resultSamples)
				startIndex = signal.Samples.Length - resultSamples;

			for (var i = 0; i < ary.Length; i++)
			{
				ary[i] = signal.Samples[startIndex + i];
			}

			return new Signal(ary, signal.SampleInterval);
		}

		public static double[] GetSliceAround(double[] samples, int sliceLength, int peakindex)
		{
			var result = new double[sliceLength];
			var arrayStart = peakindex - result.Length / 2;
			if (arrayStart < 0)
				arrayStart = 0;

			// The shifted start keeps the last sample in, for example 10 samples and a
			// slice of 4 start at 6.
			if (arrayStart + result.Length > samples.Length)
				arrayStart = samples.Length - result.Length;

			for (var i = 0; i < result.Length; i++)
			{
				result[i] = samples[i + arrayStart];
			}

			return result;
		}

		public static double GetMinimum(double[] curve)
		{
			var minimum = double.MaxValue;
			// NaN never compares below the running minimum, so it is passed over; empty input
			// returns double.MaxValue.
			for (var i = 0; i < curve.Length; i++)
			{
				var a = curve[i];
				if (a < minimum)
				{
					minimum = a;
				}
			}

			return minimum;
		}

		public static double[] Integrate(double[] curve, double dt)
		{
			var integrated = new double[curve.Length];
			// Running rectangle sum where every sample, the first included, adds curve[i] * dt:
			// {1, 2, 3} with dt 0.5 gives {0.5, 1.5, 3}.
			integrated[0] = curve[0] * dt;
			for (int i = 1; i < integrated.Length; i++)
			{
				integrated[i] = (curve[i] * dt) + integrated[i - 1];
			}

			return integrated;
		}

		public static double[] Differentiate(double[] curve, double dt)
		{
			return Differentiator.Differentiate(curve, dt);
		}

		public static Signal Integrate(Signal signal)
		{
			// SampleInterval is divided by 1000 here, while Differentiate(Signal) uses it
			// unscaled.
			return new Signal(Integrate(signal.Samples, signal.SampleInterval / 1000), signal.SampleInterval);
		}

		public static double GetDcComponent(double x0, double y0, double x1, double y1, double x2, double y2)
		{
			// Returns the constant c of y = c + a·x + b·x² through the three points, so (1, 3),
			// (2, 7), (4, 21) give 1. Scaling by d and e cancels the x² term, and f cancels the x
			// term.
			var d = Math.Pow(x0 / x1, 2);
			var e = Math.Pow(x0 / x2, 2);
			var f = (x0 - (x1 * d)) / (x0 - (x2 * e));
			var numerator = y0 - (y1 * d) - (f * (y0 - (y2 * e)));
			var denominator = 1 - d - (f * (1 - e));
			return numerator / denominator;
		}

		public static Signal Differentiate(Signal signal)
		{
			return new Signal(Differentiate(signal.Samples, signal.SampleInterval), signal.SampleInterval);
		}

		public static double MeanPeakToPeak(Signal signal)
		{
			var list = new List<double>();
			var peak = double.MinValue;
			var trough = double.MaxValue;
			var z1 = 0;
			var movementSum = 0.0;
			// Samples 0 .. 3 stay out of the extremes, and sample 3 serves only as a neighbour. A
			// sign change or near-zero sample counts as a crossing. Every second crossing closes a
			// window, and the window's max minus min enters the average. With no window closed,
			// the result is NaN.
			for (var i = 4; i < signal.Samples.Length; i++)
			{
				peak = peak < signal.Samples[i] ? signal.Samples[i] : peak;
				trough = trough > signal.Samples[i] ? signal.Samples[i] : trough;
				if (signal.Samples[i] * signal.Samples[i - 1] < 0 || Math.Abs(signal.Samples[i]) < 0.00001)
				{
					z1++;
					if (z1 == 2)
					{
						list.Add(peak - trough);
						z1 = 0;
						peak = double.MinValue;
						trough = double.MaxValue;
						movementSum += list[list.Count - 1];
					}
				}
			}

			return movementSum / list.Count;
		}

		public static double Rms(Signal signal)
		{
			var rootMeanSquare = 0d;
			for (var i = 0; i < signal.Samples.Length; i++)
			{
				rootMeanSquare += Math.Pow(signal.Samples[i], 2);
			}

			rootMeanSquare /= signal.Samples.Length;
			rootMeanSquare = Math.Sqrt(rootMeanSquare);
			return rootMeanSquare;
		}

		public static double[] Integrate(double[] curve, double dt, double initialvalue, double finalvalue)
		{
			var integrator = new ContinuesIntegrator(1 / dt);
			return integrator.Integrate(true, curve);
		}

		public static double[] Differentiate(double[] curve, double dt, double initialvalue, double finalvalue)
		{
			return Differentiator.Differentiate(curve, dt);
		}

		public static double Compare(double[] a, double[] b)
		{
			var ret = 0.0;
			// The shorter array is padded with zeros, so {1, 2} against {1} gives 4.
			var length = a.Length > b.Length ? a.Length : b.Length;
			for (var i = 0; i < length; i++)
			{
				var a1 = 0.0;
				if (i < a.Length)
					a1 = a[i];

				var a2 = 0.0;
				if (i < b.Length)
					a2 = b[i];

				ret += Math.Pow(a1 - a2, 2);
			}

			return ret;
		}

		/// <summary>
		/// Scales every geo signal in place by the mean ratio of absolute reference peak to geo
		/// peak, then returns a weighted peak error plus the summed squared difference per sample.
		/// Every ratio is included in the sum, which is divided by Ref.Length.
		/// </summary>
		public static double Compare(Signal[] geo, Signal[] Ref)
		{
			var kontsum = 0.0;
			for (var i = 0; i < Ref.Length; i++)
			{
				var a1 = GetPeak(geo[i].Samples, true);
				var a2 = GetPeak(Ref[i].Samples, true);
				var kont = a2 / a1;
				kontsum += kont;
			}

			kontsum = kontsum / Ref.Length;
			for (var i = 0; i < Ref.Length; i++)
			{
				// Each geo slot is replaced with the scaled signal, so the caller's array holds
				// the rescaled signals afterwards.
				geo[i] = kontsum * geo[i];
			}

			var diff1 = 0.0;
			for (var i = 0; i < Ref.Length; i++)
			{
				var a1 = GetPeak(geo[i].Samples, true);
				var a2 = GetPeak(Ref[i].Samples, true);
				diff1 += Math.Pow(a2 - a1, 2);
			}

			diff1 /= Ref[0].Samples.Length;
			// Dividing and then multiplying by Ref[0].Samples.Length cancel out, leaving 0.025
			// times the summed squared peak errors.
			diff1 *= 0.025 * Ref[0].Samples.Length;

			var diff2 = 0.0;
			for (var i = 0; i < Ref.Length; i++)
				diff2 += Compare(Ref[i].Samples, geo[i].Samples);

			diff2 /= Ref[0].Samples.Length;

			return diff2 + diff1;
		}
	}
}
