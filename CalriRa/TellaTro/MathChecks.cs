using System;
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
        /// Returns min below the range, max above it, and the value itself inside it. Serves int,
        /// ushort and double.
        /// </summary>
        public static T Limit<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            if (value.CompareTo(max) > 0)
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
