/*
 * Fixed-length vector of Complex values, built by copying, by sharing an array, or from real
 * doubles. It offers element-wise and scalar arithmetic, magnitude and amplitude exports, a
 * circular shift, mirrored conjugate extension, and forward and inverse FFT through Processing.FFT
 * after any padding or truncation.
 */
using System;
using CalriRa.TellaTro.Processing;
using CalriRa.TellaTro.Units;

namespace CalriRa.TellaTro
{
	public class VectorComplex
	{
		private readonly Complex[] _values;

		public VectorComplex(VectorComplex vectorToCopy)
		{
			_values = new Complex[vectorToCopy._values.Length];
			Array.Copy(vectorToCopy._values, _values, vectorToCopy._values.Length);
		}

		public VectorComplex(int length)
		{
			_values = new Complex[length];
		}

		/// <summary>
		/// With copy false the array is shared, so outside writes show through this vector.
		/// </summary>
		public VectorComplex(Complex[] values, bool copy)
		{
			if (copy)
			{
				_values = new Complex[values.Length];
				Array.Copy(values, _values, values.Length);
			}
			else
				_values = values;
		}

		public VectorComplex(double[] real)
		{
			_values = new Complex[real.Length];
			for (int i = 0; i < _values.Length; i++)
			{
				_values[i] = new Complex(real[i]);
			}
		}

		public Complex this[int index]
		{
			get { return _values[index]; }
			set { _values[index] = value; }
		}

		public int Count
		{
			get { return _values.Length; }
		}

		/// <summary>
		/// Copies into a new vector of length count, cutting off the tail or leaving extra slots at
		/// the array's default value.
		/// </summary>
		public VectorComplex PadTo(int count)
		{
			VectorComplex ans = new VectorComplex(count);
			for (int i = 0; i < ans._values.Length && i < _values.Length; i++)
			{
				ans._values[i] = _values[i];
			}
			return ans;
		}

		public double[] ToAmpArray()
		{
			double[] ans = new double[_values.Length];
			for (int i = 0; i < ans.Length; i++)
			{
				ans[i] = _values[i].Amp;
			}
			return ans;
		}

		/// <summary>
		/// The result has length elements; only indices from startIndex up to the smaller of length
		/// and Count are filled. For Count 8, start 2 and length 4, indices 2 and 3 get magnitudes
		/// and 0 and 1 stay 0.
		/// </summary>
		public double[] ToMagArray(int startIndex, int length)
		{
			int endIndex;
			if (length > _values.Length)
				endIndex = _values.Length;
			else
				endIndex = length;

			double[] ans = new double[length];
			for (int i = startIndex; i < endIndex; i++)
			{
				ans[i] = _values[i].Mag;
			}
			return ans;
		}
		public double[] ToMagArray()
		{
			double[] ans = new double[_values.Length];
			for (int i = 0; i < ans.Length; i++)
			{
				ans[i] = _values[i].Mag;
			}
			return ans;
		}

		public VectorComplex FFT()
		{
			return FFT(_values.Length);
		}

		/// <summary>
		/// A matching bin count passes this vector as is; otherwise a padded or cut copy goes to
		/// the transform.
		/// </summary>
		public VectorComplex FFT(int numBins)
		{
			if (numBins == _values.Length)
				return Processing.FFT.FFTComplex(this);

			VectorComplex padded = new VectorComplex(numBins);
			for (int i = 0; i < padded._values.Length && i < _values.Length; i++)
			{
				padded._values[i] = _values[i];
			}
			return Processing.FFT.FFTComplex(padded);
		}

		public VectorComplex IFFT()
		{
			return IFFT(_values.Length);
		}

		public VectorComplex IFFT(int numBins)
		{
			if (numBins == _values.Length)
				return Processing.FFT.IFFTComplex(this);

			VectorComplex padded = new VectorComplex(numBins);
			for (int i = 0; i < padded._values.Length && i < _values.Length; i++)
			{
				padded._values[i] = _values[i];
			}
			return Processing.FFT.IFFTComplex(padded);
		}

