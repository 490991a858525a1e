/*
 * Holds one reading of sample values for an input and the figures derived from it: a dark
 * baseline, two baseline-corrected areas, their ratio, the peak, a peak-to-peak noise and a
 * signal-to-noise value. Values and figures are stored as running sums and every public getter
 * divides by _accCount, so Add can merge readings into a mean. The constructors compute the
 * figures in a fixed order because later ones read fields set by earlier ones: dark before the
 * areas, areas before the ratio, noise before SNR. Update recomputes them from the mean values
 * when the processing settings change.
 */
using System;
using CalriRa.TellaTro;
using CalriRa.TellaTro.Processing;
using CalriRa.TellaTro.Units;
using Temperature = CalriRa.TellaTro.Units.Temperature;

namespace CalriRa.Data
{
	public class LifetimeData
	{
		private ProcessSettings _processSettings;
		private readonly MCUSettings _mcuSettings;
		private Vector _values;
		/// <summary>
		/// Number of readings summed into the fields; the getters, ToArray and ToPointArray divide
		/// by it, so it must stay at least 1.
		/// </summary>
		private int _accCount;
		private readonly int _inputNum;
		private DateTimeOffset _timestamp;
		private double _darkValue;
		private double _area1;
		private double _area2;
		private double _ratio;
		private double _max;
		private double _snr;
		private string _mark;
		private double _noise;
		private readonly bool _isInterpolated;
		private Temperature _temperature;

		public LifetimeData(ProcessSettings processSettings, MCUSettings mcuSettings, int inputNum, double[] values, Temperature temperature)
		{
			// The filter has 2*FilterAmount+1 taps, so each output is delayed by FilterAmount
			// samples. Writing it to i - delay shifts it back into line with the input. With
			// FilterAmount 3 there are 7 taps, and the output at i=10 lands at index 7.
			if (processSettings.FilterAmount > 0)
			{
				var filter = FIR.NewBlackman(processSettings.FilterAmount * 2 + 1);
				var copy = new double[values.Length];
				var delay = processSettings.FilterAmount;
				for (var i = 1; i < values.Length; i++)
				{
					var filtered = filter.Filter(values[i]);
					// Outputs before i reaches the delay would land at negative indices and are
					// skipped, as are NaN outputs, so those entries of copy stay 0.
					if (i >= delay && !double.IsNaN(filtered))
						copy[i - delay] = filtered;
				}
				values = copy;
			}
			_processSettings = processSettings;
			_mcuSettings = mcuSettings;
			_values = new Vector(values, false);
			_accCount = 1;
			_timestamp = DateTimeOffset.Now;
			_inputNum = inputNum;
			_isInterpolated = false;
			_temperature = temperature;
			// _darkValue must be set first because CalcArea1 and CalcArea2 subtract the field, not
			// a parameter.
			_darkValue = CalcDarkValue(_values);
			_area1 = CalcArea1(_values);
			_area2 = CalcArea2(_values);
			_ratio = CalcRatio();
			_max = CalcMax(_values);
			_noise = CalcNoise(_values);
			_snr = CalcSNR();
			_mark = processSettings.Mark;
		}

		public void Update(ProcessSettings processSettings)
		{
			_processSettings = processSettings;
			// Works on the mean values, then the multiplications below turn each figure back into
			// a sum so the getters can divide it out again; with _accCount 4 and a mean area of
			// 50, _area1 becomes 200 and Area1 returns 50. _temperature is left as it is.
			var values = _values / _accCount;
			_darkValue = CalcDarkValue(values);
			_area1 = CalcArea1(values);
			_area2 = CalcArea2(values);
			_ratio = CalcRatio();
			_max = CalcMax(values);
			_noise = CalcNoise(values);
			_snr = CalcSNR();
			_darkValue *= _accCount;
			_area1 *= _accCount;
			_area2 *= _accCount;
			_ratio *= _accCount;
			_max *= _accCount;
			_snr *= _accCount;
			_noise *= _accCount;
		}

		public LifetimeData(LifetimeData toCopy)
		{
			_processSettings = toCopy._processSettings.Copy();
			_mcuSettings = toCopy._mcuSettings.Copy();
			// Copies the averaged values, to match the per-reading figures below.
			_values = new Vector(toCopy.ToArray(), false);
			_timestamp = toCopy._timestamp;
			// Starting at 1 makes each later Add weigh this copy as a single reading.
			_accCount = 1;
			_isInterpolated = toCopy._isInterpolated;
			_darkValue = toCopy.DarkValue;
			_area1 = toCopy.Area1;
			_area2 = toCopy.Area2;
			_ratio = toCopy.Ratio;
			_max = toCopy.MaxValue;
			_snr = toCopy.SignalToNoise;
			_mark = toCopy.Mark;
			_inputNum = toCopy.InputNum;
			_noise = toCopy.Noise;
			_temperature = toCopy.Temperature;
		}

