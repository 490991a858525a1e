/*
 * Wraps a double array, which may be copied or shared, and caches min, max and average until an
 * indexer write clears the cache. Writes made straight to a shared array do not clear that cache.
 * The scalar operators return scaled copies, and + adds element by element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalriRa.TellaTro
{
	public class Vector
	{
		private readonly double[] _vector;
		private double _min;
		private double _max;
		private double _ave;
		/// <summary>
		/// Cache flag cleared only by the indexer setter; the stats getters recompute when it is
		/// false.
		/// </summary>
		private bool _minMaxAveDone = false;

		public Vector(int length)
		{
			_vector = new double[length];
		}

		public Vector(double[] array, bool copy)
		{
			if (copy)
			{
				_vector = new double[array.Length];
				array.CopyTo(_vector, 0);
			}
			else
				_vector = array;
		}

		public double[] ToArray(bool copy)
		{
			if (!copy)
				return _vector;
			double[] ans = new double[_vector.Length];
			_vector.CopyTo(ans, 0);
			return ans;
		}

		public double this[int index]
		{
			get { return _vector[index]; }
			set
			{
				_vector[index] = value;
				_minMaxAveDone = false;
			}
		}

		public int Count
		{
			get { return _vector.Length; }
		}

		public double Min
		{
			get
			{
				if (!_minMaxAveDone)
					CalcMinMaxAve();
				return _min;
			}
		}

		public double Max
		{
			get
			{
				if (!_minMaxAveDone)
					CalcMinMaxAve();
				return _max;
			}
		}

		public double Ave
		{
			get
			{
				if (!_minMaxAveDone)
					CalcMinMaxAve();
				return _ave;
			}
		}

		/// <summary>
		/// Seeds every statistic from element 0, so an empty vector throws here.
		/// </summary>
		private void CalcMinMaxAve()
		{
			double total = _vector[0];
			double min = _vector[0];
			double max = _vector[0];

			int i;
			for (i = 1; i < _vector.Length; i++)
			{
				total += _vector[i];
				if (_vector[i] > max)
					max = _vector[i];
				else if (_vector[i] < min)
					min = _vector[i];
			}

			_min = min;
			_max = max;
			_ave = total / _vector.Length;
			_minMaxAveDone = true;
		}

		/// <summary>
		/// Scales a copy, so L and any array it shares stay unchanged.
		/// </summary>
		public static Vector operator/(Vector L, double R)
		{
			Vector ans = new Vector(L._vector, true);
			for (int i = 0; i < ans._vector.Length; i++)
			{
				ans._vector[i] = ans._vector[i] / R;
			}
			return ans;
		}

		public static Vector operator *(Vector L, double R)
		{
			Vector ans = new Vector(L._vector, true);
			for (int i = 0; i < ans._vector.Length; i++)
			{
				ans._vector[i] = ans._vector[i] * R;
			}
			return ans;
		}

		public static Vector operator +(Vector L, Vector R)
		{
			// The sum has the shorter length; adding lengths 3 and 5 gives 3 elements.
			int minLen = Math.Min(L._vector.Length, R._vector.Length);
			Vector ans = new Vector(minLen);
			for (int i = 0; i < minLen; i++)
			{
				ans._vector[i] = L._vector[i] + R._vector[i];
			}
			return ans;
		}

	}
}
