/*
 * Keeps a position on a ring of Count slots, with the stored index held in 0..Count-1 for a
 * positive Count, so stepping past either end wraps around. The constructor, SetIndex and the
 * integer + and - operators route through Normalize. ++ and -- wrap with a single add or subtract
 * because they move only one step. MinDifference and the difference operator throw when the two
 * Counts differ, while equality just reports false.
 */
using System;

namespace CalriRa.TellaTro.Units {
	public struct CircularIndex : IComparable<CircularIndex> {
		private int _index;
		/// <summary>
		/// Ring size; Normalize takes a remainder by it, so a default struct with Count 0 throws
		/// DivideByZeroException there.
		/// </summary>
		private readonly int _count;

		public CircularIndex(int count) {
			_index = 0;
			_count = count;
		}

		public CircularIndex(int count, int initialIndex) {
			_count = count;
			// Assigned before Normalize is called because a struct constructor cannot call an
			// instance method until every field is set.
			_index = 0;
			_index = Normalize(initialIndex);
		}

		/// <summary>
		/// Current index.
		/// </summary>
		public int Index {
			get {
				return _index;
			}
		}

		/// <summary>
		/// Number of elements in circle. (Max-Index+1 or Modulo-Size)
		/// </summary>
		public int Count {
			get {
				return _count;
			}
		}

		/// <summary>
		/// Normalize passed integer relative to modulo.
		/// </summary>
		/// <param name="index">Index to normalize.</param>
		/// <returns>Index relative to modulo.</returns>
		public int Normalize(int index) {
			int ret = index % _count;
			// C# % keeps the sign of the dividend, so -3 % 10 is -3, and adding Count maps it to
			// 7.
			if (ret < 0)
				ret += _count;
			return ret;
		}

		/// <summary>
		/// Set internal Index. Will be normalized against internal modulo before set.
		/// </summary>
		/// <param name="index">New index.</param>
		public void SetIndex(int index) {
			_index = Normalize(index);
		}

		public int MinDifference(CircularIndex value) {
			if (value._count != _count)
				throw new ArgumentException("Circular indexies must have the same count value.");
			int forward = Math.Abs(_index - value._index);
			int backward;
			// Shifts this index by one full turn toward the other half of the ring. For example,
			// with Count 10 and indexes 1 and 9, forward is 8 and backward is |11 - 9| = 2, so the
			// result is 2.
			if (_index < (_count / 2))
				backward = _index + _count;
			else
				backward = _index - _count;
			backward = Math.Abs(backward - value._index);
			return Math.Min(forward, backward);
		}

		public static int operator -(CircularIndex L, CircularIndex R) {
			if (L._count != R._count)
				throw new ArgumentException("Circular indexies must have the same count value.");
			// Gives the signed shortest step from R to L. With Count 10, L 1 and R 9 give -8,
			// which is below -5, so adding 10 yields 2; L 9 and R 1 give -2.
			int val = L._index - R._index;
			int halfCount = L._count / 2;
			if (val > halfCount)
				val -= L._count;
			else if (val < -halfCount)
				val += L._count;
			return val;
		}

		public static CircularIndex operator ++(CircularIndex value) {
			value._index++;
			if (value._index >= value._count)
				value._index -= value._count;
			return value;
		}

		public static CircularIndex operator --(CircularIndex value) {
			value._index--;
			if (value._index < 0)
				value._index += value._count;
			return value;
		}

		public static CircularIndex operator +(CircularIndex L, int R) {
			L._index = L.Normalize(L._index + R);
			return L;
		}

		public static CircularIndex operator -(CircularIndex L, int R) {
			L._index = L.Normalize(L._index - R);
			return L;
		}

		public static bool operator ==(CircularIndex L, CircularIndex R) {
			if (L._count != R._count)
				return false;
			return L._index == R._index;
		}

		public static bool operator !=(CircularIndex L, CircularIndex R) {
			if (L._index != R._index)
				return true;
			return L._count != R._count;
		}

		public override int GetHashCode() {
			return _count.GetHashCode() ^ _index.GetHashCode();
		}

		public override bool Equals(object obj) {
			return obj is CircularIndex && (CircularIndex)obj == this;
		}

		/// <summary>
		/// Orders by Count first, then by index within the same ring.
		/// </summary>
		public int CompareTo(CircularIndex other) {
			if (_count == other.Count)
				return (_index - other._index); // difference between indicies if counts are same
			else
				return _count - other._count; // Difference between counts if counts are different.
		}

		public override string ToString() {
			return _index.ToString() + " [" + _count.ToString() + "]";
		}

		public string ToString(string format) {
			return _index.ToString(format);
		}
	}
}
