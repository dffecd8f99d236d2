/*
 * Declares importing into a given state chart template from a file name, using a data binding
 * factory, and returning a bool.
 */
namespace GalsaNia.StateChart.Engine
{
    public interface IStateChartImporter
    {
        bool ImportStateChart(string filename, StateChartTemplate sc, IDataBindingFactory dbFactory);
    }
}
