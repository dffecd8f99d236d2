namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// Executable content of a state or transition, run by the data binding that made it.
    /// </summary>
    public interface IAction
    {
        string GetIdentifierString();
        string ExportToString();
    }
}
