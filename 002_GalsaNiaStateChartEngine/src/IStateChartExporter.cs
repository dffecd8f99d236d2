/*
 * Declares exporting a state chart template under a file name, using a data binding factory, and
 * returning a bool.
 */
using System;

namespace GalsaNia.StateChart.Engine
{
    public interface IStateChartExporter
    {
        bool ExportStateChart(String filename, StateChartTemplate sc, IDataBindingFactory dbFactory);
    }
}
