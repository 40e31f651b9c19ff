/*
 * Sequence helpers: wrap one item as a one-element sequence, and put a freshly made separator
 * between elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StreamLib.Tuna
{
	public static class EnumerableEx
	{
		public static IEnumerable<T> AsEnumerable<T>(this T item)
		{
			yield return item;
		}

		public static IEnumerable<T> Join<T>(this IEnumerable<T> src, Func<T> separatorFactory)
		{
			var srcArr = src.ToArray();
			for (var i = 0; i < srcArr.Length; ++i)
			{
				yield return srcArr[i];
				// For a, b, c this yields a, s, b, s, c; an empty source yields nothing.
				if (i < srcArr.Length - 1)
				{
					yield return separatorFactory();
				}
			}
		}
	}
}
