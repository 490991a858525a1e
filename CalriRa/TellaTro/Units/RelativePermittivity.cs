/*
 * Wraps a dimensionless relative permittivity εr and exposes the absolute permittivity E, which is
 * the vacuum constant times εr, in farads per meter. Arithmetic and comparisons act on εr
 * directly. An empty value holds NaN, set through IsEmpty.
 */
using System;

namespace CalriRa.TellaTro.Units {
	public struct RelativePermittivity {
		private double _relativePermittivity;
		/// <summary>
		/// Vacuum permittivity ε0, in farads per meter.
		/// </summary>
		private const double _vacuumPermittivity = 8.85418781762e-12;

		public RelativePermittivity(double value) {
			_relativePermittivity = value;
		}

		/// <summary>
		/// double.Parse uses the current culture and throws on malformed or null text.
		/// </summary>
		public RelativePermittivity(string value) {
			_relativePermittivity = Double.Parse(value);
		}

		public double ER {
			get {
				return _relativePermittivity;
			}
			set {
				_relativePermittivity=value;
			}
		}

		/// <summary>
		/// Absolute permittivity: εr 4 gives about 3.54e-11 F/m. Assigning E divides by ε0 to store
		/// εr again.
		/// </summary>
		public double E {
			get {
				return(_vacuumPermittivity * _relativePermittivity);
			}
			set {
				_relativePermittivity = value / _vacuumPermittivity;
			}
		}

		public static RelativePermittivity operator +(RelativePermittivity L, RelativePermittivity R) {
			return new RelativePermittivity( L._relativePermittivity + R._relativePermittivity);
		}
		public static RelativePermittivity operator -(RelativePermittivity L, RelativePermittivity R) {
			return new RelativePermittivity(L._relativePermittivity - R._relativePermittivity);
		}

		public static RelativePermittivity operator *(RelativePermittivity L, double R) {
			return new RelativePermittivity(L._relativePermittivity * R);
		}

		public static RelativePermittivity operator *(double L, RelativePermittivity R) {
			return new RelativePermittivity(L * R._relativePermittivity);
		}

		public static double operator /(RelativePermittivity L, RelativePermittivity R) {
			return L._relativePermittivity / R._relativePermittivity;
		}

		

		public static bool operator >(RelativePermittivity L, RelativePermittivity R) {
			return L._relativePermittivity > R._relativePermittivity;
		}

		public static bool operator <(RelativePermittivity L, RelativePermittivity R) {
			return L._relativePermittivity < R._relativePermittivity;
		}

		public static bool operator >=(RelativePermittivity L, RelativePermittivity R) {
			return L._relativePermittivity >= R._relativePermittivity;
		}

		public static bool operator <=(RelativePermittivity L, RelativePermittivity R) {
			return L._relativePermittivity <= R._relativePermittivity;
		}

		public static bool operator ==(RelativePermittivity L, RelativePermittivity R) {
			return L._relativePermittivity == R._relativePermittivity;
		}

		public static bool operator !=(RelativePermittivity L, RelativePermittivity R) {
			return L._relativePermittivity != R._relativePermittivity;
		}

		public override bool Equals(object obj) {
			return obj is RelativePermittivity && (RelativePermittivity)obj == this;
		}

		public override int GetHashCode() {
			return _relativePermittivity.GetHashCode();
		}



		public override string ToString() {
			return ToString(UnitPrecision.Normal);
		}

		#region " IUnit Implementation "

		public string ToString(UnitPrecision precision) {
			// Low, Normal and High print 0, 2 and 3 decimals, so 4.25 prints 4εr, 4.25εr or
			// 4.250εr. Any other precision uses the percent format P0, which multiplies by 100, so
			// 4.25 shows as 425 with a percent sign.
			switch (precision) {
				case UnitPrecision.Low:
					return this._relativePermittivity.ToString("N0") + Suffix;
				case UnitPrecision.Normal:
					return this._relativePermittivity.ToString("N2") + Suffix;
				case UnitPrecision.High:
					return this._relativePermittivity.ToString("N3") + Suffix;
				default:
					return this._relativePermittivity.ToString("P0") + Suffix;
			}
			
		}

		public string Suffix {
			get {
				return ("εr");
			}
			
		}

		public SIUnits UnitOfValue {
			get {
				// None, because εr is a ratio of two permittivities and carries no unit.
				return SIUnits.None;
			}
		}

		public bool IsEmpty {
			get {
				if (MathChecks.IsReal(_relativePermittivity))
					return false;
				return true;
			}
			set {
				// Setting false does nothing; clearing the empty state requires assigning a new
				// value.
				if (value)
					this._relativePermittivity = double.NaN;
			}
		}

		public double Value {
			get { return _relativePermittivity; }
			set { _relativePermittivity = value; }
		}

		/// <summary>
		/// Returns the same raw ratio as Value and ER, since εr has no alternative display unit.
		/// </summary>
		public double Local {
			get { return this._relativePermittivity; }
			set { this._relativePermittivity = value; }
		}
		#endregion
	}
}
