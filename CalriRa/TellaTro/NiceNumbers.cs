using System;

namespace CalriRa.TellaTro
{
	/// <summary>
	/// Chooses evenly spaced axis divisions that land on whole multiples of a readable step. The
	/// double counterpart of NiceTimes.
	/// </summary>
	public class NiceNumbers : INiceNumbers
	{
		private readonly double[] _roundingValues;

		private readonly double _rawMin;
		private readonly double _rawMax;

		private readonly double _min;
		private readonly double _max;
		private readonly int _divisions;
		private readonly double _divSpan;

		/// <param name="roundingValues">Step mantissas, such as 0.2, 0.5, 1, 2, 5; each is tried
		/// scaled by powers of ten.</param>
		public NiceNumbers(double min, double max, int desiredDivisions, double[] roundingValues)
		{
			_roundingValues = roundingValues;

			if (max < min)
			{
				double temp = max;
				max = min;
				min = temp;
			}

			_rawMin = min;
			_rawMax = max;

			_divSpan = FindGoodRoundingMultiple(min, max, desiredDivisions, roundingValues);

			//can't even find a _divSpan, not enough data
			if (MathChecks.IsNotReal(_divSpan))
			{
				_divSpan = 0;
				_min = _rawMin;
				_max = _rawMax;
				_divisions = 0;
			}
			else
			{
				// Snapping min down and max up widens the range outward. For example, 0.03 to 9.7
				// with a step of 1 becomes 0 to 10, giving 10 divisions.
				_min = Math.Floor(_rawMin / _divSpan) * _divSpan;
				_max = Math.Ceiling(_rawMax / _divSpan) * _divSpan;
				_divisions = (int)Math.Round((_max - _min) / _divSpan);
			}
		}

		/// <summary>
		/// Returns a finer set whose step divides the current step evenly, so the existing ticks
		/// stay on the new grid. The multiple is clamped to [1, maxMultiple] and then raised until
		/// both conditions hold or it passes maxMultiple.
		/// </summary>
		public INiceNumbers GetMorePreciseDivisions(bool useRawMinMax, int multiple, int maxMultiple)
		{
			// Without a step there is nothing to refine.
			if (_divisions <= 0)
				return this;

			multiple = MathChecks.Limit(multiple, 1, maxMultiple);

			NiceNumbers temp;
			if (useRawMinMax)
				temp = new NiceNumbers(_rawMin, _rawMax, _divisions * multiple, _roundingValues);
			else
				temp = new NiceNumbers(_min, _max, _divisions * multiple, _roundingValues);

			// The ratio of old to new step is compared to the nearest whole number with a small
			// tolerance, since steps such as 0.2 are not exact in binary.
			while (((temp._divisions == _divisions) || (Math.Abs(Math.Round(_divSpan / temp._divSpan) - _divSpan / temp._divSpan) > 1e-9)) && multiple <= maxMultiple)
			{
				multiple++;
				if (useRawMinMax)
					temp = new NiceNumbers(_rawMin, _rawMax, _divisions * multiple, _roundingValues);
				else
					temp = new NiceNumbers(_min, _max, _divisions * multiple, _roundingValues);
			}

			return temp;
		}

		public double RawMinDouble { get { return _rawMin; } }

		public double RawMaxDouble { get { return _rawMax; } }

		public double Min { get { return _min; } }

		public double Max { get { return _max; } }

		public double DivSpan { get { return _divSpan; } }

		public double[] GetAllDivisions()
		{
			if (_divisions <= 0)
				return new double[0];

			// Both end ticks are included.
			double[] ans = new double[_divisions + 1];
			for (int i = 0; i < ans.Length; i++)
			{
				ans[i] = _min + _divSpan * i;
			}

			return ans;
		}

		/// <summary>
		/// Tries every rounding value scaled by the power of ten of span/desiredDivisions and the
		/// powers either side, and returns the step whose division count over the span is nearest
		/// desiredDivisions. Returns NaN when max &lt;= min or the range is not real.
		/// </summary>
		public static double FindGoodRoundingMultiple(double min, double max, int desiredDivisions, double[] roundingValues)
		{
			double span = max - min;
			if (!(span > 0) || MathChecks.IsNotReal(span) || desiredDivisions <= 0)
				return double.NaN;

			double exponent = Math.Floor(Math.Log10(span / desiredDivisions));

			double minDiff = double.NaN;
			double minDiffMulti = double.NaN;
			for (int power = -1; power <= 1; power++)
			{
				for (int i = 0; i < roundingValues.Length; i++)
				{
					double step = roundingValues[i] * Math.Pow(10, exponent + power);
					double aDiff = Math.Abs(desiredDivisions - span / step);
					// The <= comparison lets a later, coarser candidate win a tie.
					if (aDiff <= minDiff || double.IsNaN(minDiff))
					{
						minDiff = aDiff;
						minDiffMulti = step;
					}
				}
			}

			return minDiffMulti;
		}
	}
}
