/*
 * Picks tidy axis ticks for a time range: the constructor clamps and orders the two ends, picks a
 * step from a list of rounding values, then widens the range outward to whole multiples of that
 * step. Steps are counted from local midnight of the day the type was first used, so an hourly
 * step lands on whole hours. The results are exposed as DateTimeOffset values or as file-time
 * doubles. GetMorePreciseDivisions builds a finer instance whose step divides this one's step
 * evenly.
 */
using CalriRa.TellaTro.Units;
using System;
using System.Linq;

namespace CalriRa.TellaTro
{
	public class NiceTimes : INiceNumbers
	{
		/// <summary>
		/// Candidate steps from 0.1 s up to one week; the same-ends case uses the first entry as
		/// its padding.
		/// </summary>
		public static readonly Time[] DefaultRoundingValues = new Time[]
		{
			Time.FromSeconds(0.1),
			Time.FromSeconds(0.25),
			Time.FromSeconds(1),
			Time.FromSeconds(5),
			Time.FromSeconds(15),
			Time.FromSeconds(30),
			Time.FromMinutes(1),
			Time.FromMinutes(5),
			Time.FromMinutes(15),
			Time.FromMinutes(30),
			Time.FromHours(1),
			Time.FromHours(3),
			Time.FromHours(6),
			Time.FromHours(12),
			Time.FromDays(1),
			Time.FromDays(7)
		};

		/// <summary>
		/// Floor that both ends are clamped to; getters report any end at or below it as NaN.
		/// </summary>
		private static readonly DateTimeOffset _absoluteMinTime = new DateTimeOffset(1602, 01, 01, 0, 0, 0, DateTimeOffset.Now.Offset);
		/// <summary>
		/// Origin for all step arithmetic, set once by the static constructor to midnight of the
		/// current local day.
		/// </summary>
		private static readonly DateTimeOffset _referenceDateTime;

		private readonly Time[] _roundingValues;

		/// <summary>
		/// Clamped and ordered input, kept so GetMorePreciseDivisions can start again from the
		/// unrounded range.
		/// </summary>
		private readonly DateTimeOffset _rawMin;
		private readonly DateTimeOffset _rawMax;
		private readonly int _rawDivisions;

		/// <summary>
		/// Rounded result: _min and _max are whole multiples of _divSpan from the origin, and
		/// _divisions steps span them.
		/// </summary>
		private readonly DateTimeOffset _min;
		private readonly DateTimeOffset _max;
		private readonly int _divisions;
		private readonly Time _divSpan;

		static NiceTimes()
		{
			DateTimeOffset now = DateTimeOffset.Now;
			_referenceDateTime = new DateTimeOffset(now.Year, now.Month, now.Day, 0, 0, 0, now.Offset);
		}

		public NiceTimes(DateTimeOffset min, DateTimeOffset max, int desiredDivisions)
		{
			_roundingValues = DefaultRoundingValues;

			if (min < _absoluteMinTime)
				min = _absoluteMinTime;
			if (max < _absoluteMinTime)
				max = _absoluteMinTime;

			// Reversed ends are swapped through file times, so the rest of the constructor can
			// rely on min <= max.
			if (max < min)
			{
				long minFileTime = min.ToFileTime();
				long maxFileTime = max.ToFileTime();
				max = DateTimeOffset.FromFileTime(Math.Max(minFileTime, maxFileTime));
				min = DateTimeOffset.FromFileTime(Math.Min(minFileTime, maxFileTime));
			}


			_rawMin = min;
			_rawMax = max;
			_rawDivisions = desiredDivisions;

			// A zero-width range gets one smallest step of padding each side, giving 2 divisions;
			// a range pinned at the floor is moved to the current time first.
			if (max == min)
			{
				if (min <= _absoluteMinTime)
				{
					min = DateTimeOffset.Now;
					max = min;
				}

				_divSpan = _roundingValues[0];
				_min = min + -_divSpan;
				_max = max + _divSpan;
				_divisions = 2;
				return;
			}

			// Example: a one-hour range with 10 wanted divisions gives a 5 min step, with min and
			// max widened outward to whole 5 min marks.
			_divSpan = FindGoodRoundingMultiple(min, max, desiredDivisions);

			//can't even find a _divSpan, not enough data
			if (_divSpan.IsEmpty)
			{
				_divSpan = Time.FromSeconds(0);
				_min = _rawMin;
				_max = _rawMax;
				_divisions = 0;
			}
			else
			{
				_min = TimeToDateTime(FloorToMultiple(DateTimeToTime(_rawMin), _divSpan));
				_max = TimeToDateTime(CeilingToMultiple(DateTimeToTime(_rawMax), _divSpan));
				// The cast truncates the ratio; after floor and ceiling it should already be close
				// to a whole number.
				double divisions = new Time(_max - _min) / _divSpan;
				_divisions = (int)divisions;
			}
		}

