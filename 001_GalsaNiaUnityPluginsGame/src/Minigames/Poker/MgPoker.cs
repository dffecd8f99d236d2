/*
 * Runs a dice-bluffing game between the player and a computer pirate as a chain of coroutines.
 * StartMinigame resets both rolls, starts the four views, loads the animation sequences and
 * launches GameLoopA. Each round rolls both hands, then the sides take turns calling a result and
 * either accepting or challenging the other's call. A challenge sets TerminateLoop, and the
 * running loop then starts the other loop and ends, so GameLoopA and GameLoopB alternate on who
 * calls first. Every coroutine reads the shared _state after each wait, so StopMinigame setting
 * TerminateGame unwinds them all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker {
    [Minigame("minigames_poker")]
    internal class MgPoker : AbstractMinigame {
        protected enum PokerSequence {
            PlayerRolls,
            PirateRolls,
            PirateReRolls,
            PlayerReRolls,
            PlayerYes,
            PlayerNoWin,
            PlayerNoLose,
            PirateYes,
            PirateNoWin,
            PirateNoLose,
        }

        protected enum GameState { Inactive, PlayLoopA, PlayLoopB, TerminateLoop, TerminateGame };

        private PokerRoll _playerRoll = new PokerRoll(6);
        protected PokerRoll _pirateRoll = new PokerRoll(0);
        /// <summary>
        /// Null means that side has not called yet in the current round. PlayersRoll resets both,
        /// and PlayerCall skips its reroll step while _pirateCall is null.
        /// </summary>
        private PokerRollResult? _playerCall = null;
        private PokerRollResult? _pirateCall = null;

        /// <summary>
        /// Filled by AssignSequences on each start. AssignSequence overwrites existing keys, but
        /// the two call tables use Add, so each result can be registered only once between clears.
        /// </summary>
        private Dictionary<PokerSequence, ActionSequence> _sequences = new Dictionary<PokerSequence, ActionSequence>();
        private Dictionary<PokerRollResult, ActionSequence> _playerCallSequences = new Dictionary<PokerRollResult, ActionSequence>();
        private Dictionary<PokerRollResult, ActionSequence> _pirateCallSequences = new Dictionary<PokerRollResult, ActionSequence>();

        private PokerViewDie _viewDie;
        private PokerRerollView _rerollView;
        private PokerViewCall _viewCall;

        protected PokerViewDecision _viewDecision;
        /// <summary>
        /// Shared by every coroutine. The loops set PlayLoopA or PlayLoopB, a challenge sets
        /// TerminateLoop, and StopMinigame sets TerminateGame. Every wait loop polls it.
        /// </summary>
        protected GameState _state;

        public MgPoker(MinigameManager manager) : base(manager) {
            _viewDie = new PokerViewDie(this);
            _rerollView = new PokerRerollView(this);
            _viewCall = new PokerViewCall(this);
            _viewDecision = new PokerViewDecision(this);
        }

        public override void StartMinigame() {
            base.StartMinigame();

            // Released again in StopMinigame.
            Application.GameControl.BlockInteraction(BlockOperations.Minigame);

            // New roll objects on each start, so a replay does not keep the dice of the previous
            // game.
            _playerRoll = new PokerRoll(6);
            _pirateRoll = new PokerRoll(0);

            // Every PokerDieIdentifier in the scene is handed to the player's roll for display;
            // the pirate roll gets no visualization here.
            var dices = GameObject.FindObjectsOfType<PokerDieIdentifier>();
            _playerRoll.SetVisualization(dices);

            _viewDie.Start(Application.GuiSystem, Application.GuiElementFactory);
            _rerollView.Start(Application.GuiSystem, Application.GuiElementFactory);
            _viewCall.Start(Application.GuiSystem, Application.GuiElementFactory);
            _viewDecision.Start(Application.GuiSystem, Application.GuiElementFactory);

            // Runs after the views start and before the loop, because every step looks up its
            // animation in these dictionaries.
            AssignSequences();

            Application.RunAsync(GameLoopA());
        }

        public override void StopMinigame() {
            base.StopMinigame();

            _viewDie.Stop();
            _rerollView.Stop();
            _viewCall.Stop();
            _viewDecision.Stop();

            Application.GameControl.UnblockInteraction(BlockOperations.Minigame);

            // Set after the views stop; running coroutines see it at their next poll, skip their
            // remaining steps and return.
            _state = GameState.TerminateGame;
        }

        public override void Pause() {
            _viewDie.Pause();
            _rerollView.Pause();
            _viewCall.Pause();
            _viewDecision.Pause();

            base.Pause();
        }

        public override void Resume() {
            _viewDie.Resume();
            _rerollView.Resume();
            _viewCall.Resume();
            _viewDecision.Resume();

            base.Resume();
        }

        /// <summary>
        /// Here the pirate calls first. After PlayersRoll, each pass runs the pirate's call, the
        /// player's accept or challenge, the player's call and then the pirate's accept or
        /// challenge. On TerminateLoop the other loop is started and this one breaks, so only one
        /// loop is active, and GameLoopB's first line replaces TerminateLoop with PlayLoopB.
        /// </summary>
        private IEnumerator GameLoopA() {
            _state = GameState.PlayLoopA;

            yield return Application.RunAsync(PlayersRoll());

            if (_state != GameState.TerminateGame) {
                while (_state != GameState.TerminateGame) {
                    yield return Application.RunAsync(PirateCall());

                    if (_state == GameState.TerminateGame) { break; }

                    yield return Application.RunAsync(PlayerDecide());

                    if (_state == GameState.TerminateGame) { break; }
                    // Started without yielding on it, so this coroutine can finish instead of
                    // staying suspended under every later round.
                    if (_state == GameState.TerminateLoop) { Application.RunAsync(GameLoopB()); break; }

                    if (_state == GameState.TerminateGame) { break; }

                    yield return Application.RunAsync(PlayerCall());

                    if (_state == GameState.TerminateGame) { break; }

                    yield return Application.RunAsync(PirateDecide());

                    if (_state == GameState.TerminateLoop) { Application.RunAsync(GameLoopB()); break; }
                }
            }
        }

        /// <summary>
        /// Mirror of GameLoopA with the player calling first. PlayersRoll cleared _pirateCall, so
        /// the first PlayerCall skips the reroll step and sets no minimum above None.
        /// </summary>
        private IEnumerator GameLoopB() {
            _state = GameState.PlayLoopB;

            yield return Application.RunAsync(PlayersRoll());

            if (_state != GameState.TerminateGame) {
                while (_state != GameState.TerminateGame) {
                    yield return Application.RunAsync(PlayerCall());

                    if (_state == GameState.TerminateGame) { break; }

                    yield return Application.RunAsync(PirateDecide());

                    if (_state == GameState.TerminateLoop) { Application.RunAsync(GameLoopA()); break; }
                
                    if (_state == GameState.TerminateGame) { break; }

                    yield return Application.RunAsync(PirateCall());

                    if (_state == GameState.TerminateGame) { break; }

                    yield return Application.RunAsync(PlayerDecide());

                    if (_state == GameState.TerminateGame) { break; }
                    if (_state == GameState.TerminateLoop) { Application.RunAsync(GameLoopA()); break; }
                }
            }
        }

        /// <summary>
        /// Clears both calls, then rolls and animates the pirate's dice before the player's. The
        /// die view shows the player's new values only after the roll sequence has finished.
        /// </summary>
        protected virtual IEnumerator PlayersRoll() {
            _playerCall = null;
            _pirateCall = null;

            _pirateRoll.Roll();
            yield return Application.RunAsync(PlaySequence(MgPoker.PokerSequence.PirateRolls));

            if (_state != GameState.TerminateGame) {
                Debug.Log(_pirateRoll.ToString());

                _playerRoll.Roll();

                yield return Application.RunAsync(PlaySequence(MgPoker.PokerSequence.PlayerRolls));

                if (_state != GameState.TerminateGame) {
                    _viewDie.UpdateRoll(_playerRoll);
                    Debug.Log(_playerRoll.ToString());
                }
            }
        }

        /// <summary>
        /// Chooses the pirate's call from its real roll and bluffs when that roll is too weak.
        /// Facing a player call at or above its best hand, the pirate rerolls once; if it is still
        /// not above, it calls a random result above the player's call. When opening with TwoPair
        /// or less, it calls a random result above None. In the other cases it calls its real best
        /// hand.
        /// </summary>
        protected virtual IEnumerator PirateCall() {
            PokerRollResult pirateResult = _pirateRoll.GetResult();

            if (_playerCall.HasValue) {
                if (_playerCall >= Flaten(pirateResult)) { 
                    _pirateRoll.RerollAi();

                    yield return Application.RunAsync(PlaySequence(MgPoker.PokerSequence.PirateReRolls));

                    if (_state == GameState.TerminateGame) { yield break; }
                    Debug.Log(_pirateRoll.ToString());

                    pirateResult = _pirateRoll.GetResult();

                    if (Flaten(pirateResult) <= _playerCall.Value) {
                        pirateResult = PickRandom(_playerCall.Value);
                    }
                }
            } else {
                if (Flaten(pirateResult) <= PokerRollResult.TwoPair) {
                    pirateResult = PickRandom(PokerRollResult.None);
                }
            }

            // Flaten leaves a single member unchanged, so a picked bluff is stored as is.
            _pirateCall = Flaten(pirateResult);

            yield return Application.RunAsync(PlayCallSequence(_pirateCall.Value, false));
        }

        /// <summary>
        /// When answering a pirate call, the player first chooses dice to reroll. Clicking the
        /// reroll view's button ends that wait, and each die selected in the die view is rerolled.
        /// The call view then opens with the pirate's call, or None, as its minimum, and its result
        /// becomes _playerCall.
        /// </summary>
        protected virtual IEnumerator PlayerCall() {
            if (_pirateCall.HasValue) { 
                _viewDie.EnableInput(_rerollView);

                yield return Application.RunAsync(WaitInput(_rerollView));

                if (_state == GameState.TerminateGame) { yield break; }

                _viewDie.DisableInput();

                // Tracks whether SelectedDices yielded any die, so the reroll animation and view
                // update happen only when dice changed.
                bool rerolled = false;
                foreach (var die in _viewDie.SelectedDices) {
                    _playerRoll.Reroll(die);
                    rerolled = true;
                }

                if (rerolled) {
                    yield return Application.RunAsync(PlaySequence(MgPoker.PokerSequence.PlayerReRolls));

                    if (_state == GameState.TerminateGame) { yield break; }

                    _viewDie.UpdateRoll(_playerRoll);
                }
            }

            _viewCall.SetMinCall(_pirateCall.HasValue ? _pirateCall.Value : PokerRollResult.None);

            yield return Application.RunAsync(WaitInput(_viewCall));

            if (_state == GameState.TerminateGame) { yield break; }

            _playerCall = _viewCall.Result;

            yield return Application.RunAsync(PlayCallSequence(_playerCall.Value, true));
        }

        /// <summary>
        /// Reduces a bit set of results to its single highest member. Enum.GetValues returns
        /// members sorted by underlying value, so scanning from the end finds the highest member
        /// whose bits are all present. Index 0 is never tested, and None is returned when nothing
        /// else matches. Example: with members [None, A, B] and flags holding only A's bits, B
        /// fails the test and A is returned.
        /// </summary>
        private PokerRollResult Flaten(PokerRollResult flags) {
            PokerRollResult[] values = (PokerRollResult[])Enum.GetValues(typeof(PokerRollResult));
            for (int i = values.Length - 1; i > 0; i--) {
                if ((flags & values[i]) == values[i]) {
                    return values[i];
                }
            }

            return PokerRollResult.None;
        }

        /// <summary>
        /// Draws a random result strictly above min, weighted towards lower results: the member at
        /// index i is added values.Length - i times. Example with four members and min at index 0:
        /// indexes 1, 2 and 3 get 3, 2 and 1 entries, giving odds of 3/6, 2/6 and 1/6. At least one
        /// member must lie above min, or the list stays empty.
        /// </summary>
        private PokerRollResult PickRandom(PokerRollResult min) {
            List<PokerRollResult> results = new List<PokerRollResult>();

            PokerRollResult[] values = (PokerRollResult[])Enum.GetValues(typeof(PokerRollResult));
            for(int i = 0; i < values.Length; i++) {
                if (values[i] > min) {
                    for(int j = 0; j < values.Length - i; j++) {
                        results.Add(values[i]);
                    }
                }
            }

            // The integer overload of Random.Range excludes its upper bound, so rand is always a
            // valid index.
            int rand = UnityEngine.Random.Range(0, results.Count);
            return results[rand];
        }

        /// <summary>
        /// The player accepts or challenges the pirate's call. A challenge (No) ends the round and
        /// checks the pirate's real roll. If the roll lacks any bit of the called result, the
        /// pirate bluffed and the player wins; otherwise the player loses.
        /// </summary>
        protected virtual IEnumerator PlayerDecide() {
            // Accepting a FiveOfAKind call is not offered, since nothing can be called above it;
            // the player must challenge. AllowYes follows the panel's Show, which turns Yes on.
            IEnumerator decision = WaitInput(_viewDecision);
            // MoveNext runs WaitInput up to its first yield. RunAsync then continues the same
            // enumerator, so Show is not called a second time.
            decision.MoveNext();
            _viewDecision.AllowYes(_pirateCall.Value != PokerRollResult.FiveOfAKind);

            yield return Application.RunAsync(decision);

            if (_state == GameState.TerminateGame) { yield break; }

            if (_viewDecision.Result == PokerViewDecision.DecisionResult.No) {
                // Set before the outcome animation, so the calling loop switches to the other loop
                // once this returns.
                _state = GameState.TerminateLoop;

                if ((_pirateCall & _pirateRoll.GetResult()) != _pirateCall) {
                    yield return Application.RunAsync(PlaySequence(MgPoker.PokerSequence.PlayerNoWin));

                    if (_state != GameState.TerminateGame) {
                        SendEvent("win");
                    }
                } else {
                    yield return Application.RunAsync(PlaySequence(MgPoker.PokerSequence.PlayerNoLose));

                    if (_state != GameState.TerminateGame) {
                        SendEvent("lose");
                    }
                }
            } else {
                yield return Application.RunAsync(PlaySequence(MgPoker.PokerSequence.PlayerYes));
            }
        }

        /// <summary>
        /// The pirate challenges with the probability that GetChanceForRoll gives for the player's
        /// call. Example: for a FullHouse call, roll is drawn from [0,1] and the pirate challenges
        /// when roll &lt;= 0.4, about 40% of the time. The check of the player's real roll works as
        /// in PlayerDecide, with win and lose swapped.
        /// </summary>
        private IEnumerator PirateDecide() {
            float value = GetChanceForRoll(_playerCall.Value);
            float roll = UnityEngine.Random.Range(0.0f, 1.0f);

            if (roll <= value) {
                _state = GameState.TerminateLoop;

                if ((_playerCall & _playerRoll.GetResult()) != _playerCall) {
                    yield return Application.RunAsync(PlaySequence(MgPoker.PokerSequence.PirateNoWin));

                    if (_state != GameState.TerminateGame) {
                        SendEvent("lose");
                    }
                } else {
                    yield return Application.RunAsync(PlaySequence(MgPoker.PokerSequence.PirateNoLose));

                    if (_state != GameState.TerminateGame) {
                        SendEvent("win");
                    }
                }
            } else {
                yield return Application.RunAsync(PlaySequence(MgPoker.PokerSequence.PirateYes));
            }
        }

        /// <summary>
        /// FiveOfAKind returns 1.0, and the float Random.Range includes 1.0, so that call is always
        /// challenged. Results not listed here, such as Pair, return 0.0 and are challenged only on
        /// a roll of exactly 0.
        /// </summary>
        private float GetChanceForRoll(PokerRollResult result) {
            switch (result) {
                case PokerRollResult.TwoPair:
                    return 0.05f;
                case PokerRollResult.ThreeOfAKind:
                    return 0.2f;
                case PokerRollResult.Street:
                    return 0.35f;
                case PokerRollResult.FullHouse:
                    return 0.4f;
                case PokerRollResult.FourOfAKind:
                    return 0.5f;
                case PokerRollResult.FiveOfAKind:
                    return 1.0f;
                default:
                    return 0.0f;
            }
        }

        /// <summary>
        /// First waits for any running sequence so that two never overlap, then starts the mapped
        /// one and waits for it to end. Both waits stop early on TerminateGame.
        /// </summary>
        private IEnumerator PlaySequence(PokerSequence sequence) {
            yield return Application.RunAsync(WaitSequenceComplete());

            if (_state != GameState.TerminateGame) {
                PlaySequence(_sequences[sequence]);

                yield return Application.RunAsync(WaitSequenceComplete());
            }
        }

        /// <summary>
        /// Works like PlaySequence but picks from the player's or the pirate's call table. The
        /// result must be one of the seven results that AssignSequences registers.
        /// </summary>
        private IEnumerator PlayCallSequence(PokerRollResult result, bool player) {
            yield return Application.RunAsync(WaitSequenceComplete());

            if (_state != GameState.TerminateGame) {
                if (player) {
                    PlaySequence(_playerCallSequences[result]);
                } else {
                    PlaySequence(_pirateCallSequences[result]);
                }
                yield return Application.RunAsync(WaitSequenceComplete());
            }
        }

        protected void PlaySequence(ActionSequence seq) {
            Application.GameContext.SequencePlayer.PlaySequence(seq);
        }

        /// <summary>
        /// Polls once a frame until the shared sequence player is idle or the game is terminating.
        /// </summary>
        protected IEnumerator WaitSequenceComplete() {
            while (_state != GameState.TerminateGame && Application.GameContext.SequencePlayer.IsActive) {
                yield return null;
            }
        }

        /// <summary>
        /// Shows the view, then polls HasInput each frame. Termination also ends this wait, so
        /// callers check _state before they read the view's result.
        /// </summary>
        protected IEnumerator WaitInput(AbstractPokerView view) {
            view.Show();

            while (_state != GameState.TerminateGame && !view.HasInput()) {
                yield return null;
            }
        }

        /// <summary>
        /// Virtual so a subclass can call it and then add or replace entries. Clearing first lets a
        /// restart rebuild the tables without duplicate keys in the Add-based call tables.
        /// </summary>
        protected virtual void AssignSequences() {
            _sequences.Clear();

            AssignSequence(MgPoker.PokerSequence.PlayerRolls , "sequences_poker_ivo_roll"            );
            AssignSequence(MgPoker.PokerSequence.PlayerReRolls, "sequences_poker_ivo_reroll"         );
            AssignSequence(MgPoker.PokerSequence.PlayerYes    , "sequences_poker_ivo_decision_yes"   );
            AssignSequence(MgPoker.PokerSequence.PlayerNoWin  , "sequences_poker_ivo_decision_no_win");
            AssignSequence(MgPoker.PokerSequence.PlayerNoLose , "sequences_poker_ivo_decision_no_lose"  );
            AssignSequence(MgPoker.PokerSequence.PirateRolls  , "sequences_poker_pirate_roll"        );
            AssignSequence(MgPoker.PokerSequence.PirateReRolls, "sequences_poker_pirate_reroll"      );
            AssignSequence(MgPoker.PokerSequence.PirateYes    , "sequences_poker_pirate_decision_yes"   );
            AssignSequence(MgPoker.PokerSequence.PirateNoWin  , "sequences_poker_pirate_decision_no_win");
            AssignSequence(MgPoker.PokerSequence.PirateNoLose , "sequences_poker_pirate_decision_no_lose"  );

            _playerCallSequences.Clear();

            AssignCallSequence(true, PokerRollResult.Pair        , "sequences_poker_ivo_call_pair"        );
            AssignCallSequence(true, PokerRollResult.TwoPair     , "sequences_poker_ivo_call_twopair"     );
            AssignCallSequence(true, PokerRollResult.ThreeOfAKind, "sequences_poker_ivo_call_threeofakind");
            AssignCallSequence(true, PokerRollResult.Street      , "sequences_poker_ivo_call_street"      );
            AssignCallSequence(true, PokerRollResult.FullHouse   , "sequences_poker_ivo_call_fullhouse"   );
            AssignCallSequence(true, PokerRollResult.FourOfAKind , "sequences_poker_ivo_call_fourofakind" );
            AssignCallSequence(true, PokerRollResult.FiveOfAKind , "sequences_poker_ivo_call_fiveofakind" );

            _pirateCallSequences.Clear();

            AssignCallSequence(false, PokerRollResult.Pair        , "sequences_poker_pirate_call_pair"        );
            AssignCallSequence(false, PokerRollResult.TwoPair     , "sequences_poker_pirate_call_twopair"     );
            AssignCallSequence(false, PokerRollResult.ThreeOfAKind, "sequences_poker_pirate_call_threeofakind");
            AssignCallSequence(false, PokerRollResult.Street      , "sequences_poker_pirate_call_street"      );
            AssignCallSequence(false, PokerRollResult.FullHouse   , "sequences_poker_pirate_call_fullhouse"   );
            AssignCallSequence(false, PokerRollResult.FourOfAKind , "sequences_poker_pirate_call_fourofakind" );
            AssignCallSequence(false, PokerRollResult.FiveOfAKind , "sequences_poker_pirate_call_fiveofakind" );
        }

        /// <summary>
        /// Replaces an existing entry instead of throwing, so an override can swap a sequence that
        /// the base registered.
        /// </summary>
        protected void AssignSequence(PokerSequence type, string assetId) {
            ActionSequencePool pool = PoolManager.Instance.GetPool<ActionSequencePool>();
            if (_sequences.ContainsKey(type)) {
                _sequences[type] = pool.GetTypedAssetById(assetId);
            } else {
                _sequences.Add(type, pool.GetTypedAssetById(assetId));
            }
        }

        /// <summary>
        /// Uses Dictionary.Add, so registering the same result twice without a Clear throws.
        /// </summary>
        private void AssignCallSequence(bool player, PokerRollResult result, string assetId) {
            ActionSequencePool pool = PoolManager.Instance.GetPool<ActionSequencePool>();

            if (player) {
                _playerCallSequences.Add(result, pool.GetTypedAssetById(assetId));
            } else {
                _pirateCallSequences.Add(result, pool.GetTypedAssetById(assetId));
            }
        }
    }
}
