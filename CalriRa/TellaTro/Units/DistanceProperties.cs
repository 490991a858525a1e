/*
 * Selects a distance unit; Meters, code zero, is the default.
 */
namespace CalriRa.TellaTro.Units
{
    public enum DistanceProperties
    {
        Meters = 0,
        MilliMeters = 1,
        Inches = 2,
        Feet = 3,
    }
}
