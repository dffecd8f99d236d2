using System.Collections.Generic;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// The logic side of one asset: named properties, and events delivered to the receiver it was
    /// given.
    /// </summary>
    public class AssetLogic
    {
        private readonly Asset _owner;
        private readonly LogicEventReceiver _receiver;
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public AssetLogic(Asset owner, LogicEventReceiver receiver)
        {
            _owner = owner;
            _receiver = receiver;
        }

        public bool HasProperty(string name)
        {
            return _properties.ContainsKey(name);
        }

        /// <summary>
        /// Null for a property that was never set.
        /// </summary>
        public object GetProperty(string name)
        {
            object value;
            _properties.TryGetValue(name, out value);
            return value;
        }

        public void SetProperty(string name, object value)
        {
            _properties[name] = value;
        }

        public void Send(string eventName)
        {
            Send(eventName, null);
        }

        public void Send(string eventName, object data)
        {
            if (_receiver != null)
            {
                _receiver(eventName, data);
            }
        }

        /// <summary>
        /// True when the owner item's current state has an interaction for the given item.
        /// </summary>
        public bool CanInteractWith(ItemAsset item)
        {
            ItemAsset owner = _owner as ItemAsset;
            return owner != null && owner.CanBeUsedWith(item);
        }
    }
}
