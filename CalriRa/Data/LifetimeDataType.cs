/*
 * Kinds of lifetime data, each given an explicit numeric code from 0 through 8.
 */
using CalriRa.TellaTro;
using CalriRa.TellaTro.Units;

namespace CalriRa.Data
{
    public enum LifetimeDataType
    {
        LifetimeRatio = 0,
        DecayCurve = 1,
        DarkValue = 2,
        Noise = 3,
        Area1 = 4,
        Area2 = 5,
        MaxValue = 6,
        SNR = 7,
        Temperature = 8
    }
}
