/*
 * Selects an angle unit; Radians, code zero, is the default.
 */
namespace CalriRa.TellaTro.Units
{
    public enum AngleProperties
    {
        Radians = 0,
        Degrees = 1,
    }
}
