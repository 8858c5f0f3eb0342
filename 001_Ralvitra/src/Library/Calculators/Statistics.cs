/*
 * Static statistics over double arrays: extremes and their indices, means, median, variance,
 * histogram, correlation, interval-weighted averages and a least squares line. The extremes and
 * the sums behind Mean skip NaN, while Variance, SumSquared and Median keep it. Mean divides the
 * sum and count pair from SumSub, and Variance and StandardDeviation build on Mean.
 * ChangeAverageInterval and WeightedAverage reduce to MeanWeighted, with interval lengths as
 * weights.
 */
using System;
using System.Linq;
using Ralvitra.Extensions;
using Ralvitra.Library.DataTypes;

namespace Ralvitra.Library.Calculators
{
	public class Statistics
	{
		/// <summary>
		/// Each value counts in proportion to its weight: values {2, 4} with weights {1, 3} give (2
		/// + 12) / 4 = 3.5. Weights that sum to zero give NaN or infinity.
		/// </summary>
		public static double MeanWeighted(double[] values, double[] weights)
		{
			if (values.Length != weights.Length)
			{
				throw new Exception("The number of weights does not correspond to the number of values");
			}

			var sumProduct = 0.0;
			var sumWeights = 0.0;
			for (var i = 0; i < values.Length; i++)
			{
				sumProduct += values[i] * weights[i];
				sumWeights += weights[i];
			}

			return sumProduct / sumWeights;
		}

		/// <summary>
		/// NaN samples are skipped, and empty or all-NaN input returns double.MinValue; Min below
		/// returns double.MaxValue in that case.
		/// </summary>
		public static double Max(double[] values)
		{
			var maxValue = double.MinValue;

			foreach (var value in values)
			{
				if (double.IsNaN(value))
					continue;

				if (maxValue < value)
					maxValue = value;
			}

			return maxValue;
		}

		public static double Max(double[][] values)
		{
			var maxValue = double.MinValue;

			foreach (var value in values)
			{
				var row = Max(value);
				if (row > maxValue)
					maxValue = row;
			}

			return maxValue;
		}

		public static double Min(double[] values)
		{
			var minValue = double.MaxValue;

			foreach (var value in values)
			{
				if (double.IsNaN(value))
					continue;

				if (minValue > value)
					minValue = value;
			}

			return minValue;
		}

		/// <summary>
		/// Strict comparison keeps the first of equal minima, and empty or all-NaN input returns 0;
		/// MaxIndex follows the same rules.
		/// </summary>
		public static int MinIndex(double[] values)
		{
			var minValue = double.MaxValue;
			var index = 0;
			for (var i = 0; i < values.Length; i++)
			{
				var value = values[i];
				if (double.IsNaN(value))
					continue;

				if (minValue <= value)
					continue;

				minValue = value;
				index = i;
			}

			return index;
		}

		public static int MaxIndex(double[] values)
		{
			var maxValue = double.MinValue;
			var index = 0;
			for (var i = 0; i < values.Length; i++)
			{
				var value = values[i];
				if (double.IsNaN(value))
					continue;

				if (maxValue >= value)
					continue;

				maxValue = value;
				index = i;
			}

			return index;
		}

		public static double Min(double[][] values)
		{
			var minValue = double.MaxValue;

			foreach (var value in values)
			{
				var row = Min(value);
				if (row < minValue)
					minValue = row;
			}

			return minValue;
		}

		public static double Mean(double[] values)
		{
			return Mean(values, 0, values.Length);
		}

		/// <summary>
		/// Divides by the count SumSub accepted rather than by length, so NaN samples and indices
		/// past either end shrink the divisor. A window with nothing valid gives 0 / 0 = NaN.
		/// </summary>
		public static double Mean(double[] values, int index, int length)
		{
			var data = SumSub(values, index, length);
			return data[0] / data[1];
		}

		public static double Mean(int[] values)
		{
			var sum = 0;
			for (var i = 0; i < values.Length; i++)
			{
				sum += values[i];
			}

			return sum / (double)values.Length;
		}

		public static double Median(double[] values)
		{
			// {4, 1, 3, 2} sorts to {1, 2, 3, 4}, mid is 2, and the even length gives (3 + 2) / 2
			// = 2.5; odd lengths take the middle element. NaN is not removed.
			var sortedValues = values.OrderBy(n => n).ToArray();

			var mid = sortedValues.Length / 2;
			return sortedValues.Length.IsEven() ? (sortedValues[mid] + sortedValues[mid - 1]) / 2 : sortedValues[mid];
		}

		public static double SumSquared(double[] values)
		{
			var sum = 0.0;
			for (var i = 0; i < values.Length; i++)
			{
				sum += values[i] * values[i];
			}

			return sum;
		}

		/// <summary>
		/// Population variance: squared deviations from the NaN-skipping mean are divided by the
		/// full length, so any NaN sample makes the result NaN.
		/// </summary>
		public static double Variance(double[] values)
		{
			var mean = Mean(values);
			var f = 0.0;
			for (var i = 0; i < values.Length; i++)
			{
				f += Math.Pow(mean - values[i], 2);
			}

			f /= Convert.ToDouble(values.Length);
			return f;
		}