		/// <summary>
		/// Builds a vector of twice the length with the values at the front and the conjugates
		/// mirrored at the back. For 4 values, slots 7, 6 and 5 get the conjugates of values 1, 2
		/// and 3. Value 0 has no mirror and slot 4 keeps its default.
		/// </summary>
		public VectorComplex MakeConjugated()
		{
			VectorComplex ans = new VectorComplex(_values.Length * 2);
			for (int i = 0; i < _values.Length; i++)
			{
				ans._values[i] = _values[i];
				if (i > 0)
					ans[ans._values.Length - i] = _values[i].Conjugate;
			}

			return ans;
		}

		/// <summary>
		/// Element i goes to the slot ci reports, and ci moves on after each element, so the output
		/// order follows CircularIndex from its start value.
		/// </summary>
		public VectorComplex Shift(int value)
		{
			VectorComplex ans = new VectorComplex(_values.Length);
			CircularIndex ci = new CircularIndex(_values.Length, value);
			for (int i = 0; i < _values.Length; i++)
			{
				ans._values[ci.Index] = _values[i];
				ci++;
			}
			return ans;
		}

		//Multiplications

		public static VectorComplex operator*(VectorComplex L, Complex R)
		{
			VectorComplex ans = new VectorComplex(L._values.Length);
			for (int i = 0; i < ans._values.Length; i++)
			{
				ans._values[i] = L._values[i] * R;
			}
			return ans;
		}

		public static VectorComplex operator *(VectorComplex L, VectorComplex R)
		{
			VectorComplex ans = new VectorComplex(Math.Min(L._values.Length, R._values.Length));
			for (int i = 0; i < ans._values.Length; i++)
			{ //Length = Min(L.Length, R.Length)
				ans._values[i] = L._values[i] * R._values[i];
			}
			return ans;
		}

		//Additions

		public static VectorComplex operator +(VectorComplex L, VectorComplex R)
		{
			VectorComplex ans = new VectorComplex(Math.Min(L._values.Length, R._values.Length));
			for (int i = 0; i < ans._values.Length; i++)
			{ //Length = Min(L.Length, R.Length)
				ans._values[i] = L._values[i] + R._values[i];
			}
			return ans;
		}

		//Subtractions

		public static VectorComplex operator -(VectorComplex L, VectorComplex R)
		{
			VectorComplex ans = new VectorComplex(Math.Min(L._values.Length, R._values.Length));
			for (int i = 0; i < ans._values.Length; i++)
			{ //Length = Min(L.Length, R.Length)
				ans._values[i] = L._values[i] - R._values[i];
			}
			return ans;
		}

		/// <summary>
		/// Scalar operators keep L's full length and return a new vector.
		/// </summary>
		public static VectorComplex operator /(VectorComplex L, Complex R)
		{
			VectorComplex ans = new VectorComplex(L._values.Length);
			for (int i = 0; i < ans._values.Length; i++)
			{
				ans._values[i] = L._values[i] / R;
			}
			return ans;
		}

		public static VectorComplex operator /(VectorComplex L, double R)
		{
			VectorComplex ans = new VectorComplex(L._values.Length);
			for (int i = 0; i < ans._values.Length; i++)
			{
				ans._values[i] = L._values[i] / R;
			}
			return ans;
		}

		//Complex Subtractions

		public static VectorComplex operator -(VectorComplex L, Complex R)
		{
			VectorComplex ans = new VectorComplex(L._values.Length);
			for (int i = 0; i < ans._values.Length; i++)
			{
				ans._values[i] = L._values[i] - R;
			}
			return ans;
		}

		/// <summary>
		/// Each element is subtracted from the scalar, giving L - R[i] and not R[i] - L.
		/// </summary>
		public static VectorComplex operator -(Complex L, VectorComplex R)
		{
			VectorComplex ans = new VectorComplex(R._values.Length);
			for (int i = 0; i < ans._values.Length; i++)
			{
				ans._values[i] = L - R._values[i];
			}
			return ans;
		}
	}
}
