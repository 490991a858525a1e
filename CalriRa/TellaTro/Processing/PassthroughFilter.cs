/*
 * A filter with no history: it holds only the last value, which is NaN until one arrives and again
 * after Clear, and Filter returns its input unchanged, so IFilter users can pass data through
 * unsmoothed.
 */
using CalriRa.TellaTro.Units;

namespace CalriRa.TellaTro.Processing
{
    public class PassthroughFilter : IFilter
    {
        double _value;

        public PassthroughFilter()
        {
            _value = double.NaN;
        }

        public double CurrentValue { get { return _value; } }

        public bool IsFull { get { return MathChecks.IsReal(_value); } }

        public void Add(double value)
        {
            _value = value;
        }

        public void Clear()
        {
            _value = double.NaN;
        }

        public double Filter(double value)
        {
            _value = value;
            return _value;
        }
    }
}