		public static double[] Histogram(double[] data, double binsize)
		{
			var orderedArray = (double[])data.Clone();
			Array.Sort(orderedArray);

			var res = new System.Collections.Generic.List<double>();

			var orderindex = 0;

			// Bins start at the smallest value and step by binsize while the start is at most the
			// largest. Each bin counts sorted values below its upper edge, so {1, 2, 2, 5} with
			// binsize 2 gives counts {3, 0, 1}. Empty input throws.
			for (var bins = orderedArray[0]; bins <= orderedArray.Last(); bins += binsize)
			{
				res.Add(0);
				while (orderindex < orderedArray.Length && orderedArray[orderindex] < bins + binsize)
				{
					res[res.Count - 1] += 1;
					orderindex++;
				}
			}

			return res.ToArray();
		}

		public static double Variance(double[] values, int fromIndex, int toIndex)
		{
			var mean = Mean(values, fromIndex, toIndex - fromIndex + 1);
			var f = 0.0;
			for (var i = fromIndex; i <= toIndex; i++)
			{
				f += Math.Pow(mean - values[i], 2);
			}

			f /= Convert.ToDouble(toIndex - fromIndex + 1);
			return f;
		}

		public static double StandardDeviation(double[] values)
		{
			return Math.Sqrt(Variance(values));
		}

		public static double StandardDeviation(double[] values, int fromIndex, int toIndex)
		{
			return Math.Sqrt(Variance(values, fromIndex, toIndex));
		}

		public static double StandardDeviation(int[] values)
		{
			var doubleArray = new double[values.Length];
			for (var i = 0; i < values.Length; i++)
			{
				doubleArray[i] = values[i];
			}

			return StandardDeviation(doubleArray);
		}

		public static double Sum(double[] values)
		{
			return SumIgnoringNaN(values)[0];
		}

		public static double[] SumIgnoringNaN(double[] values)
		{
			return SumSub(values, 0, values.Length);
		}

		public static double[] SumSub(double[] values, int index, int length)
		{
			// Slot 0 holds the sum, and slot 1 the count of samples that pass the Between check
			// against 0 .. Length - 1 and are not NaN. A window may therefore hang over either end
			// without throwing.
			var sumAndNumber = new double[2];
			for (var i = index; i < index + length; i++)
			{
				if (i.Between(0, values.Length - 1) && !double.IsNaN(values[i]))
				{
					sumAndNumber[0] += values[i];
					sumAndNumber[1]++;
				}
			}

			return sumAndNumber;
		}

		/// <summary>
		/// Calculates the product moment correlation coefficient (Pearsons r) of the input values
		/// </summary>
		/// <param name="xs"></param>
		/// <param name="ys"></param>
		/// <returns></returns>
		// ReSharper disable once InconsistentNaming
		public static double GetPearsonsR(double[] xs, double[] ys)
		{
			var meanX = Mean(xs);
			var meanY = Mean(ys);

			var numerator = 0.0;
			var denominatorX = 0.0;
			var denominatorY = 0.0;
			for (var i = 0; i < xs.Length; i++)
			{
				var xDiff = xs[i] - meanX;
				var yDiff = ys[i] - meanY;

				denominatorX += xDiff * xDiff;
				denominatorY += yDiff * yDiff;

				numerator += (xDiff * yDiff);
			}

			// If either series is near-constant (squared deviations summing under 0.00001), the
			// result is 0 instead of a division by nearly zero.
			if (Math.Abs(denominatorX) < 0.00001 || Math.Abs(denominatorY) < 0.00001)
			{
				return 0;
			}

			return numerator / ((Math.Sqrt(denominatorX) * Math.Sqrt(denominatorY)));
		}

		/// <summary>
		/// Rebins into intervals of newSampleInterval from the first From, weighting samples by
		/// overlap. A source interval whose To passes the boundary is split: its first part closes
		/// the bin and the remainder opens the next. Froms {0, 1, 2}, tos {1, 2, 3}, samples {a, b,
		/// c}, interval 1.5, with unit interval lengths, give (a + 0.5b) / 1.5 over 0 .. 1.5 and
		/// (0.5b + c) / 1.5 over 1.5 .. 3.
		/// </summary>
		public static SignalFromTo ChangeAverageInterval(ISignalFromTo signal, double newSampleInterval)
		{
			var i = 0;
			var station = signal.Froms[i];
			var newStation = station + newSampleInterval;

			var samples = new System.Collections.Generic.List<double>();
			var lengths = new System.Collections.Generic.List<double>();

			var stations1 = new System.Collections.Generic.List<double>();
			var stations2 = new System.Collections.Generic.List<double>();
			var avg = new System.Collections.Generic.List<double>();

			stations1.Add(station);
			while (station < signal.Tos.Last() && i < signal.Tos.Length)
			{
				if (signal.Tos[i] > newStation)
				{
					samples.Add(signal.Samples[i]);
					lengths.Add(newStation - signal.Froms[i]);
					stations2.Add(newStation);

					avg.Add(MeanWeighted(samples.ToArray(), lengths.ToArray()));

					samples.Clear();
					lengths.Clear();

					stations1.Add(newStation);
					samples.Add(signal.Samples[i]);
					lengths.Add(signal.Tos[i] - newStation);

					station = newStation;
					newStation = station + newSampleInterval;
				}
				else
				{
					samples.Add(signal.Samples[i]);
					lengths.Add(signal.GetIntervalLength(i));
				}

				i++;
			}

			stations2.Add(signal.Tos[signal.Tos.Length - 1]);

			avg.Add(MeanWeighted(samples.ToArray(), lengths.ToArray()));

			return new SignalFromTo(stations1.ToArray(), stations2.ToArray(), avg.ToArray());
		}

