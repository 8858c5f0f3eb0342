/*
 * A curve held as parallel X and Y arrays, which need not be evenly spaced. It offers operations
 * to rotate parts of the curve, straighten it, fill gaps, move it onto a regular X grid, measure
 * it and compare two curves. The methods index X and Y together and assume they have the same
 * length. Some methods build new arrays and assign them to X and Y, while the RotateCcw overloads
 * and Translate change the existing arrays element by element. GetY is the point lookup that
 * FillInMissingPoints and GetSumOfSquaresPerSample build on.
 */
using Ralvitra.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralvitra.Library
{
    public class SignalXy
    {
        public double[] X { get; set; }

        public double[] Y { get; set; }

        /// <summary>
        /// Copies count points starting at index into new arrays. A range past the end throws
        /// IndexOutOfRangeException.
        /// </summary>
        public SignalXy Subset(int index, int count)
        {
            var subset = new SignalXy();
            subset.X = new double[count];
            subset.Y = new double[count];
            for (int i = index; i < index + count; i++)
            {
                subset.X[i - index] = X[i];
                subset.Y[i - index] = Y[i];
            }
            return subset;
        }

        public void RotateCcwAfterPoint(double x, double radians)
        {
            // The curve is split at the point whose X is nearest to x. That point opens the second
            // part and serves as its pivot, so it stays where it is while everything after it
            // swings around it.
            int cut = GetClosestIndexX(x);
            var part0 = this.Subset(0, cut);
            var part1 = this.Subset(cut, X.Length - cut);
            part1.RotateCcw(radians, new PointD(part1.X[0], part1.Y[0]));
            var merge = MergeSignals(part0, part1);
            this.X = merge.X;
            this.Y = merge.Y;
        }

        public void RotateCcwBeforePoint(double x, double radians)
        {
            int cut = GetClosestIndexX(x);
            var part0 = this.Subset(0, cut);
            var part1 = this.Subset(cut, X.Length - cut);
            // Here the pivot is the last point before the cut, so the head of the curve swings
            // while the tail stays. A cut at index 0 leaves the first part empty, and Last() then
            // throws InvalidOperationException.
            part0.RotateCcw(radians, new PointD(part0.X.Last(), part0.Y.Last()));
            var merge = MergeSignals(part0, part1);
            this.X = merge.X;
            this.Y = merge.Y;
        }

        public void RotateCcw(double radians)
        {
            for (int i = 0; i < X.Length; i++)
            {
                // Rotates about the coordinate origin. The overload below rotates about a given
                // point instead.
                double x = (Math.Cos(radians) * X[i]) - (Math.Sin(radians) * Y[i]);
                double y = (Math.Sin(radians) * X[i]) + (Math.Cos(radians) * Y[i]);
                X[i] = x;
                Y[i] = y;
            }
        }

        public void RotateCcw(double radians, PointD origo)
        {
            for (int i = 0; i < X.Length; i++)
            {
                double x = (Math.Cos(radians) * (X[i] - origo.X)) - (Math.Sin(radians) * (Y[i] - origo.Y));
                double y = (Math.Sin(radians) * (X[i] - origo.X)) + (Math.Cos(radians) * (Y[i] - origo.Y));
                X[i] = x + origo.X;
                Y[i] = y + origo.Y;
            }
        }

        public SignalXy RotateToHorizontal()
        {
            var returnsignal = new SignalXy();

            // This is the chord from the first point to the last point.
            var endPoint = new PointD(X.Last() - X[0], Y.Last() - Y[0]);

            // The chord's angle is signed and lies between -π and π. Rotating by its negative
            // about the first point brings the last point level with the first. A chord from (0,0)
            // to (1,1) gives π/4, and the end moves to (√2, 0).
            double alfa = endPoint.AngleAbsolute(false);

            returnsignal.X = new double[X.Length];
            returnsignal.Y = new double[Y.Length];
            // The arrays are copied so that the rotation leaves this curve unchanged.
            for (int i = 0; i < X.Length; i++)
            {
                returnsignal.X[i] = X[i];
                returnsignal.Y[i] = Y[i];
            }

            returnsignal.RotateCcw(-alfa, new PointD(X[0], Y[0]));

            return returnsignal;
        }

        public void Translate(double x, double y)
        {
            for (int i = 0; i < X.Length; i++)
            {
                X[i] += x;
                Y[i] += y;
            }
        }

        public SignalXy GetMissingPoints()
        {
            // The gaps between neighbouring X values are collected. Their median serves as the
            // nominal spacing.
            double[] differences = new double[X.Length - 1];
            for (int i = 1; i < X.Length; i++)
            {
                differences[i - 1] = X[i] - X[i - 1];
            }
            double medianDifference = Calculators.Statistics.Median(differences);
            var extraX = new List<double>();
            var extraY = new List<double>();
            // Starts at 0, so the gap between the first two points is filled too.
            for (int i = 0; i < differences.Length; i++)
            {
                // exact numbers to be inserted between the old ones, excluding ends of range differences.
                var missingSamplesCount = (Convert.ToInt32(Math.Round(differences[i] / medianDifference, 3))) - 1;
                // With a median spacing of 1, a gap of 3 rounds to 3 minus 1, which is 2 new
                // points at X[i]+1 and X[i]+2. A gap of 2.4 gives 1 new point. Each new point
                // copies Y[i].
                for (int j = 1; j <= missingSamplesCount; j++)
                {
                    extraX.Add(X[i] + j * medianDifference);
                    extraY.Add(Y[i]);
                }
            }
            // Only the new points are returned. The curve itself is unchanged.
            return new SignalXy() { X = extraX.ToArray(), Y = extraY.ToArray() };
        }

        public void FillInMissingPoints()
        {
            var missings = GetMissingPoints();

            var newY = new List<double>();
            var newX = new List<double>();

            newY.AddRange(Y);
            newX.AddRange(X);

            for (int i = 0; i < missings.X.Length; i++)
            {
                // Each missing X goes into the first interval of the growing list that contains
                // it. Its Y comes from GetY, which still reads the original X and Y arrays,
                // because those are replaced only after the loop.
                for (int j = 1; j < newX.Count; j++)
                {
                    if (missings.X[i].Between(newX[j - 1], newX[j]))
                    {
                        newX.Insert(j, missings.X[i]);
                        newY.Insert(j, GetY(missings.X[i], true));
                        break;
                    }
                }
            }

            X = newX.ToArray();
            Y = newY.ToArray();
        }

        public void Upsample(double newsampleinterval, Action<double, double> progresscallback = null)
        {
            double xmax = Calculators.Statistics.Max(X);
            double xmin = Calculators.Statistics.Min(X);
            Sorter.SortArrays(X, Y);

            List<double> upsampledX = new List<double>();
            List<double> upsampledY = new List<double>();

            int upper = 0;

            // The grid starts at the smallest X and advances in fixed steps. Each grid X is
            // interpolated in the first segment, from the last one used onward, that contains it,
            // so the search only moves forward.
            for (double i = xmin; i <= xmax; i += newsampleinterval)
            {
                for (int j = upper; j < X.Length - 1; j++)
                {
                    if ((i).Between(X[j], X[j + 1]))
                    {
                        upsampledX.Add(i);
                        upsampledY.Add(Calculators.Interpolator.Interpolate(X[j], Y[j], X[j + 1], Y[j + 1], i));
                        upper = j;
                        break;
                    }
                }
            }
            // The last original point is appended after the grid, so the output ends at the
            // original last X even when that X is off the grid.
            upsampledX.Add(X.Last());
            upsampledY.Add(Y.Last());

            X = upsampledX.ToArray();
            Y = upsampledY.ToArray();
        }

        public void Resample(double newsampleinterval, bool usemedian, Action<double, double> progresscallback = null)
        {
            double xmax = Calculators.Statistics.Max(X);
            double xmin = Calculators.Statistics.Min(X);
            Sorter.SortArrays(X, Y);

            List<double> resampledX = new List<double>();
            List<double> resampledY = new List<double>();

            // Each segment's area is its left Y times its width, which treats the curve as a step
            // function.
            double[] weightedSamples = GetWeightedSamples();

            int j0 = 0;
            int j = 0;

            double samplesprev = 0;
            double weightprev = 0;

            // Each bin from i to i+newsampleinterval becomes one point at the bin's centre. Its Y
            // is the step-curve area inside the bin divided by the bin width. With X at 0,1,2,3, Y
            // at 2,4,6 on the first three points and a width of 1.5, the first bin covers 2 +
            // 0.5×4 = 4, which gives 2.667 at X 0.75.
            for (double i = xmin; i <= xmax; i += newsampleinterval)
            {
                int tempj0 = j0;
                bool found = false;
                for (int dj = j0; dj < X.Length - 1; dj++)
                {
                    // Finds the segment that contains the bin's right edge, starting after the
                    // segment found for the previous bin.
                    if ((i + newsampleinterval).Between(X[dj], X[dj + 1]))
                    {
                        j = dj;
                        j0 = dj + 1;
                        found = true;
                        break;
                    }
                }

                double sum = 0;
                double weightcurr = 0;
                double intervallength = newsampleinterval;

                if (found)
                {
                    resampledX.Add(i + (newsampleinterval * 0.5));
                    // These are whole segments lying entirely inside the bin, between the one
                    // split at the previous edge and the one split at this edge.
                    for (int k = tempj0; k < j; k++)
                    {
                        sum += weightedSamples[k];
                    }
                    // This is the fraction of segment j that lies before the bin's right edge. A
                    // segment from 2 to 4 with the edge at 2.5 gives 0.25.
                    weightcurr = ((i + newsampleinterval) - X[j]) / (X[j + 1] - X[j]);
                }
                else
                {
                    // When no segment holds the right edge, the bin is cut off at the last X. It
                    // is centred in what remains, all remaining segments are summed, and the width
                    // shrinks to match.
                    resampledX.Add(i + ((X.Last() - i) * 0.5));
                    for (int k = tempj0; k < X.Length - 1; k++)
                    {
                        sum += weightedSamples[k];
                    }
                    intervallength = X.Last() - i;
                }

                // Adds the part of the previous edge segment that falls inside this bin, which is
                // 1 minus that segment's covered fraction.
                sum += samplesprev * weightprev;
                samplesprev = weightedSamples[j];
                sum += weightcurr * samplesprev;
                resampledY.Add(sum / intervallength);

                weightprev = 1 - weightcurr;

                // The callback receives the current bin start and the largest X, so a caller can
                // report progress.
                progresscallback?.Invoke(i, xmax);
            }

            X = resampledX.ToArray();
            Y = resampledY.ToArray();
        }

        public double[] GetWeightedSamples()
        {
            double[] weightedsamples = new double[X.Length - 1];
            for (int j = 0; j < weightedsamples.Length; j++)
            {
                // Y[j] is held across the segment up to X[j+1]. The result has one element fewer
                // than X.
                weightedsamples[j] = Y[j] * (X[j + 1] - X[j]);
            }
            return weightedsamples;
        }

        public void LinearTransformX(LinearTransformParameters<double> parameters)
        {
            this.X = Calculators.LinearTransformer.Transform(this.X, parameters);
        }

        public void LinearTransformY(LinearTransformParameters<double> parameters)
        {
            this.Y = Calculators.LinearTransformer.Transform(this.Y, parameters);
        }

        public double LengthEuclidian()
        {
            double length = 0.0;

            double previousX = X[0];
            double previousY = Y[0];

            for (int i = 1; i < X.Length; i++)
            {
                double x = X[i];
                double y = Y[i];
                double dy = y - previousY;
                double dx = x - previousX;
                // The length is the sum of the straight segment lengths between consecutive
                // points.
                double el = Math.Sqrt(dy * dy + dx * dx);
                previousY = y;
                previousX = x;
                length += el;
            }
            return length;
        }

        public double GetY(double x, bool useinterpolation)
        {
            for (int i = 0; i < X.Length - 1; i++)
            {
                // The first segment whose X range contains x is used, with either end order
                // accepted. Without interpolation, a tie in distance goes to the left point. NaN
                // comes back when no segment contains x or when there are fewer than two points.
                if (x.Between(X[i], X[i + 1]))
                {
                    if (useinterpolation)
                        return Calculators.Interpolator.Interpolate(X[i], Y[i], X[i + 1], Y[i + 1], x);
                    else
                        if (Math.Abs(x - X[i]) <= Math.Abs(X[i + 1] - x))
                        return Y[i];
                    else
                        return Y[i + 1];
                }
            }
            return double.NaN;
        }

        public static double GetSumOfSquaresPerSample(SignalXy s1, SignalXy s0, bool useinterpolation)
        {
            double samplecount = 0;
            double sum = 0.0;
            // Computes the mean squared difference between s1's points and s0 read at the same X
            // values. Points where s0 has no value are skipped, and if none overlap the result is
            // 0/0, which is NaN.
            for (int i = 0; i < s1.X.Length; i++)
            {
                double v1 = s0.GetY(s1.X[i], useinterpolation);
                if (!double.IsNaN(v1))
                {
                    double d = s1.Y[i] - v1;
                    sum += d * d;
                    samplecount++;
                }
            }
            return sum / samplecount;
        }

        public SignalXy Clone()
        {
            double[] xs = new double[this.X.Length];
            double[] ys = new double[this.Y.Length];
            for (int i = 0; i < xs.Length; i++)
            {
                xs[i] = this.X[i];
                ys[i] = this.Y[i];
            }
            return new SignalXy { X = xs, Y = ys };
        }

        public int GetClosestIndexX(double x)
        {
            // On ties the earlier index is kept. An empty X array throws IndexOutOfRangeException.
            int ret = 0;
            double diffOld = Math.Abs(X[0] - x);
            for (int i = 1; i < X.Length; i++)
            {
                double diffNew = Math.Abs(X[i] - x);
                if (diffNew < diffOld)
                {
                    diffOld = diffNew;
                    ret = i;
                }
            }
            return ret;
        }

        public static SignalXy MergeSignals(SignalXy part1, SignalXy part2)
        {
            // The parts are simply concatenated, with no sorting and no removal of duplicates.
            var x = new List<double>();
            var y = new List<double>();

            x.AddRange(part1.X);
            y.AddRange(part1.Y);

            x.AddRange(part2.X);
            y.AddRange(part2.Y);

            return new SignalXy() { X = x.ToArray(), Y = y.ToArray() };
        }
    }
}
