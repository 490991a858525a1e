/*
 * Declares a filter over double samples, with current output and fullness.
 */
namespace CalriRa.TellaTro.Processing
{
    public interface IFilter
    {
        void Add(double value);
        void Clear();

        double Filter(double value);

        double CurrentValue { get; }

        bool IsFull { get; }
    }


}
