using System;
using System.Diagnostics;

namespace CalriRa.TellaTro.Units {
	/// <summary>
	/// Time units.
	/// </summary>
	public struct Time {
		/// <summary>
		/// Holds a duration in seconds as a double. Empty holds NaN, while a default Time is zero.
		/// </summary>
		private static Time _empty; // static empty time
		private double _seconds;        // time in seconds (internal value)

		static Time() {
			_empty = new Time();
			_empty._seconds = double.NaN;
		}

		/// <summary>
		/// Empty Time.
		/// </summary>
		public static Time Empty {
			get {
				return _empty;
			}
		}

		/// <summary>
		/// Convert to a string representation.
		/// </summary>
		public override string ToString() {
			// Formats through AsTimeSpan, so the text shows the value rounded to 100 ns ticks.
			return AsTimeSpan.ToString();
		}	


		/// <summary>
		/// Create a time from a value represented in milliseconds.
		/// </summary>
		/// <param name="milliseconds">Value in milliseconds.</param>
		/// <returns>Time object created.</returns>
		public static Time FromMilliseconds(double milliseconds) {
			// 1500 ms becomes 1.5 s.
			return FromSeconds(milliseconds / 1000);
		}

		/// <summary>
		/// Create a time from a value represented in seconds.
		/// </summary>
		/// <param name="seconds">Value in seconds.</param>
		/// <returns>Time object created.</returns>
		public static Time FromSeconds(double seconds) {
			return new Time { _seconds = seconds };
		}

		/// <summary>
		/// Create a time from a value represented in minutes.
		/// </summary>
		/// <param name="minutes">Value in minutes.</param>
		/// <returns>Time object created.</returns>
		public static Time FromMinutes(double minutes) {
			return FromSeconds(minutes * 60);
		}

		/// <summary>
		/// Create a time from a value represented in hours.
		/// </summary>
		/// <param name="hours">Value in hours.</param>
		/// <returns>Time object created.</returns>
		public static Time FromHours(double hours) {
			// An hour is 3,600 seconds.
			return FromSeconds(hours * 60d * 60d);
		}

		/// <summary>
		/// Create a time from a value represented in days.
		/// </summary>
		/// <param name="days">Value in days.</param>
		/// <returns>Time object created.</returns>
		public static Time FromDays(double days) {
			// A day is 86,400 seconds.
			return FromSeconds(days * 60d * 60d * 24d);
		}

		/// <summary>
		/// Create a time object from TimeSpan.Ticks.
		/// </summary>
		/// <param name="ticks">Ticks to use.</param>
		/// <returns>Time object created.</returns>
		public static Time FromTimeSpanTicks(long ticks) {
			// Dividing as double keeps fractions of a second. TimeSpan.TicksPerSecond is
			// 10,000,000, so 5,000,000 ticks give 0.5 s.
			return FromSeconds(ticks / (double)TimeSpan.TicksPerSecond);
		}

		/// <summary>
		/// Create a Time object from Stopwatch.Ticks.
		/// </summary>
		/// <param name="ticks">Ticks to use.</param>
		/// <returns>Time object created.</returns>
		public static Time FromStopwatchTicks(long ticks) {
			// Stopwatch.Frequency is the timer's ticks per second and differs between machines.
			// Raw ticks convert correctly only on the machine that recorded them.
			return FromSeconds((double)ticks / Stopwatch.Frequency);
		}

		/// <summary>
		/// Create a time from a timespan.
		/// </summary>
		/// <param name="value">TimeSpan value to use for conversion.</param>
		public Time(TimeSpan value) {
			_seconds = value.TotalSeconds;
		}

		/// <summary>
		/// Returns true if time has a NaN value.
		/// </summary>
		public bool IsEmpty {
			// True for the NaN that Empty holds.
			get { return MathChecks.IsNotReal(_seconds); }
		}

		/// <summary>
		/// Gets the total time in TimeSpan.Ticks.
		/// </summary>
		public long TotalTimeSpanTicks {
			// Rounds to the nearest 100 ns tick, with Math.Round's default rule of sending halves
			// to the even neighbour. 0.25 s gives 2,500,000 ticks.
			get { return (long)Math.Round(_seconds * TimeSpan.TicksPerSecond); }
		}

		/// <summary>
		/// Gets the total time in hardware seconds (Stopwatch.Ticks).
		/// </summary>
		public long TotalStopwatchTicks {
			// Uses the local Stopwatch.Frequency, so the count matches only this machine's timer.
			get { return (long)Math.Round(_seconds * Stopwatch.Frequency); }
		}

