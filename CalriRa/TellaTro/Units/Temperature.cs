namespace CalriRa.TellaTro.Units {
	/// <summary>
	/// Container for handling temperature units.
	/// </summary>
	public struct Temperature {
		/// <summary>
		/// Stored in kelvin. Empty holds NaN, while a default Temperature is 0 K, not empty.
		/// </summary>
		private static Temperature _emtpy = new Temperature{
			_k = double.NaN
		};		// static empty Temperature
		private double _k;		// internal value kept in kelvin

		/// <summary>
		/// Create a Temperature from an input string.
		/// </summary>
		/// <param name="kelvin">Input of units k.</param>
		/// <returns>Temperature from Input of units k.</returns>
		public static Temperature FromK(string kelvin) {
			// double.Parse uses the current culture and throws on null or malformed text. The same
			// applies to FromC and FromF.
			return FromK(double.Parse(kelvin));
		}

		/// <summary>
		/// Create a Temperature from an input string.
		/// </summary>
		/// <param name="c">Input of units C.</param>
		/// <returns>Temperature from Input of units C.</returns>
		public static Temperature FromC(string c) {
			return FromC(double.Parse(c));
		}

		/// <summary>
		/// Create a Temperature from an input string.
		/// </summary>
		/// <param name="f">Input of units F.</param>
		/// <returns>Temperature from Input of units F.</returns>
		public static Temperature FromF(string f) {
			return FromF(double.Parse(f));
		}

		/// <summary>
		/// Create a Temperature from Kelvin.
		/// </summary>
		/// <param name="value">Value of units kelvin.</param>
		/// <returns>Temperature from units of kelvin.</returns>
		public static Temperature FromK(double value) {
			return new Temperature { K = value };
		}

		/// <summary>
		/// Create a Temperature from Celcius.
		/// </summary>
		/// <param name="value">Value of units Celcius.</param>
		/// <returns>Temperature from units of Celcius.</returns>
		public static Temperature FromC(double value) {
			return new Temperature { C = value };
		}

		/// <summary>
		/// Create a Temperature from Fahrenheit.
		/// </summary>
		/// <param name="value">Value of units Fahrenheit.</param>
		/// <returns>Temperature from units of Fahrenheit.</returns>
		public static Temperature FromF(double value) {
			return new Temperature { F = value };
		}

		/// <summary>
		/// Empty Temperature.
		/// </summary>
		public static Temperature Empty {
			get {
				return _emtpy;
			}
		}

		/// <summary>
		/// Temperature as Kelvin.
		/// </summary>
		public double K {
			get { return _k; }
			private set { _k = value; }
		}

		/// <summary>
		/// Temperature as Celcius.
		/// </summary>
		public double C {
			// Celsius is kelvin shifted by 273.15, so 300 K reads 26.85 °C.
			get { return _k - 273.15; }
			private set { _k = value + 273.15; }
		}

		/// <summary>
		/// Temperature as Fahrenheit.
		/// </summary>
		public double F {
			// Fahrenheit is kelvin times 9/5, less 459.67. So 300 K reads 80.33 °F, and FromF(32)
			// stores 273.15 K.
			get { return (_k * (9d / 5d)) - 459.67; }
			private set { _k = (value + 459.67) * (5d / 9d); }
		}

		/// <summary>
		/// Add two temperature together. Internally does L+R.
		/// </summary>
		/// <param name="L">Left side temperature. First temperature to add.</param>
		/// <param name="R">Right side temperature. Second temperature to add.</param>
		/// <returns>The sum of L and R as Temperature object.</returns>
		public static Temperature operator +(Temperature L, Temperature R) {
			// Both operands are added as absolute kelvin values, not as offsets from zero Celsius.
			return FromK(L._k + R._k);
		}

		/// <summary>
		/// Subtract one temperature from another. Internally does L-R.
		/// </summary>
		/// <param name="L">Temperature to subtract from.</param>
		/// <param name="R">Temperature to subtract.</param>
		/// <returns>The difference of L and R as Temperature object.</returns>
		public static Temperature operator -(Temperature L, Temperature R) {
			return FromK(L._k - R._k);
		}

		/// <summary>
		/// Multiply a temperature by a value. Internally does L * R.
		/// </summary>
		/// <param name="L">Temperature to multiply.</param>
		/// <param name="R">Value to multiply by.</param>
		/// <returns>The product of L and R as Temperature object.</returns>
		public static Temperature operator *(Temperature L, double R) {
			// Scaling acts on the kelvin value, so doubling 300 K gives 600 K whatever unit the
			// input came from.
			return FromK(L._k * R);
		}

		/// <summary>
		/// Multiply a temperature by a value. Internally does L * R.
		/// </summary>
		/// <param name="L">Value to multiply by.</param>		
		/// <param name="R">Temperature to multiplyt.</param>
		/// <returns>The product of L and R as Temperature object.</returns>
		public static Temperature operator *(double L, Temperature R) {
			return FromK(L * R._k);
		}

		/// <summary>
		/// Divide one temperature by another. Internally does L / R.
		/// </summary>
		/// <param name="L">Temperature to divide.</param>
		/// <param name="R">Temperature to divide by.</param>
		/// <returns>The quotient of L and R as a double.</returns>
		public static double operator /(Temperature L, Temperature R) {
			// A ratio of absolute temperatures. A zero divisor yields infinity or NaN.
			return L._k / R._k;
		}

		/// <summary>
		/// Divide a temperature by a value. Internally does L / R.
		/// </summary>
		/// <param name="L">Temperature Value to divide.</param>
		/// <param name="R">Vlaue to divide by.</param>
		/// <returns>The quotient of L and R as Temperature object.</returns>
		public static Temperature operator /(Temperature L, double R) {
			return FromK(L._k / R);
		}

		/// <summary>
		/// Left side value is higher than the right side value.
		/// </summary>
		/// <param name="L">Left side temperature.</param>
		/// <param name="R">Right side temperature.</param>
		/// <returns>True if left side is higher than right side. False otherwise.</returns>
		public static bool operator >(Temperature L, Temperature R) {
			// Any comparison with an empty, NaN-valued temperature is false.
			return L._k > R._k;
		}

		/// <summary>
		/// Left side value is lower than the right side value.
		/// </summary>
		/// <param name="L">Left side temperature.</param>
		/// <param name="R">Right side temperature.</param>
		/// <returns>True if left side is lower than right side. False otherwise.</returns>
		public static bool operator <(Temperature L, Temperature R) {
			return L._k < R._k;
		}

		/// <summary>
		/// Left side value is higher than or equal to the right side value.
		/// </summary>
		/// <param name="L">Left side temperature.</param>
		/// <param name="R">Right side temperature.</param>
		/// <returns>True if left side is higher than or equal to right side. False otherwise.</returns>
		public static bool operator >=(Temperature L, Temperature R) {
			return L._k >= R._k;
		}

		/// <summary>
		/// Left side value is lower than or equal to the right side value.
		/// </summary>
		/// <param name="L">Left side temperature.</param>
		/// <param name="R">Right side temperature.</param>
		/// <returns>True if left side is lower than or equal to right side. False otherwise.</returns>
		public static bool operator <=(Temperature L, Temperature R) {
			return L._k <= R._k;
		}

		/// <summary>
		/// Left side value is equal to right side value.
		/// </summary>
		/// <param name="L">Left side temperature.</param>
		/// <param name="R">Right side temperature.</param>
		/// <returns>True if left side is equal to right side. False otherwise.</returns>
		public static bool operator ==(Temperature L, Temperature R) {
			// NaN is unequal to everything, so Empty == Empty is false, and Equals gives the same
			// answer.
			return L._k == R._k;
		}

		/// <summary>
		/// Left side value is not equal to right side value.
		/// </summary>
		/// <param name="L">Left side temperature.</param>
		/// <param name="R">Right side temperature.</param>
		/// <returns>True if left side is not equal to right side. False otherwise.</returns>
		public static bool operator !=(Temperature L, Temperature R) {
			return L._k != R._k;
		}

		public override bool Equals(object obj) {
			return obj is Temperature && (Temperature)obj == this;
		}

		public override int GetHashCode() {
			return _k.GetHashCode();
		}
	}
}