		/// <summary>
		/// Calculates the weighted average of a set of y cots that is given at positions x
		/// The results are weighted by the distance between adjacent x positions to account for constant interval averages
		/// </summary>
		public static double GetWeightedAverage(double[] xs, double[] ys, double x1, double x2)
		{
			if (xs.Length == 1)
			{
				return ys[0];
			}

			// The end samples are weighted by the share of their neighbour spacing inside [x1,
			// x2], and inner samples by 1. With xs {0, 1, 2, 3}, ys {a, b, c, d}, x1 0.5 and x2
			// 3.5, the weights are 0.5 and 0.5, giving (0.5a + b + c + 0.5d) / 3.
			var result = 0.0;
			var localWeight1 = (xs[1] - x1) / (xs[1] - xs[0]);
			result += localWeight1 * ys[0];

			for (var i = 1; i < ys.Length - 1; i++)
			{
				result += ys[i];
			}

			var localWeight2 = (x2 - xs[xs.Length - 1]) / (xs[xs.Length - 1] - xs[xs.Length - 2]);
			result += localWeight2 * ys[ys.Length - 1];

			result /= ys.Length - 2 + localWeight1 + localWeight2;
			return result;
		}

		public static double WeightedAverage(double[] xs, double[] ys, double fromStation, double toStation)
		{
			if (xs.Length < 2)
			{
				return ys[0];
			}

			var lengths = new System.Collections.Generic.List<double>();
			var values = new System.Collections.Generic.List<double>();

			var ascending = xs[1] > xs[0];

			for (var i = 0; i < xs.Length - 1; i++)
			{
				if (ascending)
				{
					// An ascending segment counts when it overlaps the open range (fromStation,
					// toStation), weighted by the overlap: xs {0, 2, 4} with from 1 and to 3 gives
					// lengths 1 and 1 for ys[0] and ys[1].
					if (!(xs[i] > fromStation && xs[i + 1] < toStation) &&
						!(xs[i + 1] > fromStation && xs[i] < toStation))
						continue;

					lengths.Add(Math.Min(xs[i + 1], toStation) - Math.Max(xs[i], fromStation));
					values.Add(ys[i]);
				}
				else
				{
					// Descending segments count only when xs[i + 1] is below fromStation and xs[i]
					// is above toStation, weighted by the absolute overlap.
					if (!(xs[i + 1] < fromStation && xs[i] > toStation))
						continue;

					lengths.Add(Math.Abs(Math.Max(xs[i + 1], toStation) - Math.Min(xs[i], fromStation)));
					values.Add(ys[i]);
				}
			}

			return MeanWeighted(values.ToArray(), lengths.ToArray());
		}

		/// <summary>
		/// Gets a structure containing intercept and slope resulting from a least squares linear fit of the points in points
		/// </summary>
		public static PointD LeastSquaresFitLinear(SignalXy points)
		{
			// https://en.wikibooks.org/wiki/Least_Squares_Fitting
			double sumx, sumy, sumx2, sumxy;

			var count = points.X.Length;
			sumx = sumy = sumx2 = sumxy = 0.0;
			for (var i = 0; i < count; ++i)
			{
				sumx += points.X[i];
				sumy += points.Y[i];
				sumxy += points.X[i] * points.Y[i];
				sumx2 += points.X[i] * points.X[i];
			}

			var d = count * sumx2 - sumx * sumx;

			double b, m;

			if (Math.Abs(d) > 0)
			{
				m = (count * sumxy - sumx * sumy) / d;

				m = Math.Floor(1000 * m + 0.5) / 1000;

				b = (sumy * sumx2 - sumx * sumxy) / d;

				b = Math.Floor(1000 * b + 0.5) / 1000;
			}
			else
			{
				b = m = 0;
			}

			// Slope and intercept are rounded half up to three decimals and passed slope first.
			// Points (0, 1), (1, 3), (2, 5) give d = 6, m = (39 - 27) / 6 = 2 and b = (45 - 39) /
			// 6 = 1. A d of zero gives (0, 0).
			return new PointD(m, b);
		}
	}
}
