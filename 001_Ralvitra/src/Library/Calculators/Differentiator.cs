/*
 * Forward-difference derivative of a sampled signal, where slot i holds (s[i + 1] - s[i]) / dt.
 */
namespace Ralvitra.Library.Calculators
{
	public class Differentiator
	{
		public static double[] Differentiate(double[] signal, double dt)
		{
			var diff = new double[signal.Length];
			for (var i = 1; i < diff.Length; i++)
			{
				diff[i - 1] = (signal[i] - signal[i - 1]) / dt;
			}

			// The last slot has no forward neighbour, so it repeats the previous slope; fewer than
			// two samples throw.
			diff[diff.Length - 1] = diff[diff.Length - 2];
			return diff;
		}

		public static Signal Differentiate(Signal signal)
		{
			return new Signal(Differentiate(signal.Samples, signal.SampleInterval), signal.SampleInterval);
		}
	}
}