		/// <summary>
		/// Gets the total number of milliseconds represented.
		/// </summary>
		public double TotalMilliseconds {
			get { return _seconds * 1000; }
		}

		/// <summary>
		/// Gets the total number of seconds represented.
		/// </summary>
		public double TotalSeconds {
			get { return _seconds; }
		}

		/// <summary>
		/// Gets the total number of minutes represented.
		/// </summary>
		public double TotalMinutes {
			get { return _seconds / 60d; }
		}

		/// <summary>
		/// Gets the total number of hours represented.
		/// </summary>
		public double TotalHours {
			get { return _seconds / (60d * 60d); }
		}

		/// <summary>
		/// Gets the total number of days represented.
		/// </summary>
		public double TotalDays {
			get { return _seconds / (60d * 60d * 24d); }
		}

		/// <summary>
		/// Gets Total Timespan Ticks and creates a TimeSpan object.
		/// </summary>
		public TimeSpan AsTimeSpan {
			get {
				// Keeps full tick precision, unlike the explicit conversion to TimeSpan.
				return new TimeSpan(TotalTimeSpanTicks);
			}
		}

		/// <summary>
		/// Convert a Time to a TimeSpan from its total seconds.
		/// </summary>
		/// <param name="value">Time to convert from.</param>
		/// <returns>TimeSpan that represents input.</returns>
		public static explicit operator TimeSpan(Time value) {
			// On .NET Framework, TimeSpan.FromSeconds rounds to whole milliseconds and throws
			// ArgumentException for NaN. An empty Time therefore cannot be cast, and
			// sub-millisecond detail is lost.
			return TimeSpan.FromSeconds(value._seconds);
		}

		/// <summary>
		/// Create a Time object from a TimeSpan.
		/// </summary>
		/// <param name="value">Timespan to convert from.</param>
		/// <returns>Time that represents input.</returns>
		public static explicit operator Time(TimeSpan value) {
			// TotalSeconds is a double, so tick precision holds within a double's resolution.
			return Time.FromSeconds(value.TotalSeconds);
		}

		/// <summary>
		/// Add a time to a DateTimeOffset.
		/// </summary>
		/// <param name="L">Left side DatetimeOffset object to add too.</param>
		/// <param name="R">Right side Time object.</param>
		/// <returns>The sum of L and R as DateTimeOffset object.</returns>
		public static DateTimeOffset operator +(DateTimeOffset L, Time R) {
			// Adds the tick-rounded duration. A negative Time moves the offset backwards.
			return L + R.AsTimeSpan;
		}

		/// <summary>
		/// Add two times together.
		/// </summary>
		/// <param name="L">Left side Time object.</param>
		/// <param name="R">Right side Time object.</param>
		/// <returns>The sum of L and R as Time object.</returns>
		public static Time operator +(Time L, Time R) {
			return Time.FromSeconds(L._seconds + R._seconds);
		}

		/// <summary>
		/// Subtract one time from another. Internally does L-R.
		/// </summary>
		/// <param name="L">Left side Time object. Time to subtract from.</param>
		/// <param name="R">Right side Time object.</param>
		/// <returns>The difference of L and R as Time object.</returns>
		public static Time operator -(Time L, Time R) {
			return Time.FromSeconds(L._seconds - R._seconds);
		}

		/// <summary>
		/// Negate a time value. Internally does -R.
		/// </summary>
		/// <param name="value">Value to negate.</param>
		/// <returns>The negation of value as a Time object.</returns>
		public static Time operator -(Time value) {
			return Time.FromSeconds(-value._seconds);
		}

		/// <summary>
		/// Multiply a time by a value. Internally does L * R.
		/// </summary>
		/// <param name="L">Time to multiply.</param>
		/// <param name="R">Value to multiply by.</param>
		/// <returns>The product of L and R as Time object.</returns>
		public static Time operator *(Time L, double R) {
			return Time.FromSeconds(L._seconds * R);
		}

		/// <summary>
		/// Multiply a time by a value. Internally does L * R.
		/// </summary>
		/// <param name="L">Value to multiply by.</param>
		/// <param name="R">Time value to multiply.</param>
		/// <returns>The product of L and R as Time object.</returns>
		public static Time operator *(double L, Time R) {
			return Time.FromSeconds(L * R._seconds);
		}

