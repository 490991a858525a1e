/*
 * Computes a minimum Time from window size, channel count and averaging by scaling a
 * per-500-sample cost.
 */
using CalriRa.TellaTro.Units;

namespace CalriRa.Data
{
	public static class MCUProperties
	{
		public static readonly Frequency SampleRate = Frequency.FromMHz(1);

		public static Time MinTime(int windowSize, int numOfChannels, int mcuAveraging)
		{
			const double loopOverheadSeconds = 6.64804513069782e-005;
			const double secondsPer500Samples = 0.000832918180521337;
			const double offset = 0.5249999999999999;

			// With window 500, 8 channels and averaging 1 this gives about 0.0074 s per loop and
			// 0.532 s in all.
			var secondsPerChannel = secondsPer500Samples * (windowSize / 500.0);
			var secondsPerLoop = (numOfChannels * secondsPerChannel + loopOverheadSeconds) * 1.1; // 1.1 for 10% buffer

			return Time.FromSeconds(mcuAveraging * secondsPerLoop + offset);
		}
	}
}
