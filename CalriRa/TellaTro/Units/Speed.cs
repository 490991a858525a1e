/*
 * Stores a speed in meters per second and converts it, through a chain of properties, to meters
 * per minute and to inches per second, feet per second and feet per minute. Dividing Distance by
 * Time or TimeSpan produces it, and multiplying it by Time gives Distance back. Display text and
 * Local use meters per minute for Metric and feet per minute otherwise, chosen from
 * MathDefaults.DefaultUnitOptions. Empty speeds hold NaN and print as a dash.
 */
using System;

namespace CalriRa.TellaTro.Units {
	public struct Speed: IUnit {
		/// <summary>
		/// Built once in the static constructor. Empty returns a copy each time because Speed is a
		/// struct, so callers cannot alter the shared value.
		/// </summary>
		static Speed _empty;
		// Internal value.
		private double _mPerSec;

		static Speed() {
			_empty = new Speed();
			_empty.IsEmpty = true;
		}

		/// <summary>
		/// Create a speed from a value in meters per second.
		/// </summary>
		/// <param name="metersPerSecond">Value in meters per second.</param>
		public static Speed FromMetersPerSecond(double metersPerSecond) {
			return new Speed(metersPerSecond);
		}

		/// <summary>
		/// Create a speed from a value in feet per minute.
		/// </summary>
		/// <param name="feetPerMinute">Value in feet per minute.</param>
		public static Speed FromFeetPerMinute(double feetPerMinute) {
			// FeetPerMin writes down through FeetPerSec and InPerSec to meters, so 196.85 ft/min
			// becomes 3.2808 ft/s, then 39.37 in/s, then about 1 m/s.
			return new Speed { FeetPerMin = feetPerMinute };
		}

		public static Speed FromLocal(double localValue) {
			// Interprets the number in the unit Local currently names, so the same input means
			// m/min under Metric and ft/min otherwise.
			return new Speed { Local = localValue };
		}

		public Speed(double metersPerSecond) {
			_mPerSec = metersPerSecond;
		}

		public Speed(string metersPerSecond) {
			_mPerSec = double.Parse(metersPerSecond);
		}

		public Speed(TimeSpan time, Distance distance) {
			// Divides meters by total seconds; a zero duration gives an infinite or NaN speed from
			// double division.
			_mPerSec = distance.m / time.TotalSeconds;
		}

		public Speed(Time time, Distance distance) {
			_mPerSec = distance.m / time.TotalSeconds;
		}

		public static Speed Empty {
			get {
				return _empty;
			}
		}

		public double FeetPerMin {
			get { return FeetPerSec * 60; }
			private set { FeetPerSec = value * (1d / 60); }
		}

		public double FeetPerSec {
			get { return InPerSec * (1d / 12); }
			private set { InPerSec = value * 12; }
		}

		public double InPerSec {
			// Inches per meter, the reciprocal of the 0.0254 that the setter uses.
			get { return _mPerSec * 39.37007874015748; }
			private set { _mPerSec = value * 0.0254; }
		}

		public double mPerMin {
			get { return _mPerSec * 60; }
			private set { _mPerSec = value * (1d / 60); }
		}

		public double mPerSec {
			get { return _mPerSec; }
			private set { _mPerSec = value; }
		}

		public static Speed operator +(Speed L, Speed R) {
			// L is a by-value copy, so changing and returning it leaves the caller's operand
			// untouched; the other arithmetic operators rely on the same fact.
			L._mPerSec += R._mPerSec;
			return L;
		}

		public static Speed operator -(Speed L, Speed R) {
			L._mPerSec -= R._mPerSec;
			return L;
		}

		public static Speed operator *(Speed L, double R) {
			L._mPerSec *= R;
			return L;
		}

		public static Speed operator *(double L, Speed R) {
			R._mPerSec *= L;
			return R;
		}

		/// <summary>
		/// Meters equal m/s times seconds, so 2 m/s for 15 s gives 30 m.
		/// </summary>
		public static Distance operator *(Speed L, Time R) {
			return Distance.FromMeters(L._mPerSec * R.TotalSeconds);
		}

		public static double operator /(Speed L, Speed R) {
			return L._mPerSec / R._mPerSec;
		}

		public static Speed operator /(Speed L, double R) {
			L._mPerSec /= R;
			return L;
		}

		public static bool operator >(Speed L, Speed R) {
			return L._mPerSec > R._mPerSec;
		}

		public static bool operator <(Speed L, Speed R) {
			return L._mPerSec < R._mPerSec;
		}

		public static bool operator >=(Speed L, Speed R) {
			return L._mPerSec >= R._mPerSec;
		}

		public static bool operator <=(Speed L, Speed R) {
			return L._mPerSec <= R._mPerSec;
		}

		public static bool operator ==(Speed L, Speed R) {
			return L._mPerSec == R._mPerSec;
		}

		public static bool operator !=(Speed L, Speed R) {
			return L._mPerSec != R._mPerSec;
		}

		public override bool Equals(object obj) {
			return obj is Speed && (Speed)obj == this;
		}

		public override int GetHashCode() {
			return _mPerSec.GetHashCode();
		}

		public override string ToString() {
			return ToString(UnitPrecision.Normal);
		}

		#region " IUnit Implementation "
		public string ToString(UnitPrecision precision) {
			// Checked before unit selection so that NaN never reaches the number formatting.
			if (this.IsEmpty)
				return "-";
			switch (MathDefaults.DefaultUnitOptions) {
				case UnitOptions.Metric:
					switch (precision) {
						case UnitPrecision.Low:
							return mPerMin.ToString("N1") + Suffix;
						case UnitPrecision.Normal:
							return mPerMin.ToString("N2") + Suffix;
						case UnitPrecision.High:
							return mPerMin.ToString("N3") + Suffix;
					}
					break;
				case UnitOptions.Standard:
					switch (precision) {
						case UnitPrecision.Low:
							return FeetPerMin.ToString("N1") + Suffix;
						case UnitPrecision.Normal:
							return FeetPerMin.ToString("N2") + Suffix;
						case UnitPrecision.High:
							return FeetPerMin.ToString("N3") + Suffix;
					}
					break;
			}
			// Reached for an unknown unit option or for a precision outside the three handled
			// ones.
			return FeetPerMin.ToString("N3") + Suffix;
		}

		public string Suffix {
			get {
				switch (MathDefaults.DefaultUnitOptions) {
					case UnitOptions.Metric:
						return "m/Min";
					case UnitOptions.Standard:
						return "ft/Min";
				}
				return "";
			}
		}


		public string FormatString {
			get { return "N3"; }
		}

		public SIUnits UnitOfValue {
			get { return SIUnits.mPerSec; }
		}

		public bool IsEmpty {
			get {
				if (MathChecks.IsReal(_mPerSec))
					return false;
				return true;
			}
			set {
				if (value)
					_mPerSec = double.NaN;
			}
		}

		public UnitTypes UnitType {
			get { return UnitTypes.Speed; }
		}

		public double Value {
			get { return _mPerSec; }
			set { _mPerSec = value; }
		}

		public double Local {
			get {
				switch (MathDefaults.DefaultUnitOptions) {
					case UnitOptions.Metric:
						return mPerMin;
					case UnitOptions.Standard:
						return FeetPerMin;
				}
				return FeetPerMin;
			}
			set {
				switch (MathDefaults.DefaultUnitOptions) {
					case UnitOptions.Metric:
						mPerMin = value;
						break;
					case UnitOptions.Standard:
						FeetPerMin = value;
						break;
					default:
						FeetPerMin = value;
						break;
				}
			}
		}
		#endregion
	}
}
