/*
 * Immutable pair of double coordinates; IsReal holds only when both X and Y pass
 * MathChecks.IsReal.
 */
namespace CalriRa.TellaTro.Units {
	public struct PointXY {
		private readonly double _x, _y;
		public PointXY(double x, double y) {
			_x = x;
			_y = y;
		}
		public bool IsReal {
			get {
				return MathChecks.IsReal(_x) && MathChecks.IsReal(_y);
			}
		}

		public double X { get { return _x; } }
		public double Y { get { return _y; } }
	}
}
