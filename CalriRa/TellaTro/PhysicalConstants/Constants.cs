/*
 * Shared physical constants as typed unit values: the speed of light and air's relative
 * permittivity.
 */
using CalriRa.TellaTro.Units;

namespace CalriRa.TellaTro.PhysicalConstants
{
    public static class Constants
    {
        public static readonly Speed SpeedOfLight = Speed.FromMetersPerSecond(299792458);

        public static readonly RelativePermittivity RelativePermittivityOfAir = new RelativePermittivity(1.0006);
    }
}
