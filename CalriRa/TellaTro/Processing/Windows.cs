/*
 * Computes Blackman window weights 0.42 − 0.5cos + 0.08cos over N points; N of one or less returns
 * 1, avoiding division by zero.
 */
using System;

namespace CalriRa.TellaTro.Processing
{
	public static class Windows
	{
		public static double WindowBlackman(int bin, int N)
		{
			if (N <= 1) return 1.0;
			const double a0 = 0.42, a1 = 0.5, a2 = 0.08, twoPI = 2.0 * Math.PI;
			return a0 - a1 * Math.Cos(twoPI * bin / (N - 1)) + a2 * Math.Cos(2 * twoPI * bin / (N - 1));
		}
	}
}
