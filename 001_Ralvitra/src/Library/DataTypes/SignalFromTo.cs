/*
 * Stores intervals as parallel from, to and sample lists, which AddData and Clear keep aligned.
 * The constructor copies its arrays, and each property returns a new array, so callers can't
 * change the stored lists through them.
 */
using System.Collections.Generic;

namespace Ralvitra.Library.DataTypes
{
	public class SignalFromTo : ISignalFromTo
	{
		private readonly List<double> samples = new List<double>();
		private readonly List<double> froms = new List<double>();
		private readonly List<double> tos = new List<double>();

		public SignalFromTo()
		{
		}

		public SignalFromTo(double[] froms, double[] tos, double[] samples)
		{
			this.froms.AddRange(froms);
			this.tos.AddRange(tos);
			this.samples.AddRange(samples);
		}

		public double[] Froms => froms.ToArray();

		public double[] Tos => tos.ToArray();

		public double[] Samples => samples.ToArray();

		public void AddData(double from, double to, double sample)
		{
			froms.Add(from);
			tos.Add(to);
			samples.Add(sample);
		}

		public void Clear()
		{
			froms.Clear();
			tos.Clear();
			samples.Clear();
		}
	}
}
