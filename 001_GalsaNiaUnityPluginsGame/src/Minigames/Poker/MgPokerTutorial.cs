/*
 * Plays the poker minigame with tutorial sequences inserted before and after the base steps. Each
 * tutorial sequence is a flag in _playedSequences and plays at most once per game; StartMinigame
 * resets the flags before the base starts the loop. The first decision is a practice one: the
 * pirate's first roll is replaced with fixed dice, and the player's first answer only plays an
 * explanation instead of ending the round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker {
    [Minigame("minigames_poker_tutorial")]
    internal class MgPokerTutorial : MgPoker {

        /// <summary>
        /// Bit flags, so the sequences already played combine into one mask.
        /// </summary>
        [Flags]
        private enum PokerTutorialSequences {
            None = 0,
            RulesBase = 1 << 0,
            RulesCall1 = 1 << 1,
            RulesCall2 = 1 << 2,
            RulesReroll = 1 << 3,
            PlayerNoTutorial = 1 << 4,
            PlayerYesTutorial = 1 << 5,
        }

        private PokerTutorialSequences _playedSequences;
        private Dictionary<PokerTutorialSequences, ActionSequence> _tutorialSequences = new Dictionary<PokerTutorialSequences, ActionSequence>();
        /// <summary>
        /// True until the first PlayerDecide. PlayersRoll also reads it to fake only the first
        /// roll.
        /// </summary>
        private bool _firstDecision = true;

        public MgPokerTutorial(MinigameManager manager)
            : base(manager) {
        }

        public override void StartMinigame() {
            // Reset before base.StartMinigame, which already launches the game loop.
            _playedSequences = PokerTutorialSequences.None;
            _firstDecision = true;

            base.StartMinigame();
        }

        protected override IEnumerator PlayersRoll () {
            yield return Application.RunAsync(PlayTutorialSequence(PokerTutorialSequences.RulesBase));

            if (_state != GameState.TerminateGame) {
                yield return Application.RunAsync(base.PlayersRoll());

                if (_state != GameState.TerminateGame && _firstDecision) {
                    // Replaces the roll that the pirate has just rolled and animated. This happens
                    // only before the first decision.
                    _pirateRoll.FakeRoll(1, 1, 1, 2, 2);
                }
            }
        }

        protected override IEnumerator PirateCall() {
            yield return Application.RunAsync(PlayTutorialSequence(PokerTutorialSequences.RulesCall1));

            if (_state != GameState.TerminateGame) {
                yield return Application.RunAsync(base.PirateCall());

                if (_state != GameState.TerminateGame) {
                    yield return Application.RunAsync(PlayTutorialSequence(PokerTutorialSequences.RulesCall2));
                }
            }
        }

        /// <summary>
        /// The first decision shows the view and plays a tutorial sequence for the chosen answer.
        /// It neither sets TerminateLoop nor checks the roll, so the loop goes on to the player's
        /// call. Later decisions use the base rules.
        /// </summary>
        protected override IEnumerator PlayerDecide() {
            if (_firstDecision) {
                _firstDecision = false;

                yield return Application.RunAsync(WaitInput(_viewDecision));

                if (_state != GameState.TerminateGame) {
                    if (_viewDecision.Result == PokerViewDecision.DecisionResult.No) {
                        yield return Application.RunAsync(PlayTutorialSequence(PokerTutorialSequences.PlayerNoTutorial));
                    } else {
                        yield return Application.RunAsync(PlayTutorialSequence(PokerTutorialSequences.PlayerYesTutorial));
                    }
                }
            } else {
                yield return Application.RunAsync(base.PlayerDecide());
            }
        }

        protected override IEnumerator PlayerCall() {
            yield return Application.RunAsync(PlayTutorialSequence(PokerTutorialSequences.RulesReroll));

            if (_state != GameState.TerminateGame) {
                yield return Application.RunAsync(base.PlayerCall());
            }
        }

        private IEnumerator PlayTutorialSequence(PokerTutorialSequences seq) {
            // The flag is set before playing, so a sequence counts as played even if termination
            // cuts it short.
            if ((_playedSequences & seq) == 0) {
                _playedSequences |= seq;

                yield return Application.RunAsync(WaitSequenceComplete());

                if (_state != GameState.TerminateGame) {
                    PlaySequence(_tutorialSequences[seq]);

                    yield return Application.RunAsync(WaitSequenceComplete());
                }
            }
        }

        protected override void AssignSequences() {
            base.AssignSequences();

            _tutorialSequences.Clear();

            // AssignSequence replaces the base entries, so these two outcomes use tutorial
            // animations.
            AssignSequence(MgPoker.PokerSequence.PlayerNoWin, "sequences_poker_tutoria_no_win");
            AssignSequence(MgPoker.PokerSequence.PlayerNoLose, "sequences_poker_tutoria_no_lose");

            AssignTutorialSequence(PokerTutorialSequences.RulesBase, "sequences_poker_tutorial_base");
            AssignTutorialSequence(PokerTutorialSequences.RulesCall1, "sequences_poker_tutorial_call_1");
            AssignTutorialSequence(PokerTutorialSequences.RulesCall2, "sequences_poker_tutorial_call_2");
            AssignTutorialSequence(PokerTutorialSequences.RulesReroll, "sequences_poker_tutorial_reroll");
            AssignTutorialSequence(PokerTutorialSequences.PlayerNoTutorial, "sequences_poker_tutorial_decision_no");
            AssignTutorialSequence(PokerTutorialSequences.PlayerYesTutorial, "sequences_poker_tutorial_decision_yes");
        }

        private void AssignTutorialSequence(PokerTutorialSequences type, string assetId) {
            ActionSequencePool pool = PoolManager.Instance.GetPool<ActionSequencePool>();
            // Add throws on a duplicate key, which is why AssignSequences clears this table first.
            _tutorialSequences.Add(type, pool.GetTypedAssetById(assetId));
        }
    }
}
