/*
 * Small extension helpers used across the library: inclusive range tests that accept their limits
 * in either order, the absolute width of one from/to interval of a signal, an evenness test and an
 * in-place array reversal. The overload with a float number and double limits widens the number
 * and reuses the double version.
 */
using Ralvitra.Library.DataTypes;
using System;
using System.Collections.Generic;

namespace Ralvitra.Library
{
    public static class Extensions
    {
        public static bool Between(this double number, double lowerlimit, double upperlimit)
        {
            // Limits given in reverse are swapped, so 5.Between(10, 1) is true just as
            // 5.Between(1, 10) is. Both ends count as inside.
            if (upperlimit < lowerlimit)
            {
                double u = upperlimit;
                upperlimit = lowerlimit;
                lowerlimit = u;
            }
            if (number >= lowerlimit && number <= upperlimit)
            {
                return true;
            }
            return false;
        }

        public static bool Between(this float number, float lowerlimit, float upperlimit)
        {
            if (upperlimit < lowerlimit)
            {
                float u = upperlimit;
                upperlimit = lowerlimit;
                lowerlimit = u;
            }
            if (number >= lowerlimit && number <= upperlimit)
            {
                return true;
            }
            return false;
        }

        public static bool Between(this float number, double lowerlimit, double upperlimit)
        {
            // The float is widened to double so it is compared at the same precision as the
            // limits.
            return Between(Convert.ToDouble(number), lowerlimit, upperlimit);
        }

        public static bool Between(this int number, int lowerlimit, int upperlimit)
        {
            if (upperlimit < lowerlimit)
            {
                int u = upperlimit;
                upperlimit = lowerlimit;
                lowerlimit = u;
            }
            if (number >= lowerlimit && number <= upperlimit)
            {
                return true;
            }
            return false;
        }

        public static double GetIntervalLength(this ISignalFromTo signal, int index)
        {
            // The order of from and to does not matter: a from of 3.0 and a to of 1.5 give 1.5.
            return Math.Abs(signal.Froms[index] - signal.Tos[index]);
        }

        public static bool IsEven(this int number)
        {
            // For negative odd numbers the remainder is -1, which also differs from zero, so -3 is
            // reported as not even.
            return (number % 2) == 0;
        }

        /// <summary>
        /// Reverses array slots in-place.
        /// </summary>
        /// <typeparam name="T">Type of array.</typeparam>
        /// <param name="target">Target array to be reversed.</param>
        public static void Flip<T>(this T[] target)
        {
            // The elements are copied backwards into a temporary list and then written back over
            // the same array, so the caller's array changes. An empty array is left as it is.
            List<T> ds = new List<T>();
            for (int i = target.Length - 1; i >= 0; i--)
            {
                ds.Add(target[i]);
            }
            for (int i = 0; i < ds.Count; i++)
            {
                target[i] = ds[i];
            }
        }
    }
}
