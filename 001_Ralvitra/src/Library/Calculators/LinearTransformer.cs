/*
 * Applies the map (x - start) * scale + translation + start to single values, or element by
 * element into new double or float arrays. The array overloads call the scalar form for each
 * element.
 */
using System;
using Ralvitra.Library.DataTypes;

namespace Ralvitra.Library.Calculators
{
	public class LinearTransformer
	{
		public static double[] Transform(double[] input, LinearTransformParameters<double> parameters)
		{
			var output = new double[input.Length];
			for (var i = 0; i < input.Length; i++)
			{
				output[i] = Transform(input[i], parameters);
			}

			return output;
		}

		public static float[] Transform(float[] input, LinearTransformParameters<float> parameters)
		{
			var output = new float[input.Length];
			for (var i = 0; i < input.Length; i++)
			{
				output[i] = Transform(input[i], parameters);
			}

			return output;
		}

		public static double Transform(double input, LinearTransformParameters<double> parameters)
		{
			// Scales about StartPoint, then shifts: start 10, scale 2 and translation 1 map 15 to
			// 5 * 2 + 1 + 10 = 21, and (0, 1, 0) leaves input unchanged.
			return (input - parameters.StartPoint) * parameters.ScaleFactor + parameters.TranslationFactor +
				parameters.StartPoint;
		}

		public static float TransformToFloat(double input, LinearTransformParameters<double> parameters)
		{
			return Convert.ToSingle(Transform(input, parameters));
		}

		public static float Transform(float input, LinearTransformParameters<float> parameters)
		{
			return (input - parameters.StartPoint) * parameters.ScaleFactor + parameters.TranslationFactor +
				parameters.StartPoint;
		}
	}
}
