using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Network;
using GalsaNia.Network.Messages;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Network {
	/// <summary>
	/// Handles remote play, refresh and stop commands for action sequences.
	/// </summary>
	public class NetworkSequenceController {

		private NetworkManager _network;

		public NetworkSequenceController(NetworkManager network) {
			_network = network;
			_network.RegisterMessage<PlaySequenceCommand>(OnPlaySequence);
			_network.RegisterMessage<RefreshSequenceCommand>(OnRefreshSequence);
			_network.RegisterMessage<StopSequenceCommand>(OnStopSequence);
		}


		private void OnPlaySequence(ProtoMessage msg) {

			// The cast yields null for any other message type, and the next line would then throw.
			PlaySequenceCommand seqCmd = msg as PlaySequenceCommand;

			// retrieve acion sequence from data model
			ActionSequence seq = (ActionSequence)PoolManager.Instance.GetPool<ActionSequencePool>()
				.GetTypedAssetById(seqCmd.SequenceId);

			if (seq != null) {
				// execute sequence
				_network.Context.SequencePlayer.PlaySequence(seq, -1, false);
			}
		}


		private void OnRefreshSequence(ProtoMessage msg) {
			RefreshSequenceCommand seqCmd = msg as RefreshSequenceCommand;

			ActionSequence actionSequence = (ActionSequence)PoolManager.Instance.GetPool<ActionSequencePool>()
				.GetTypedAssetById(seqCmd.SequenceId);

			if (actionSequence != null) {
				// Reloads the sequence's data in place through the loader of its own global or
				// local scope.
				PoolManager.Instance.GetPool<ActionSequencePool>()
					.RefreshSingleAsset(actionSequence, _network.Application.GetFileLoader(actionSequence.Global), actionSequence.Global);
			}
		}


		private void OnStopSequence(ProtoMessage msg) {
			// AbortAllSequences should only be used for acceptance testing, because there
			// might be sequences currently playing, which do not interact with the automaton
			// and that should not be stopped. (e.g. ambient sequences, potency bar sequences, ...)
			_network.Context.SequencePlayer.AbortSequence(-1);
		}
	}
}