		/// <summary>
		/// Builds a reading halfway between prev and curr, for example 12 at an index where prev
		/// holds 10 and curr 14, reading both through the indexer so each side's own averaging is
		/// divided out first. It is flagged as interpolated with the mark "!", and curr needs at
		/// least as many values as prev.
		/// </summary>
		public LifetimeData(LifetimeData prev, LifetimeData curr, DateTimeOffset timestamp)
		{
			_processSettings = prev._processSettings.Copy();
			_mcuSettings = prev._mcuSettings.Copy();
			_timestamp = timestamp;
			_accCount = 1;
			_inputNum = prev._inputNum;
			_mark = "!";
			_isInterpolated = true;
			_values = new Vector(prev._values.ToArray(false), true);
			for (var i = 0; i < prev._values.Count; i++)
			{
				_values[i] = (prev[i] + curr[i]) / 2.0;
			}
			_temperature = (prev.Temperature + curr.Temperature) / 2.0;
			_darkValue = CalcDarkValue(_values);
			_area1 = CalcArea1(_values);
			_area2 = CalcArea2(_values);
			_ratio = CalcRatio();
			_max = CalcMax(_values);
			_noise = CalcNoise(_values);
			_snr = CalcSNR();
		}

		public int InputNum
		{
			get { return _inputNum; }
		}

		/// <summary>
		/// Sums newData's stored fields into this one and counts it as one more reading; the
		/// timestamp keeps the later of the two and the mark takes newData's.
		/// </summary>
		public void Add(LifetimeData newData)
		{
			_accCount += 1;
			_values += newData._values;
			_darkValue += newData._darkValue;
			_area1 += newData._area1;
			_area2 += newData._area2;
			_ratio += newData._ratio;
			_max += newData._max;
			_snr += newData._snr;
			_noise += newData._noise;
			_temperature += newData._temperature;

			if (newData._timestamp > _timestamp)
				_timestamp = newData._timestamp;

			_mark = newData.Mark;
		}

		public string Mark
		{
			get { return _mark; }
		}

		public int AccCount => _accCount;

		public ProcessSettings ProcessSettings => _processSettings;

		public MCUSettings MCUSettings => _mcuSettings;

		public DateTimeOffset Timestamp => _timestamp;

		public double this[int index] => _values[index] / _accCount;

		public int Count => _values.Count;

		public bool IsInterpolated => _isInterpolated;

		public double DarkValue => _darkValue / _accCount;

		public Temperature Temperature => _temperature / _accCount;

		public double Noise => _noise / _accCount;

		public double Area1 => _area1 / _accCount;

		public double Area2 => _area2 / _accCount;

		public double Ratio => _ratio / _accCount;

		public double MaxValue => (_max / _accCount);

		public double SignalToNoise => _snr / _accCount;

		private double CalcDarkValue(Vector values)
		{
			double darkSum = 0;
			double darkCount = 0;
			// Averages indices from DarkStart up to, but not including, the value GetDarkCount
			// returns, capped at the vector length; with DarkStart 2 and 10 that is indices 2 to
			// 9. An empty range gives 0/0, which is NaN.
			for (var i = _processSettings.DarkStart; i < _processSettings.GetDarkCount(_mcuSettings) && i < values.Count; i++)
			{
				darkSum += values[i];
				darkCount += 1;
			}
			return darkSum / darkCount;
		}

		private double CalcArea1(Vector values)
		{
			double area = 0;
			// Area 1 runs from Area1Start up to where area 2 begins, so the two areas do not
			// overlap.
			for (var i = _processSettings.Area1Start; i < _processSettings.Area2Start && i < values.Count; i++)
			{
				area += values[i] - _darkValue;
			}
			return area;
		}

		private double CalcArea2(Vector values)
		{
			double area = 0;
			for (var i = _processSettings.Area2Start; i < _processSettings.Area2Stop && i < values.Count; i++)
			{
				area += values[i] - _darkValue;
			}
			return area;
		}

		private double CalcRatio()
		{
			// Area 2 as a percentage of area 1: areas 200 and 50 give 25.
			return 100 * (_area2 / _area1);
		}

		private double CalcMax(Vector values)
		{
			return values.Max;
		}

		private double CalcSNR()
		{
			return _area1 / _noise;
		}

		private double CalcNoise(Vector values)
		{
			var min = double.MaxValue;
			var max = double.MinValue;
			// Peak-to-peak spread over the dark range, starting at index 1 rather than DarkStart.
			for (var i = 1; i < _processSettings.GetDarkCount(_mcuSettings) && i < values.Count; i++)
			{
				if (values[i] < min)
					min = values[i];
				if (values[i] > max)
					max = values[i];
			}
			return max - min;
		}

		public double[] ToArray()
		{
			var results = _values / _accCount;
			return results.ToArray(false);
		}

		public PointXY[] ToPointArray()
		{
			var results = new PointXY[_values.Count];
			for (var i = 0; i < _values.Count; i++)
			{
				results[i] = new PointXY(i, _values[i] / _accCount);
			}
			return results;
		}
	}
}
