namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// SCXML's &lt;raise event&gt;: run by the instance itself, which queues the event internally.
    /// </summary>
    public class RaiseAction : IAction
    {
        public RaiseAction(string eventName)
        {
            EventName = eventName;
        }

        public string EventName { get; private set; }

        public string GetIdentifierString()
        {
            return "raise";
        }

        public string ExportToString()
        {
            return EventName;
        }
    }
}
