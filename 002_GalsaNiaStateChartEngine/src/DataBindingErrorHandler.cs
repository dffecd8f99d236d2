namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// Told about a script that failed in a data binding, before the error is rethrown.
    /// </summary>
    public delegate void DataBindingErrorHandler(object sender, DataBindingErrorEventArgs e);
}