		/// <summary>
		/// Same flow as the constructor above, but with a caller-supplied list of steps, which
		/// GetMorePreciseDivisions passes along.
		/// </summary>
		public NiceTimes(DateTimeOffset min, DateTimeOffset max, int desiredDivisions, Time[] roundingValues)
		{
			_roundingValues = roundingValues;

			if (min < _absoluteMinTime)
				min = _absoluteMinTime;
			if (max < _absoluteMinTime)
				max = _absoluteMinTime;

			if (max <= min)
			{
				long minFileTime = min.ToFileTime();
				long maxFileTime = max.ToFileTime();
				max = DateTimeOffset.FromFileTime(Math.Max(minFileTime, maxFileTime));
				min = DateTimeOffset.FromFileTime(Math.Min(minFileTime, maxFileTime));
			}

			_rawMin = min;
			_rawMax = max;
			_rawDivisions = desiredDivisions;

			if (max == min)
			{
				if (min == _absoluteMinTime)
				{
					min = DateTimeOffset.Now;
					max = min;
				}
				_divSpan = _roundingValues[0];
				_min = min + -_divSpan;
				_max = max + _divSpan;
				_divisions = 2;
				return;
			}

			_divSpan = FindGoodRoundingMultiple(min, max, desiredDivisions);
			_min = TimeToDateTime(FloorToMultiple(DateTimeToTime(_rawMin), _divSpan));
			_max = TimeToDateTime(CeilingToMultiple(DateTimeToTime(_rawMax), _divSpan));
			double divisions = new Time(_max - _min) / _divSpan;
			_divisions = (int)divisions;
		}

		/// <summary>
		/// Offset from the origin, so flooring and ceiling work on the distance from local
		/// midnight.
		/// </summary>
		private Time DateTimeToTime(DateTimeOffset dateTime)
		{
			return new Time(dateTime - _referenceDateTime);
		}

		private DateTimeOffset TimeToDateTime(Time time)
		{
			// An empty time maps to the floor date, which the double getters then report as NaN.
			if (time.IsEmpty)
				return _absoluteMinTime;

			return _referenceDateTime + time;
		}

		public INiceNumbers GetMorePreciseDivisions(bool useRawMinMax, int multiple, int maxMultiple)
		{
			// A step whose seconds fail the check is returned unchanged, as a copy built from the
			// rounded range.
			if (MathChecks.IsNotReal(_divSpan.TotalSeconds))
				return new NiceTimes(_min, _max, _divisions, _roundingValues);

			multiple = MathChecks.Limit(multiple, 1, maxMultiple);

			NiceTimes finer;
			if (useRawMinMax)
				finer = new NiceTimes(_rawMin, _rawMax, _divisions * multiple, _roundingValues);
			else
				finer = new NiceTimes(_min, _max, _divisions * multiple, _roundingValues);

			// Retries with a larger multiple while the division count stays the same or the old
			// step is not a whole multiple of the new one; for example, 0.25 s over 0.1 s gives
			// 2.5 and is rejected. The last attempt is returned even if multiple runs past
			// maxMultiple.
			while (((finer._divisions == _divisions) || (Math.Round(_divSpan / finer._divSpan) != _divSpan / finer._divSpan)) && multiple <= maxMultiple)
			{
				multiple++;
				if (useRawMinMax)
					finer = new NiceTimes(_rawMin, _rawMax, _divisions * multiple, _roundingValues);
				else
					finer = new NiceTimes(_min, _max, _divisions * multiple, _roundingValues);
			}

			return finer;
		}

		public Time[] RoundingValues
		{
			get { return _roundingValues; }
		}

		//returns _rawMin
		public DateTimeOffset RawMin { get { return _rawMin; } }

		//returns _rawMax
		public DateTimeOffset RawMax { get { return _rawMax; } }

		//returns _rawMin in double, DateTimeOffset.FileTime
		public double RawMinDouble
		{
			get
			{
				if (_rawMin <= _absoluteMinTime)
					return double.NaN;
				return _rawMin.ToFileTime();
			}
		}

		//returns _rawMax in double, DateTimeOffset.FileTime
		public double RawMaxDouble
		{
			get
			{
				if (_rawMax <= _absoluteMinTime)
					return double.NaN;
				return _rawMax.ToFileTime();
			}
		}

