using System;

namespace CalriRa.TellaTro
{
    /// <summary>
    /// A complex number with real part R and imaginary part I. A double converts to a complex
    /// number with no imaginary part.
    /// </summary>
    public struct Complex
    {
        private readonly double _r;
        private readonly double _i;

        public Complex(double real)
        {
            _r = real;
            _i = 0;
        }

        public Complex(double real, double imaginary)
        {
            _r = real;
            _i = imaginary;
        }

        public double R { get { return _r; } }

        public double I { get { return _i; } }

        /// <summary>
        /// Magnitude, sqrt(R² + I²).
        /// </summary>
        public double Mag { get { return Math.Sqrt(_r * _r + _i * _i); } }

        /// <summary>
        /// Amplitude, the same value as Mag.
        /// </summary>
        public double Amp { get { return Mag; } }

        public Complex Conjugate { get { return new Complex(_r, -_i); } }

        public static implicit operator Complex(double value)
        {
            return new Complex(value);
        }

        public static Complex operator +(Complex L, Complex R)
        {
            return new Complex(L._r + R._r, L._i + R._i);
        }

        public static Complex operator -(Complex L, Complex R)
        {
            return new Complex(L._r - R._r, L._i - R._i);
        }

        public static Complex operator *(Complex L, Complex R)
        {
            return new Complex(L._r * R._r - L._i * R._i, L._r * R._i + L._i * R._r);
        }

        public static Complex operator /(Complex L, Complex R)
        {
            double d = R._r * R._r + R._i * R._i;
            return new Complex((L._r * R._r + L._i * R._i) / d, (L._i * R._r - L._r * R._i) / d);
        }
    }
}
