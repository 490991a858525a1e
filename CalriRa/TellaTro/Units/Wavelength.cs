namespace CalriRa.TellaTro.Units
{
    using Constants = PhysicalConstants.Constants;

    /// <summary>
    /// Wavelength value type, stored as a distance.
    /// </summary>
    public struct Wavelength
    {
        /// <summary>
        /// Internal value field, stored as a distance.
        /// </summary>
        private Distance _wavelength;

        /// <summary>
        /// Initialize from distance.
        /// </summary>
        /// <param name="value">Value to initialize with.</param>
        /// <returns>New wavelength instance.</returns>
        public static Wavelength FromDistance(Distance value) =>
            new Wavelength
            {
                _wavelength = value
            };

        /// <summary>
        /// Initialize from frequency.
        /// </summary>
        /// <param name="freq">Frequency value to initialize with.</param>
        /// <returns>New wavelength instance.</returns>
        public static Wavelength FromFreq(Frequency freq) =>
            Wavelength.FromDistance(Distance.FromMeters(Constants.SpeedOfLight.mPerSec /
                (freq.Hz * System.Math.Sqrt(Constants.RelativePermittivityOfAir.Value))));

        /// <summary>
        /// Initialize from time.
        /// </summary>
        /// <param name="time">Time value to initialize with.</param>
        /// <returns>New wavelength instance.</returns>
        public static Wavelength FromTime(Time time) =>
            Wavelength.FromDistance(Distance.FromMeters((time.TotalSeconds * Constants.SpeedOfLight.mPerSec) /
                System.Math.Sqrt(Constants.RelativePermittivityOfAir.Value)));

        /// <summary>
        /// Initialize from velocity and frequency.
        /// </summary>
        /// <param name="freq">Frequency to initialize with.</param>
        /// <param name="velocity">Velocity to initialize with.</param>
        /// <returns>New wavelength instance. </returns>
        public static Wavelength FromFreqVel(Frequency freq, Speed velocity) =>
            Wavelength.FromDistance((velocity / freq)._wavelength);

        /// <summary>
        /// Initialize from freq. and rel. permittivity of medium.
        /// </summary>
        /// <param name="freq">Frequency to initialize with.</param>
        /// <param name="er">Relative permittivity of material to initialize with.</param>
        /// <returns>New wavelength instance.</returns>
        public static Wavelength FromFreqEr(Frequency freq, RelativePermittivity er) =>
            Wavelength.FromDistance(
                Distance.FromMeters(Constants.SpeedOfLight.mPerSec / (freq.Hz * System.Math.Sqrt(er.Value))));

        /// <summary>
        /// Raw value, as a distance.
        /// </summary>
        public Distance Length
        {
            // The getter returns the stored distance, which is the full state of this type. The
            // factories and operators read _wavelength directly rather than going through Length.
            // Every factory except FromDistance converts to a distance once and stores it.
            // FromFreqEr computes the speed of light divided by (frequency times the square root
            // of er), so a relative permittivity of 4 gives half the wavelength that a
            // permittivity of 1 would give at the same frequency. FromFreq and FromTime apply the
            // same square-root divisor using the relative permittivity of air, not 1, so their
            // results sit slightly below the plain c / f or c * t values. A zero frequency passed
            // to FromFreq or FromFreqEr puts a zero in the divisor, and the result is whatever
            // Distance.FromMeters makes of the resulting double.
            get { return _wavelength; }
            // The setter stores the given distance as is, with no check of sign, zero or
            // emptiness. Because _wavelength is the only field, this replaces the whole value, and
            // every comparison, Equals, GetHashCode, ToString, Value, Local and IsEmpty afterwards
            // reports on the new distance alone. Wavelength is a struct, so setting Length on a
            // copy, such as a local taken from another object, changes only that copy and not the
            // value it came from.
            set { _wavelength = value; }
        }

        /// <summary>
        /// Add two values.
        /// </summary>
        /// <param name="L">Left value to add.</param>
        /// <param name="R">Right value to add.</param>
        /// <returns>Result of L + R.</returns>
        public static Wavelength operator +(Wavelength L, Wavelength R) =>
            Wavelength.FromDistance(L._wavelength + R._wavelength);

        /// <summary>
        /// Subtract values.
        /// </summary>
        /// <param name="L">Left value to subtract.</param>
        /// <param name="R">Right value to subtract.</param>
        /// <returns>Result of L - R.</returns>
        public static Wavelength operator -(Wavelength L, Wavelength R) =>
            Wavelength.FromDistance(L._wavelength - R._wavelength);

        /// <summary>
        /// Multiply values.
        /// </summary>
        /// <param name="L">Left value to multiply.</param>
        /// <param name="R">Right value to multiply.</param>
        /// <returns>Result of L * R.</returns>
        public static Wavelength operator *(Wavelength L, double R) => Wavelength.FromDistance(L._wavelength * R);

        /// <summary>
        /// Multiply values.
        /// </summary>
        /// <param name="L">Left value to multiply.</param>
        /// <param name="R">Right value to multiply.</param>
        /// <returns>Result of L * R.</returns>
        public static Wavelength operator *(double L, Wavelength R) => Wavelength.FromDistance(L * R._wavelength);

        /// <summary>
        /// Divide values.
        /// </summary>
        /// <param name="L">Left value to divide.</param>
        /// <param name="R">Right value to divide.</param>
        /// <returns>Result of L / R.</returns>
        public static double operator /(Wavelength L, Wavelength R) => L._wavelength / R._wavelength;

        /// <summary>
        /// Divide by velocity to get frequency from wavelength.
        /// </summary>
        /// <param name="L">Left value to divide.</param>
        /// <param name="R">Right value to divide.</param>
        /// <returns>Result of L / R.</returns>
        public static Frequency operator /(Wavelength L, Speed R) => Frequency.FromHz(R.mPerSec / L._wavelength.m);

        /// <summary>
        /// Greater than compare.
        /// </summary>
        /// <param name="L">Left side of compare.</param>
        /// <param name="R">Right side of compare.</param>
        /// <returns>Bool indicating if L is greater than R.</returns>
        public static bool operator >(Wavelength L, Wavelength R) => L._wavelength > R._wavelength;

        /// <summary>
        /// Less than compare.
        /// </summary>
        /// <param name="L">Left side of compare.</param>
        /// <param name="R">Right side of compare.</param>
        /// <returns>Bool indicating if L is less than R.</returns>
        public static bool operator <(Wavelength L, Wavelength R) => L._wavelength < R._wavelength;

        /// <summary>
        /// Greater than or equal to compare.
        /// </summary>
        /// <param name="L">Left side of compare.</param>
        /// <param name="R">Right side of compare.</param>
        /// <returns>Bool indicating if L is greater than or equal to R.</returns>
        public static bool operator >=(Wavelength L, Wavelength R) => L._wavelength >= R._wavelength;

        /// <summary>
        /// Less than or equal to compare.
        /// </summary>
        /// <param name="L">Left side of compare.</param>
        /// <param name="R">Right side of compare.</param>
        /// <returns>Bool indicating if L is less than or equal to R.</returns>
        public static bool operator <=(Wavelength L, Wavelength R) => L._wavelength <= R._wavelength;

        /// <summary>
        /// Equality compare.
        /// </summary>
        /// <param name="L">Left side of compare.</param>
        /// <param name="R">Right side of compare.</param>
        /// <returns>Bool indicating if L is equal to R.</returns>
        public static bool operator ==(Wavelength L, Wavelength R) => L._wavelength == R._wavelength;

        /// <summary>
        /// Not equal compare.
        /// </summary>
        /// <param name="L">Left side of compare.</param>
        /// <param name="R">Right side of compare.</param>
        /// <returns>Bool indicating if L is not equal to R.</returns>
        public static bool operator !=(Wavelength L, Wavelength R) => L._wavelength != R._wavelength;

        /// <summary>
        /// Determines if object is equal to this.
        /// </summary>
        /// <param name="obj">Object to test.</param>
        /// <returns>Bool indicting if this and obj are equal.</returns>
        public override bool Equals(object obj) => obj is Wavelength && (Wavelength)obj == this;

        /// <summary>
        /// Get the hash code.
        /// </summary>
        /// <returns>Hash code for this.</returns>
        public override int GetHashCode() => this._wavelength.GetHashCode();

        /// <summary>
        /// Get the value as a string.
        /// </summary>
        /// <returns>String for this type.</returns>
        public override string ToString() => this._wavelength.ToString();

        /// <summary>
        /// Get the value as a string with requested local unit precision.
        /// </summary>
        /// <param name="precision">Local unit precision requested.</param>
        /// <returns>String for this type.</returns>
        public string ToString(UnitPrecision precision) => this._wavelength.ToString(precision);

        /// <summary>
        /// Gets the suffix to use when converting to a string (include space).
        /// </summary>
        public string Suffix => this._wavelength.Suffix;

        /// <summary>
        /// Gets the unit of Value (that of the underlying distance).
        /// </summary>
        public SIUnits UnitOfValue => this._wavelength.UnitOfValue;

        /// <summary>
        /// True if this value is an indeterminate type (such as null or negative infinity).
        /// </summary>
        public bool IsEmpty => this._wavelength.IsEmpty;

        /// <summary>
        /// Gets the value of this type in the unit specified.
        /// </summary>
        public double Value => this._wavelength.Value;

        /// <summary>
        /// Gets the value of this type in the local unit set config.
        /// </summary>
        public double Local => this._wavelength.Local;
    }
}
