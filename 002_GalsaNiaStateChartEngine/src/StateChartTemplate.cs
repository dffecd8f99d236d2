using System.Collections.Generic;

namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// The definition of a state chart, filled by an importer; running instances are made from it.
    /// </summary>
    public class StateChartTemplate
    {
        public string Id;
        public List<Parameter> Parameters = new List<Parameter>();
        public List<TempTransition> Transitions = new List<TempTransition>();
    }
}
