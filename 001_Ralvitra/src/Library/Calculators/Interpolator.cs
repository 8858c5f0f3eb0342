/*
 * Linear interpolation helpers: a line through two points, lookup into an evenly spaced array by
 * fractional position, and a gap filler. The range and Signal overloads turn x into a 0 .. 1
 * position for the array overload. The Signal overload takes the span as SampleInterval times
 * (Length - 1).
 */
using System;

namespace Ralvitra.Library.Calculators
{
	public class Interpolator
	{
		public static double Interpolate(double x0, double y0, double x1, double y1, double x)
		{
			if (x1 < x0)
			{
				var temp = x0;
				x0 = x1;
				x1 = temp;

				temp = y0;
				y0 = y1;
				y1 = temp;
			}

			// Equal x0 and x1 divide by zero here.
			return ((y1 - y0) / (x1 - x0)) * (x - x0) + y0;
		}

		public static double Interpolate(double[] input, double startX, double endX, double x)
		{
			var rangeOfInput = endX - startX;
			var position = (x - startX) / rangeOfInput;
			return Interpolate(input, position);
		}

		public static double Interpolate(Signal input, double x)
		{
			var rangeOfInput = input.SampleInterval * (input.Samples.Length - 1);
			return Interpolate(input.Samples, 0, rangeOfInput, x);
		}

		public static double Interpolate(double[] input, double position)
		{
			if (input.Length == 0)
			{
				return 0;
			}

			// Positions within 0.00001 of 1 return the last sample directly.
			if (Math.Abs(position - 1) < 0.00001)
			{
				return input[input.Length - 1];
			}

			// Position 0.6 in 5 samples gives 2.4, so samples 2 and 3 are blended with fraction
			// 0.4. Whole parts past the end clamp to the last sample, and negative whole parts
			// clamp to the first.
			var tmpPos = (input.Length - 1) * position;
			var fractionalPartOfPosition = tmpPos % 1;
			var integerPosition = Convert.ToInt32(tmpPos - fractionalPartOfPosition);
			if (integerPosition > input.Length - 2)
			{
				return input[input.Length - 1];
			}

			if (integerPosition < 0)
			{
				return input[0];
			}

			var diff = input[integerPosition + 1] - input[integerPosition];
			return input[integerPosition] + (diff * fractionalPartOfPosition);
		}

		public static double[] RemoveInvalids(double[] data, double[] thresholddata, double lowerthreshold,
			double upperthreshold)
		{
			var newData = new double[data.Length];
			var removing = false;
			var lastgoodpoint = -1;
			// Samples whose threshold value lies strictly inside (lower, upper) are kept. A run
			// outside the band holds the last good value until a good sample returns, and is then
			// redrawn as a line from the last good sample to it. A leading run is filled flat with
			// that first good value. A run that never ends keeps the held value, or 0.
			for (var i = 0; i < newData.Length; i++)
			{
				if (removing)
				{
					if (thresholddata[i] < upperthreshold && thresholddata[i] > lowerthreshold)
					{
						removing = false;
						var lastvalue = data[i];
						if (lastgoodpoint >= 0)
						{
							lastvalue = data[lastgoodpoint];
						}

						for (var j = lastgoodpoint + 1; j <= i; j++)
						{
							newData[j] = Interpolate(lastgoodpoint, lastvalue, i, data[i], j);
						}

						lastgoodpoint = i;
					}
					else
					{
						if (lastgoodpoint >= 0)
							newData[i] = data[lastgoodpoint];
					}
				}
				else
				{
					if (thresholddata[i] > lowerthreshold && thresholddata[i] < upperthreshold)
					{
						newData[i] = data[i];
						lastgoodpoint = i;
					}
					else
					{
						removing = true;
						if (lastgoodpoint >= 0)
							newData[i] = data[lastgoodpoint];
					}
				}
			}

			return newData;
		}
	}
}
