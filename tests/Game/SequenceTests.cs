/*
 * Plays hand-written sequences in a context built on the shared game's application. Frames are
 * stepped, and the context's sequence player is updated each frame with that frame's time in
 * milliseconds. One test records when each action starts and ends and when blocking changes. The
 * other checks that Skip ends a running sequence and that AbortSequence stops one at once.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Game
{
    [Collection("Game")]
    public class SequenceTests
    {
        private readonly GameRun _game;
        private readonly UnityGameContext _context;

        public SequenceTests(GameRun game)
        {
            _game = game;
            _game.UntilMainMenu();
            // xUnit builds a new instance for each test, so each test gets its own context and
            // sequence player.
            _context = new UnityGameContext(_game.Application);
        }

        /// <summary>
        /// Frames of the running game, with the sequence player updated as the application
        /// updates its context's player.
        /// </summary>
        private void Play(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                FrameLoop.Step();
                _context.SequencePlayer.Update((int)(1000 * Time.deltaTime));
            }
        }

        [Fact]
        public void ASequencePlaysGroupByGroupAndBlocksWhileItPlays()
        {
            // out and stub share sync group a, so they start together, and in starts only after
            // both of them have finished.
            ActionSequence seq = _game.Sequence(
                "<sequence id='seq_fade' blocking='true'>" +
                "<action type='Fade' id='out' targetcolor='0 0 0 1' time='0.2' sync='a'/>" +
                "<action type='Stub' id='stub' sync='a'/>" +
                "<action type='Fade' id='in' targetcolor='0 0 0 0' time='0.2'/>" +
                "</sequence>");
            var log = new List<string>();
            foreach (SeqAction action in seq.GetActions())
            {
                action.ActionActivated += a => log.Add("start " + a.Id);
                action.ActionDeactivated += a => log.Add("done " + a.Id);
            }
            var blocking = new List<bool>();
            _context.SequencePlayer.BlockingChanged += (sender, e) => blocking.Add(e.Blocking);

            _context.SequencePlayer.PlaySequence(seq);
            Play(60);

            // stub ends at once while out keeps fading, and in starts only once out is done.
            Assert.Equal(new[] { "start out", "start stub", "done stub", "done out", "start in", "done in" }, log);
            // Blocking is reported twice: once when the blocking sequence starts and once when it
            // ends.
            Assert.Equal(new[] { true, false }, blocking);
            Assert.False(_context.SequencePlayer.IsActive);
        }

        [Fact]
        public void SkipFinishesAndAbortDropsTheSequence()
        {
            ActionSequence skipped = _game.Sequence("<sequence id='seq_long'><action type='Fade' targetcolor='0 0 0 1' time='30'/></sequence>");
            _context.SequencePlayer.PlaySequence(skipped);
            Play(2);
            // Skip is asked for 2 frames into a 30 s fade, and the next 5 frames are enough for
            // the sequence to end.
            _context.SequencePlayer.Skip();
            Play(5);
            Assert.False(_context.SequencePlayer.IsActive);

            ActionSequence aborted = _game.Sequence("<sequence id='seq_long2'><action type='Fade' targetcolor='0 0 0 1' time='30'/></sequence>");
            _context.SequencePlayer.PlaySequence(aborted);
            Play(2);
            Assert.True(_context.SequencePlayer.IsActive);
            // Abort with -1 ends the sequence within the call, with no frame stepped, and the
            // sequence itself stops running.
            _context.SequencePlayer.AbortSequence(-1);
            Assert.False(_context.SequencePlayer.IsActive);
            Assert.False(aborted.IsRunning);
        }
    }
}
