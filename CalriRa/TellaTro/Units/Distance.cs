/*
 * Stores a length as a double in meters and converts on demand to millimeters, inches and feet,
 * through named properties or an indexer keyed by DistanceProperties. Arithmetic and comparisons
 * act on the meter value, and dividing by time or speed produces Speed or Time. Display text and
 * Local follow MathDefaults.DefaultUnitOptions: millimeters for Metric, inches otherwise. Empty
 * stores NaN, and IsEmpty is true whenever MathChecks.IsReal rejects the value.
 */
using CalriRa.TellaTro.Units;
using System;

namespace CalriRa.TellaTro.Units {
	public struct Distance : IUnit {
		private double _meters;

		public Distance(double meters) {
			_meters = meters;
		}

		/// <summary>
		/// double.Parse uses the current culture and throws on malformed or null text.
		/// </summary>
		public Distance(string meters) {
			_meters = double.Parse(meters);
		}

		/// <summary>
		/// Create a distance from a value in meters.
		/// </summary>
		/// <param name="meters">Value in meters.</param>
		public static Distance FromMeters(double meters) {
			return new Distance(meters);
		}

		/// <summary>
		/// Create a distance from a value in inches.
		/// </summary>
		/// <param name="inches">Value in inches.</param>
		public static Distance FromInches(double inches) {
			// The Inches setter converts into meters, so 10 inches becomes 0.254 m.
			return new Distance { Inches = inches };
		}

		public static Distance Empty {
			get {
				return new Distance { IsEmpty = true };
			}
		}

		public double this[DistanceProperties property] {
			get {
				// Any property outside the four handled ones reads as meters. The setter below
				// ignores such properties and leaves the value unchanged.
				return property switch {
					DistanceProperties.Meters => this.m,
					DistanceProperties.MilliMeters => mm,
					DistanceProperties.Inches => Inches,
					DistanceProperties.Feet => Feet,
					_ => this.m,
				};
			}
			set {
				switch (property) {
					case DistanceProperties.Meters:
						this.m = value;
						break;
					case DistanceProperties.MilliMeters:
						mm = value;
						break;
					case DistanceProperties.Inches:
						Inches = value;
						break;
					case DistanceProperties.Feet:
						Feet = value;
						break;
					default:
						break;
				}
			}
		}

		public double Inches {
			get { return _meters / 0.0254; }
			set { _meters = value * 0.0254; }
		}

		public double Feet {
			// One foot is 12 inches, or 0.3048 m, so 1 m reads as about 3.2808 ft.
			get { return _meters / (12d * 0.0254); }
			set { _meters = value * (12d * 0.0254); }
		}

		public double mm {
			get { return _meters * 1000; }
			set { _meters = value / 1000d; }
		}

		public double m {
			get { return _meters; }
			set { _meters = value; }
		}

		public static Distance operator +(Distance L, Distance R) {
			return new Distance(L._meters + R._meters);
		}

		public static Distance operator -(Distance L, Distance R) {
			return new Distance(L._meters - R._meters);
		}

		public static Distance operator *(Distance L, double R) {
			return new Distance(L._meters * R);
		}

		public static Distance operator *(double L, Distance R) {
			return new Distance(L * R._meters);
		}

		public static double operator /(Distance L, Distance R) {
			return L._meters / R._meters;
		}

		/// <summary>
		/// Divides meters by the span's total seconds, so 100 m over 20 s gives 5 m/s. A zero span
		/// gives an infinite or NaN speed from double division.
		/// </summary>
		public static Speed operator /(Distance L, TimeSpan R) {
			return new Speed(R, L);
		}

		public static Speed operator /(Distance L, Time R) {
			return new Speed(R, L);
		}

		/// <summary>
		/// Seconds equal meters divided by meters per second, so 30 m at 2 m/s is 15 s.
		/// </summary>
		public static Time operator /(Distance L, Speed R) {
			return Time.FromSeconds(L._meters / R.mPerSec);
		}

		public static bool operator >(Distance L, Distance R) {
			return L._meters > R._meters;
		}

		public static bool operator <(Distance L, Distance R) {
			return L._meters < R._meters;
		}

		public static bool operator >=(Distance L, Distance R) {
			return L._meters >= R._meters;
		}

		public static bool operator <=(Distance L, Distance R) {
			return L._meters <= R._meters;
		}

		public static bool operator ==(Distance L, Distance R) {
			// Compares raw doubles, so two Empty (NaN) distances are never equal; test emptiness
			// with IsEmpty.
			return L._meters == R._meters;
		}

		public static bool operator !=(Distance L, Distance R) {
			return L._meters != R._meters;
		}

		public override bool Equals(object obj) {
			return obj is Distance && (Distance)obj == this;
		}

		public override int GetHashCode() {
			return _meters.GetHashCode();
		}

		public override string ToString() {
			return ToString(UnitPrecision.Normal);
		}

		#region " IUnit Implementation "
		public string ToString(UnitPrecision precision) {
			// Metric prints millimeters and Standard prints inches. Any other option, or a
			// precision outside Low, Normal and High, falls through to inches with three decimals.
			// For example, 0.0254 m prints as 25mm under Metric at Normal precision.
			switch (MathDefaults.DefaultUnitOptions) {
				case UnitOptions.Metric:
					switch (precision) {
						case UnitPrecision.Low:
							return mm.ToString("N0") + Suffix;
						case UnitPrecision.Normal:
							return mm.ToString("N0") + Suffix;
						case UnitPrecision.High:
							return mm.ToString("N1") + Suffix;
					}
					break;
				case UnitOptions.Standard:
					switch (precision) {
						case UnitPrecision.Low:
							return Inches.ToString("N0") + Suffix;
						case UnitPrecision.Normal:
							return Inches.ToString("N3") + Suffix;
						case UnitPrecision.High:
							return Inches.ToString("N4") + Suffix;
					}
					break;
			}
			return Inches.ToString("N3") + Suffix;
		}

		public string Suffix {
			get {
				return MathDefaults.DefaultUnitOptions switch {
					UnitOptions.Metric => "mm",
					UnitOptions.Standard => "\"",
					_ => "",
				};
			}

		}

		public SIUnits UnitOfValue {
			get { return SIUnits.m; }
		}

		public bool IsEmpty {
			get {
				if (MathChecks.IsReal(_meters))
					return false;
				return true;
			}
			set {
				// Setting false does nothing; an empty distance becomes non-empty only when a new
				// value is assigned.
				if (value)
					_meters = double.NaN;
			}
		}

		public UnitTypes UnitType {
			get { return UnitTypes.Distance; }
		}

		public double Value {
			get { return _meters; }
			set { _meters = value; }
		}

		public double Local {
			get {
				return MathDefaults.DefaultUnitOptions switch {
					UnitOptions.Metric => mm,
					UnitOptions.Standard => this.Inches,
					_ => this.Inches,
				};
			}
			// Converts from the configured unit into meters, so assigning 25.4 under Metric stores
			// 0.0254 m.
			set {
				switch (MathDefaults.DefaultUnitOptions) {
					case UnitOptions.Metric:
						mm = value;
						break;
					case UnitOptions.Standard:
						Inches = value;
						break;
					default:
						Inches = value;
						break;
				}
			}
		}
		#endregion
	}
}
