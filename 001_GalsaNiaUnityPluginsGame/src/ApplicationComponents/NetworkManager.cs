/*
 * Routes game-side network traffic through a provider that can be swapped. Handler registrations
 * and outgoing responses go to the provider when one is set and are dropped when none is. Each new
 * game context's sequence player is given a logger bound to the provider held at that moment.
 */
using GalsaNia.Game.Core.Game;
using GalsaNia.Network;
using GalsaNia.Network.Messages;
using GalsaNia.UnityPlugins.Game.Network;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public class NetworkManager : AbstractApplicationComponent
    {
        public delegate void NetworkMessageHandler(ProtoMessage msg);

        /// <summary>
        /// Null until SetNetworkSource is called, and each forwarding method below checks for that.
        /// </summary>
        private INetworkProvider _networkProvider;

        public NetworkSequenceController SequenceController { get; private set; }

        public NetworkManager(AbstractGameApplication application) : base(application)
        {
            SequenceController = new NetworkSequenceController(this);
        }

        public void SetNetworkSource(INetworkProvider networkProvider)
        {
            _networkProvider = networkProvider;
            // The controller built in the constructor is replaced, so code still holding the
            // earlier SequenceController no longer refers to this property's value.
            SequenceController = new NetworkSequenceController(this);
        }

        /// <summary>
        /// Register a message handler when a message of type T is received.
        /// </summary>
        public void RegisterMessage<T>(MessageHandler<T> handler) where T : ProtoMessage
        {
            // A handler registered while no provider is set is discarded and is not handed to a
            // provider set later.
            if (_networkProvider != null)
            {
                _networkProvider.RegisterMessage(handler);
            }
        }

        public void Send(ResponseMessage response)
        {
            if (_networkProvider != null)
            {
                _networkProvider.Send(response);
            }
        }

        public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
            base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

            if (newContext != null)
            {
                // The logger gets whatever provider is held right now, null included; a provider
                // set afterwards through SetNetworkSource does not reach loggers already
                // installed.
                newContext.SequencePlayer.SetLogger(new NetworkSequencePlayerLogger(_networkProvider));
            }
        }
    }
}
