/*
 * Enumerations for base SI units, metric or standard systems, display precision and kinds of unit
 * value.
 */
namespace CalriRa.TellaTro.Units
{
    public enum SIUnits
    {
        /// <summary>
        /// None is zero and the rest count up from one, so m is 1.
        /// </summary>
        None = 0,
        m,
        kg,
        s,
        A,
        K,
        rad,
        Hz,
        W,
        V,
        F,
        ohm,
        mPerSec,
        sqm,
        Fperm
    }

    public enum UnitOptions
    {
        Metric = 0,
        Standard
    }

    public enum UnitPrecision
    {
        /// <summary>
        /// Low is -1, so Normal is 0, the default, and High is 1.
        /// </summary>
        Low = -1,
        Normal,
        High
    };

    public enum UnitTypes
    {
        /// <summary>
        /// Explicit hex codes run one by one from zero up to Wavelength at 0x12, which is 18.
        /// </summary>
        EMPTY = 0x0,
        Angle = 0x1,
        Area = 0x2,
        Complex = 0x3,
        Current = 0x4,
        Distance = 0x5,
        DryerRate = 0x6,
        Frequency = 0x7,
        Int = 0x8,
        Percent = 0x9,
        DoubleFloat = 0xA,
        Resistance = 0xB,
        Speed = 0xC,
        RelativePermittivity = 0xD,
        Time = 0xE,
        Temperature = 0xF,
        Voltage = 0x10,
        Wattage = 0x11,
        Wavelength = 0x12
    }
}