		//returns _rawDivisions
		public int RequestedDivisions { get { return _rawDivisions; } }

		//returns _min
		public DateTimeOffset MinAsDateTimeOffset { get { return _min; } }

		//returns _max
		public DateTimeOffset MaxAsDateTimeOffset { get { return _max; } }

		//returns _min in double, DateTimeOffset.FileTime
		public double Min
		{
			get
			{
				if (_min <= _absoluteMinTime)
					return double.NaN;
				return _min.ToFileTime();
			}
		}

		//returns _max in double, DateTimeOffset.FileTime
		public double Max
		{
			get
			{
				if (_max <= _absoluteMinTime)
					return double.NaN;
				return _max.ToFileTime();
			}
		}

		//returns _divisions
		public int Divisions { get { return _divisions; } }

		//returns _divSpan
		public Time DivSpanAsTime { get { return _divSpan; } }

		//returns _divSpan in double, as ticks
		public double DivSpan { get { return _divSpan.TotalTimeSpanTicks; } }

		/// <summary>
		/// Returns _divisions + 1 tick positions from _min in steps of _divSpan, or an empty array
		/// when there are no divisions.
		/// </summary>
		public DateTimeOffset[] GetAllDivisionsAsDateTimeOffset()
		{
			if (_divisions <= 0)
				return new DateTimeOffset[0];

			DateTimeOffset[] ans = new DateTimeOffset[_divisions + 1];
			for (int i = 0; i < ans.Length; i++)
			{
				ans[i] = _min + _divSpan * i;
			}

			return ans;
		}

		public double[] GetAllDivisions()
		{
			if (_divisions <= 0)
				return new double[0];

			double[] ans = new double[_divisions + 1];
			for (int i = 0; i < ans.Length; i++)
			{
				ans[i] = (_min + _divSpan * i).ToFileTime();
			}

			return ans;
		}

		/// <summary>
		/// The ratio is rounded and scaled back up; with value 37 s and multiple 15 s, Round gives
		/// 30 s, Floor gives 30 s and Ceiling gives 45 s.
		/// </summary>
		public static Time RoundToMultiple(Time value, Time multiple)
		{
			return Math.Round(value / multiple) * multiple;
		}

		public static Time FloorToMultiple(Time value, Time multiple)
		{
			return Math.Floor(value / multiple) * multiple;
		}

		public static Time CeilingToMultiple(Time value, Time multiple)
		{
			return Math.Ceiling(value / multiple) * multiple;
		}

		public static Time FindGoodRoundingMultiple(DateTimeOffset min, DateTimeOffset max, int desiredDivisions)
		{
			return FindGoodRoundingMultiple(min, max, desiredDivisions, DefaultRoundingValues);
		}

		/// <summary>
		/// Scores each candidate by how far span / candidate is from desiredDivisions and keeps the
		/// closest. Ties go to the later entry because of the &lt;= test, and an exact match stops
		/// the search.
		/// </summary>
		public static Time FindGoodRoundingMultiple(DateTimeOffset min, DateTimeOffset max, int desiredDivisions, Time[] roundingValues)
		{
			if (max <= min)
				return Time.Empty;

			Time span = new Time(max - min);

			// The rough step is then snapped to the winning candidate, so the final step can be
			// several candidates long.
			Time approxMultiple = span / desiredDivisions;

			double minDiff = double.NaN;
			Time minDiffMulti = Time.Empty;
			for (int i = 0; i < roundingValues.Length; i++)
			{
				double newDivisions = span / roundingValues[i];
				double aDiff = Math.Abs(desiredDivisions - newDivisions);
				if (aDiff == 0)
				{
					minDiffMulti = roundingValues[i];
					break;
				}
				else if (aDiff <= minDiff || double.IsNaN(minDiff))
				{
					minDiff = aDiff;
					minDiffMulti = roundingValues[i];
				}
			}

			// Reached when max <= min is ruled out but no candidate was picked, as with an empty
			// roundingValues array.
			if (minDiffMulti.IsEmpty)
				return Time.Empty;

			Time finalAns = RoundToMultiple(approxMultiple, minDiffMulti);
			// A rough step under half the candidate rounds to zero, so ceiling is used instead to
			// keep at least one candidate.
			if (finalAns.IsEmpty || finalAns.TotalSeconds <= 0)
				return CeilingToMultiple(approxMultiple, minDiffMulti);

			return finalAns;
		}

	}
}
