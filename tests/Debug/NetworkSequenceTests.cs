/*
 * Drives the network manager through an in-memory provider. The test hands a play command to the
 * handlers that the manager registered. It then steps frames while updating the new context's
 * sequence player and reads the responses that the manager sent back. The provider and game
 * context are restored in finally, so the other tests in the shared game see the application as it
 * was before.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Network;
using GalsaNia.Network.Messages;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Debug
{
    [Collection("Game")]
    public class NetworkSequenceTests
    {
        /// <summary>
        /// An in-memory connection: keeps the registered handlers and the sent responses.
        /// </summary>
        private class MemoryProvider : INetworkProvider
        {
            /// <summary>
            /// Handlers of every message type are kept as plain delegates; Receive picks out the
            /// ones for the message it gets.
            /// </summary>
            private readonly List<System.Delegate> _handlers = new List<System.Delegate>();
            public readonly List<ResponseMessage> Sent = new List<ResponseMessage>();

            public void RegisterMessage<T>(MessageHandler<T> handler) where T : ProtoMessage
            {
                _handlers.Add(handler);
            }

            public void Send(ResponseMessage message)
            {
                Sent.Add(message);
            }

            public void Receive<T>(T message) where T : ProtoMessage
            {
                // Only handlers that are MessageHandler of the received type are called; a message
                // that nobody registered for reaches no handler.
                foreach (MessageHandler<T> handler in _handlers.OfType<MessageHandler<T>>())
                {
                    handler(message);
                }
            }
        }

        private readonly GameRun _game;

        public NetworkSequenceTests(GameRun game)
        {
            _game = game;
            _game.UntilMainMenu();
        }

        [Fact]
        public void APlayCommandPlaysTheSequenceAndItsActivityIsReportedBack()
        {
            AbstractGameApplication app = _game.Application;
            // The chapter's sequences, loaded as StartChapterAsync loads them.
            _game.LoadChapter();

            var provider = new MemoryProvider();
            app.Network.SetNetworkSource(provider);
            // A new game context reaches the network manager as StartGame hands it to every
            // component (starting a game is not needed for the sequence player).
            var context = new UnityGameContext(app);
            app.Network.OnGameContextChanged(app.GameContext, context, app.GameControl, null);
            try
            {
                provider.Receive(new PlaySequenceCommand { SequenceId = "seq_intro" });
                Assert.True(context.SequencePlayer.IsActive);
                // Runs at most 60 frames, each advancing the player by that frame's time in
                // milliseconds, and stops as soon as the sequence has ended.
                for (int i = 0; i < 60 && context.SequencePlayer.IsActive; i++)
                {
                    FrameLoop.Step();
                    context.SequencePlayer.Update((int)(1000 * Time.deltaTime));
                }
                Assert.False(context.SequencePlayer.IsActive);

                // The first and last responses bracket the run: the started message comes before
                // any action message, and the done message comes after all of them.
                Assert.Equal("seq_intro", Assert.IsType<SequenceStartedMessage>(provider.Sent.First()).SequenceId);
                Assert.Equal("seq_intro", Assert.IsType<SequenceDoneMessage>(provider.Sent.Last()).SequenceId);
                Assert.Contains(provider.Sent, m => m is ActionActivatedMessage && ((ActionActivatedMessage)m).SequenceId == "seq_intro");
                Assert.Contains(provider.Sent, m => m is ActionDeactivatedMessage && ((ActionDeactivatedMessage)m).SequenceId == "seq_intro");
            }
            finally
            {
                app.Network.SetNetworkSource(null);
                // Hands the original context back, with the arguments in the reverse order of the
                // call that swapped the test context in.
                app.Network.OnGameContextChanged(context, app.GameContext, null, app.GameControl);
            }
        }
    }
}
