/*
 * Holds a frequency in hertz. Values come only from the From factories and the operators, since
 * every setter is private. The operators tie it to other units: frequency times Time gives a cycle
 * count, Wavelength times frequency gives Speed, and Speed over frequency gives Wavelength.
 * ToString scales to the largest prefix the value strictly exceeds, while Local and Suffix follow
 * MathDefaults.DefaultFrequencyProperty.
 */
using System;

namespace CalriRa.TellaTro.Units {
	public struct Frequency {
		private double _hz;

		public static Frequency FromHz(double value) {
			return new Frequency { _hz = value };
		}

		public static Frequency FromGHz(double value) {
			return new Frequency { _hz = value * 1E9 };
		}

		public static Frequency FromMHz(double value) {
			return new Frequency { _hz = value * 1E6 };
		}

		public static Frequency FromHz(string value) {
			return FromHz(double.Parse(value));
		}

		/// <summary>
		/// Divides a count by a duration in seconds, so 50 counts in 2 s give 25 Hz; a zero
		/// duration yields infinity or NaN.
		/// </summary>
		public static Frequency FromCount(double count, Time time) {
			return FromHz(count / time.TotalSeconds);
		}

		public double this[FrequencyProperties property] {
			get {
				return property switch {
					FrequencyProperties.Hz => _hz,
					FrequencyProperties.kHz => kHz,
					FrequencyProperties.MHz => MHz,
					FrequencyProperties.GHz => GHz,
					_ => _hz,
				};
			}
			// Private, so only members of this struct, such as Local, write through the indexer;
			// an unknown property is ignored.
			private set {
				switch (property) {
					case FrequencyProperties.Hz:
						_hz = value;
						break;
					case FrequencyProperties.kHz:
						kHz = value;
						break;
					case FrequencyProperties.MHz:
						MHz = value;
						break;
					case FrequencyProperties.GHz:
						GHz = value;
						break;
					default:
						break;
				}
			}
		}

		public double Hz {
			get { return _hz; }
			private set { _hz = value; }
		}

		public double kHz {
			get { return _hz / 1000; }
			private set { _hz = value * 1000; }
		}

		public double MHz {
			get { return _hz / 1E6; }
			private set { _hz = value * 1E6; }
		}

		public double GHz {
			get { return _hz / 1E9; }
			private set { _hz = value * 1E9; }
		}

		public double RadS {
			// Angular frequency is 2π times hertz, so 50 Hz reads as about 314.16 rad/s.
			get { return _hz * 2 * System.Math.PI; }
			private set { _hz = value / (2 * System.Math.PI); }
		}

		public static Frequency operator +(Frequency L, Frequency R) {
			return FromHz(L._hz + R._hz);
		}

		public static Frequency operator -(Frequency L, Frequency R) {
			return FromHz(L._hz - R._hz);
		}

		public static Frequency operator *(Frequency L, double R) {
			return FromHz(L._hz * R);
		}

		public static Frequency operator *(double L, Frequency R) {
			return FromHz(L * R._hz);
		}

		public static double operator *(Time L, Frequency R) {
			return L.TotalSeconds * R._hz;
		}

		public static double operator *(Frequency L, Time R) {
			return L._hz * R.TotalSeconds;
		}

		public static Speed operator *(Wavelength L, Frequency R) {
			return Speed.FromMetersPerSecond(L.Length.m * R._hz);
		}

		public static Wavelength operator /(Speed L, Frequency R) {
			return Wavelength.FromDistance(Distance.FromMeters(L.mPerSec / R._hz));
		}

		public static Frequency operator /(Frequency L, double R) {
			return FromHz(L._hz / R);
		}

		/// <summary>
		/// Dividing a number of cycles by a frequency gives their duration, so 1 / 50 Hz is a
		/// period of 0.02 s.
		/// </summary>
		public static Time operator /(double L, Frequency R) {
			return Time.FromSeconds(L / R._hz);
		}

		public static double operator /(Frequency L, Frequency R) {
			return L._hz / R._hz;
		}

		public static bool operator >(Frequency L, Frequency R) {
			return L._hz > R._hz;
		}

		public static bool operator <(Frequency L, Frequency R) {
			return L._hz < R._hz;
		}

		public static bool operator >=(Frequency L, Frequency R) {
			return L._hz >= R._hz;
		}

		public static bool operator <=(Frequency L, Frequency R) {
			return L._hz <= R._hz;
		}

		public static bool operator ==(Frequency L, Frequency R) {
			return L._hz == R._hz;
		}

		public static bool operator !=(Frequency L, Frequency R) {
			return L._hz != R._hz;
		}

		public override bool Equals(object obj) {
			return obj is Frequency && (Frequency)obj == this;
		}

		public override int GetHashCode() {
			return _hz.GetHashCode();
		}

		public override string ToString() {
			return ToString(UnitPrecision.Normal);
		}

		public string ToString(UnitPrecision precision) {
			double value;
			string suffix;
			// The thresholds are strict, so exactly 1E9 Hz is shown in MHz as 1000, while 2.5E6 Hz
			// prints as 2.500MHz at Normal precision.
			if (_hz > 1E9) {
				value = GHz;
				suffix = "GHz";
			}
			else if (_hz > 1E6) {
				value = MHz;
				suffix = "MHz";
			}
			else if (_hz > 1000) {
				value = kHz;
				suffix = "kHz";
			}
			else {
				value = _hz;
				suffix = "Hz";
			}
			// A precision outside the three named ones prints raw hertz followed by the configured
			// Suffix, not the scaled value and prefix chosen above.
			return precision switch {
				UnitPrecision.Low => value.ToString("N0") + suffix,
				UnitPrecision.Normal => value.ToString("N3") + suffix,
				UnitPrecision.High => value.ToString("N6") + suffix,
				_ => _hz.ToString("N3") + Suffix,
			};
		}

		public string Suffix {
			get { return GetSuffix(MathDefaults.DefaultFrequencyProperty); }
		}

		public string GetSuffix(FrequencyProperties property) {
			// Uses the enum member's name itself as the unit text, for example MHz.
			return property.ToString();
		}

		#region " IUnit Implementation "
		public SIUnits UnitOfValue {
			get { return SIUnits.Hz; }
		}

		public bool IsEmpty {
			get {
				if (MathChecks.IsReal(_hz))
					return false;
				return true;
			}
			private set {
				if (value)
					_hz = double.NaN;
			}
		}

		public double Value {
			get { return _hz; }
			private set { _hz = value; }
		}

		public double Local {
			// Reads through the indexer in the unit that DefaultFrequencyProperty names; with MHz
			// configured, 2.5E6 Hz reads as 2.5.
			get { return this[MathDefaults.DefaultFrequencyProperty]; }
			private set { this[MathDefaults.DefaultFrequencyProperty] = value; }
		}
		#endregion
	}
}
