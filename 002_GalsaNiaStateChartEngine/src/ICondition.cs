namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// A transition's guard, evaluated by the data binding that made it.
    /// </summary>
    public interface ICondition
    {
        string GetIdentifierString();
        string ExportToString();
    }
}