		/// <summary>
		/// Divide one time by another time. Internally does L / R.
		/// </summary>
		/// <param name="L">Time value to divide.</param>
		/// <param name="R">Time value to divide by.</param>
		/// <returns>The quotient of L and R as a double.</returns>
		public static double operator /(Time L, Time R) {
			// A ratio of two durations. A zero divisor yields infinity or NaN.
			return L._seconds / R._seconds;
		}

		/// <summary>
		/// Divide one time by a value. Internally does L / R.
		/// </summary>
		/// <param name="L">Time value to divide.</param>
		/// <param name="R">Value to divide by.</param>
		/// <returns>The quotient of L and R as a Time object.</returns>
		public static Time operator /(Time L, double R) {
			return Time.FromSeconds(L._seconds / R);
		}

		/// <summary>
		/// Create a time representing the absolute value of the input.
		/// </summary>
		/// <param name="value">Value to take absolute value of.</param>
		/// <returns>A Time representing the absolute value of the input.</returns>
		public static Time Abs(Time value) {
			return Time.FromSeconds(Math.Abs(value._seconds));
		}

		/// <summary>
		/// Compare two time values and return the lower value.
		/// </summary>
		/// <param name="value1">First Time value to compare.</param>
		/// <param name="value2">Second Time to compare.</param>
		/// <returns>The lower of the two Time inputs.</returns>
		public static Time Min(Time value1, Time value2) {
			// Math.Min returns NaN when either input is NaN, so an empty input gives an empty
			// result.
			return Time.FromSeconds(Math.Min(value1._seconds, value2._seconds));
		}

		/// <summary>
		/// Compare two time values and return the higher value.
		/// </summary>
		/// <param name="value1">First Time value to compare.</param>
		/// <param name="value2">Second time value to compare.</param>
		/// <returns>The higher of the two Time inputs.</returns>
		public static Time Max(Time value1, Time value2) {
			// As with Min, a NaN on either side makes the result empty.
			return Time.FromSeconds(Math.Max(value1._seconds, value2._seconds));
		}

		/// <summary>
		/// Left side value is higher than the right side value.
		/// </summary>
		/// <param name="L">Left side time.</param>
		/// <param name="R">Right side time.</param>
		/// <returns>True if left side is higher than right side. False otherwise.</returns>
		public static bool operator >(Time L, Time R) {
			// Any comparison with an empty time is false.
			return L._seconds > R._seconds;
		}

		/// <summary>
		/// Left side value is lower than the right side value.
		/// </summary>
		/// <param name="L">Left side time.</param>
		/// <param name="R">Right side time.</param>
		/// <returns>True if left side is lower than right side. False otherwise.</returns>
		public static bool operator <(Time L, Time R) {
			return L._seconds < R._seconds;
		}

		/// <summary>
		/// Left side value is higher than or equal to the right side value.
		/// </summary>
		/// <param name="L">Left side time.</param>
		/// <param name="R">Right side time.</param>
		/// <returns>True if left side is higher than or equal to right side. False otherwise.</returns>
		public static bool operator >=(Time L, Time R) {
			return L._seconds >= R._seconds;
		}

		/// <summary>
		/// Left side value is lower than or equal to the right side value.
		/// </summary>
		/// <param name="L">Left side time.</param>
		/// <param name="R">Right side time.</param>
		/// <returns>True if left side is lower than or equal to right side. False otherwise.</returns>
		public static bool operator <=(Time L, Time R) {
			return L._seconds <= R._seconds;
		}

		/// <summary>
		/// Left side value is equal to right side value.
		/// </summary>
		/// <param name="L">Left side time.</param>
		/// <param name="R">Right side time.</param>
		/// <returns>True if left side is equal to right side. False otherwise.</returns>
		public static bool operator ==(Time L, Time R) {
			// NaN is unequal to everything, so Empty == Empty and Empty.Equals(Empty) are both
			// false.
			return L._seconds == R._seconds;
		}

		/// <summary>
		/// Left side value is not equal to right side value.
		/// </summary>
		/// <param name="L">Left side time.</param>
		/// <param name="R">Right side time.</param>
		/// <returns>True if left side is not equal to right side. False otherwise.</returns>
		public static bool operator !=(Time L, Time R) {
			return L._seconds != R._seconds;
		}

		public override bool Equals(object obj) {
			return obj is Time && (Time)obj == this;
		}

		public override int GetHashCode() {
			return _seconds.GetHashCode();
		}
	}
}
