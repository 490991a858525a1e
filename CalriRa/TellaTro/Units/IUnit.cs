namespace CalriRa.TellaTro.Units
{
    //interface to abstract how we work with units
    public interface IUnit
    {
        string ToString();
        string ToString(UnitPrecision precision);

        string Suffix { get; }

        UnitTypes UnitType { get; }

        bool IsEmpty { get; set; }


        /// <summary>
        /// Value is given in UnitOfValue, while Local holds the same quantity in the displayed
        /// unit.
        /// </summary>
        double Value { get; set; }
        SIUnits UnitOfValue { get; }
        double Local { get; set; }
    }
}
