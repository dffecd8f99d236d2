namespace GalsaNia.Game.Core
{
    /// <summary>
    /// An event whose delay has run out, to be sent to the logic of the receiver asset.
    /// </summary>
    public class DelayedEvent
    {
        public string ReceiverId { get; private set; }
        public string Eventstring { get; private set; }
        public string Eventdata { get; private set; }

        public DelayedEvent(string receiverId, string eventstring, string eventdata)
        {
            ReceiverId = receiverId;
            Eventstring = eventstring;
            Eventdata = eventdata;
        }
    }
}
