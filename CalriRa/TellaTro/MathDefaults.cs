/*
 * Shared mutable static defaults; unassigned here, the enum fields start at Metric, Radians and
 * Hz.
 */
using CalriRa.TellaTro.Units;

namespace CalriRa.TellaTro
{
    public static class MathDefaults
    {
        public static UnitOptions DefaultUnitOptions;
        public static Distance DryerLength;

        public static AngleProperties DefaultAngleProperty;

        public static FrequencyProperties DefaultFrequencyProperty;

    }
}
