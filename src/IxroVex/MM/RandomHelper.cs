using System;
using System.Collections.Generic;

namespace IxroVex.MM
{
	/// <summary>
	/// Random helpers for picking tracks.
	/// </summary>
	public static class RandomHelper
	{
		/// <summary>
		/// Shuffles the list in place (Fisher-Yates) with the given generator, so the same seed
		/// gives the same order.
		/// </summary>
		public static void Shuffle<T>(Random random, IList<T> list)
		{
			if (random == null || list == null)
				return;
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = random.Next(i + 1);
				T tmp = list[i];
				list[i] = list[j];
				list[j] = tmp;
			}
		}
	}
}
