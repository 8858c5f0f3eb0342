/*
 * Clamps a double into [min, max]; max wins if min exceeds max.
 */
using System;

namespace Ralvitra.Extensions
{
	public static class DoubleExtensions
	{
		public static double Clamp(this double self, double min, double max)
		{
			return Math.Min(max, Math.Max(self, min));
		}
	}
}
