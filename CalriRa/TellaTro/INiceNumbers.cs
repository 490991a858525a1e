/*
 * Declares a range split into divisions: rounded and raw bounds, division span, all division
 * values, and a finer variant.
 */
using CalriRa.TellaTro.Units;

namespace CalriRa.TellaTro
{
    public interface INiceNumbers
    {
        INiceNumbers GetMorePreciseDivisions(bool useRawMinMax, int multiple, int maxMultiple);
        
        double[] GetAllDivisions();
        double Min { get; }

        double Max { get; }

        double RawMinDouble { get; }

        double RawMaxDouble { get; }

        double DivSpan { get; }
    }
}
