/*
 * Reorders parallel arrays or lists by a key sequence. The list overload is an insertion sort that
 * moves each key and the matching element of every value list together. The array overloads sort
 * the keys in place with Array.Sort while tracking original indices, then permute each value array
 * through those indices. Descending applies Flip to both keys and indices.
 */
using System;
using System.Collections.Generic;

namespace Ralvitra.Library.DataTypes
{
	public class Sorter
	{
		public static void SortArrays(List<long> keys, params List<double[]>[] values)
		{
			for (var i1 = 1; i1 < keys.Count; i1++)
			{
				var checkIndex = i1;
				while (keys[i1] < keys[checkIndex - 1])
				{
					checkIndex--;

					if (checkIndex == 0)
						break;
				}

				if (checkIndex >= i1)
					continue;

				var key = keys[i1];
				keys.RemoveAt(i1);
				keys.Insert(checkIndex, key);

				foreach (var value in values)
				{
					var item = value[i1];
					value.RemoveAt(i1);
					value.Insert(checkIndex, item);
				}
			}
		}

		public static void SortArrays<TKey, TValue>(TKey[] keys, params TValue[][] values)
		{
			SortArrays(keys, false, values);
		}

		public static void SortArrays<TKey, TValue>(TKey[] keys, bool descending, params TValue[][] values)
		{
			var sortedIndices = GetSortedIndexList(keys);
			if (descending)
			{
				keys.Flip();
				sortedIndices.Flip();
			}

			for (var i = 0; i < values.Length; i++)
			{
				// Reading from the clone lets the original be overwritten slot by slot.
				var copy = (TValue[])values[i].Clone();
				for (var j = 0; j < values[i].Length; j++)
				{
					values[i][j] = copy[sortedIndices[j]];
				}
			}
		}

		public static int[] GetSortedIndexList<TValue>(TValue[] values)
		{
			var indices = new int[values.Length];
			for (var i = 0; i < indices.Length; i++)
			{
				indices[i] = i;
			}

			Array.Sort(values, indices);
			return indices;
		}
	}
}
