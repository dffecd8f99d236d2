/*
 * Reports sequence playback to a remote peer through an INetworkProvider. It sends start and done
 * messages for each sequence with a non-empty Id, plus activation and deactivation messages for
 * each of its actions. SequenceStarted attaches a RemoteSequenceLogger keyed by sequence Id, and
 * SequenceDone detaches and drops it, so action listeners exist only between the two calls. With a
 * null provider nothing is sent or tracked.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Game;
using GalsaNia.Network;
using GalsaNia.Network.Messages;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Network {

	public class NetworkSequencePlayerLogger : ISequencePlayerLogger {

		private INetworkProvider _provider;
		private Dictionary<string, RemoteSequenceLogger> _sequenceLoggers;

		public NetworkSequencePlayerLogger(INetworkProvider provider) {
			_provider = provider;
			_sequenceLoggers = new Dictionary<string, RemoteSequenceLogger>();
		}

		public void SequenceStarted(ActionSequence seq, int channel) {

			// don't send any sequence without an ID
			if (string.IsNullOrEmpty(seq.Id)) {
				return;
			}

			if (_provider != null) {
				_provider.Send(new SequenceStartedMessage(seq.Id));

				// add action activation/deactivation listeners
				if (!_sequenceLoggers.ContainsKey(seq.Id)) {
					RemoteSequenceLogger logger = new RemoteSequenceLogger(_provider, seq);
					logger.Register();
					_sequenceLoggers.Add(seq.Id, logger);
				}
			}
		}


		public void SequenceDone(ActionSequence seq, int channel) {

			// don't send any sequence without an ID
			if (string.IsNullOrEmpty(seq.Id)) {
				return;
			}

			if (_provider != null) {
				_provider.Send(new SequenceDoneMessage(seq.Id));

				// remove action activation/deactivation listeners
				if (_sequenceLoggers.ContainsKey(seq.Id)) {
					RemoteSequenceLogger logger = _sequenceLoggers[seq.Id];
					logger.Unregister();
					_sequenceLoggers.Remove(seq.Id);
				}
			}
		}


		private class RemoteSequenceLogger {

			private INetworkProvider _provider;
			private ActionSequence _sequence;

			public RemoteSequenceLogger(INetworkProvider provider, ActionSequence sequence) {
				this._provider = provider;
				this._sequence = sequence;
			}

			/// <summary>
			/// Subscribes to every action GetActions returns; Unregister removes handlers from the
			/// actions it returns at that later time.
			/// </summary>
			internal void Register() {
				foreach (SeqAction action in _sequence.GetActions()) {
					action.ActionActivated += this.OnActionActivated;
					action.ActionDeactivated += this.OnActionDeactivated;
				}
			}

			internal void Unregister() {
				foreach (SeqAction action in _sequence.GetActions()) {
					action.ActionActivated -= this.OnActionActivated;
					action.ActionDeactivated -= this.OnActionDeactivated;
				}
			}

			private void OnActionActivated(SeqAction action) {
				_provider.Send(new ActionActivatedMessage(_sequence.Id, action.Id));
			}

			private void OnActionDeactivated(SeqAction action) {
				_provider.Send(new ActionDeactivatedMessage(_sequence.Id, action.Id));
			}
		}
	}
}
