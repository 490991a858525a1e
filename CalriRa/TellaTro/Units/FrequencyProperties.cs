/*
 * Selects a frequency scale; Hz, code zero, is the default.
 */
namespace CalriRa.TellaTro.Units
{
    public enum FrequencyProperties
    {
        Hz = 0,
        kHz = 1,
        MHz = 2,
        GHz = 3
    }
}
