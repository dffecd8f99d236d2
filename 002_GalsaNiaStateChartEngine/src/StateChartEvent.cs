namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// What an instance hands the binding as eventdata: the event's name and the data sent
    /// with it.
    /// </summary>
    public class StateChartEvent
    {
        public StateChartEvent(string name, object data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; private set; }
        public object Data { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
