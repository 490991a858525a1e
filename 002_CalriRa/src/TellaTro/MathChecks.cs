using CalriRa.TellaTro.Units;

namespace CalriRa.TellaTro
{
    /// <summary>
    /// Checks for real numbers and clamping to a range.
    /// </summary>
    public static class MathChecks
    {
        /// <summary>
        /// False for NaN and for either infinity.
        /// </summary>
        public static bool IsReal(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        public static bool IsNotReal(double value)
        {
            return !IsReal(value);
        }

        /// <summary>
        /// Returns min below the range, max above it, and the value itself inside it.
        /// </summary>
        public static int Limit(this int value, int min, int max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        public static ushort Limit(this ushort value, ushort min, ushort max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        public static double Limit(this double value, double min, double max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        public static Time Limit(this Time value, Time min, Time max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }
    }
}
