/*
 * Wraps one shared Random; GetRandom returns a value from a inclusive up to b exclusive, or a when
 * the two are equal.
 */
using System.Windows;

namespace IxroVex
{
	public static class RandomUtil
	{
		#region Static variables
		private static System.Random rnd = new System.Random();
		#endregion

		#region Static functions
		public static int GetRandom(int a, int b)
		{
			return rnd.Next(a, b);
		}
		#endregion
	}
}
