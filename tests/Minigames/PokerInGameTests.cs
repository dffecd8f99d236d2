using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalsaNia.Tests.Gui;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Minigames;
using GalsaNia.UnityPlugins.Game.Minigames.Poker;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Minigames
{
    /// <summary>
    /// Poker dice in a running game: the chapter's logic starts "minigames_poker", MinigameManager
    /// starts MgPoker, its views' buttons are chosen as the controller does (picked, then accept),
    /// and its "win" or "lose" reaches the minigame's chart (sc_mg_poker), which sets a flag and
    /// stops it.
    /// </summary>
    [Collection("Game")]
    public class PokerInGameTests
    {
        private readonly GameRun _game;

        public PokerInGameTests(GameRun game)
        {
            _game = game;
            _game.UntilMainMenu();
        }

        private AbstractGameApplication App
        {
            get { return _game.Application; }
        }

        /// <summary>
        /// Moves the controller's pick to a button and presses accept, each once the GUI's effects
        /// (a panel fading in, a picked die's focus) no longer swallow input.
        /// </summary>
        private void Choose(Drawable button)
        {
            GuiSteps.WaitIdle(_game);
            App.GuiSystem.PickDrawable(button);
            GuiSteps.WaitIdle(_game);
            _game.Press(GuiSteps.Accept);
        }

        private static bool Holds(PokerRoll roll, PokerRollResult call)
        {
            return (roll.GetResult() & call) == call;
        }

        /// <summary>
        /// Plays one game to its end, steering to a win or a loss from what the model holds. The
        /// player believes a pirate's call that is true (for a win) or false (for a loss) and
        /// challenges it otherwise, but for a loss believes the opening call; rerolls the first die;
        /// and calls the lowest hand open that the dice hold (for a win) or lack (for a loss).
        /// Checks the logic's flag against the model and returns whether the game was won.
        /// </summary>
        private bool Play(bool forWin)
        {
            App.GameContext.GlobalSystem.RemoveFlag("poker_won");
            App.GameContext.GlobalSystem.RemoveFlag("poker_lost");
            App.ChapterLoader.LoadedChapter.ExportedFunctions.StartMinigame("minigames_poker");
            MgPoker poker = GuiSteps.Field<AbstractMinigame>(App.Minigames, "_currentMinigame") as MgPoker;
            Assert.NotNull(poker);
            PokerViewDecision decision = GuiSteps.Field<PokerViewDecision>(poker, "_viewDecision");
            PokerRerollView reroll = GuiSteps.Field<PokerRerollView>(poker, "_rerollView");
            PokerViewCall call = GuiSteps.Field<PokerViewCall>(poker, "_viewCall");
            PokerViewDie dice = GuiSteps.Field<PokerViewDie>(poker, "_viewDie");
            bool challenged = false;
            bool opening = true;

            for (int turn = 0; ; turn++)
            {
                Assert.True(turn < 40);
                _game.StepUntil(() => !App.GameContext.MinigameSystem.IsActive
                    || GuiSteps.Field<bool>(decision, "_active") || GuiSteps.Field<bool>(reroll, "_active") || GuiSteps.Field<bool>(call, "_active"));
                if (!App.GameContext.MinigameSystem.IsActive)
                {
                    break;
                }
                PokerRoll playerRoll = GuiSteps.Field<PokerRoll>(poker, "_playerRoll");
                if (GuiSteps.Field<bool>(decision, "_active"))
                {
                    PokerRollResult pirateCall = GuiSteps.Field<PokerRollResult?>(poker, "_pirateCall").Value;
                    bool believe = pirateCall != PokerRollResult.FiveOfAKind
                        && (opening && !forWin || Holds(GuiSteps.Field<PokerRoll>(poker, "_pirateRoll"), pirateCall) == forWin);
                    challenged = !believe;
                    opening = false;
                    Choose(GuiSteps.Field<LabelButton>(decision, challenged ? "_noButton" : "_yesButton"));
                    Assert.False(GuiSteps.Field<bool>(decision, "_active"));
                }
                else if (GuiSteps.Field<bool>(reroll, "_active"))
                {
                    Choose(GuiSteps.Field<List<Button>>(dice, "_dices")[0]);
                    Assert.Equal(new[] { 0 }, dice.SelectedDices);
                    Choose(GuiSteps.Field<LabelButton>(reroll, "_rerollButton"));
                    Assert.False(GuiSteps.Field<bool>(reroll, "_active"));
                }
                else
                {
                    // The dice shown in the view and in the scene are the player's roll.
                    List<Button> buttons = GuiSteps.Field<List<Button>>(dice, "_dices");
                    Dictionary<int, string> labels = Object.FindObjectsOfType<PokerDieIdentifier>()
                        .ToDictionary(d => d.index, d => d.GetComponentInChildren<TextMesh>().text);
                    for (int i = 0; i < 5; i++)
                    {
                        int value = playerRoll.GetRollAt(i);
                        Assert.Equal("dice" + value + "_n", buttons[i].StateNames[0]);
                        Assert.Equal(value == 6 ? "*" : value.ToString(), labels[i]);
                    }
                    var open = GuiSteps.Field<Dictionary<LabelButton, PokerRollResult>>(call, "_buttons").Where(b => b.Key.Pickable).ToList();
                    var pick = open.FirstOrDefault(b => Holds(playerRoll, b.Value) == forWin);
                    Choose(pick.Key ?? open[0].Key);
                    Assert.False(GuiSteps.Field<bool>(call, "_active"));
                    challenged = false;
                }
            }

            // Who challenged last decides: the player wins a challenge of a false pirate's call, and
            // the pirate's challenge of a true player's call.
            bool won = challenged
                ? !Holds(GuiSteps.Field<PokerRoll>(poker, "_pirateRoll"), GuiSteps.Field<PokerRollResult?>(poker, "_pirateCall").Value)
                : Holds(GuiSteps.Field<PokerRoll>(poker, "_playerRoll"), GuiSteps.Field<PokerRollResult?>(poker, "_playerCall").Value);
            Assert.Equal(won, App.GameContext.GlobalSystem.HasFlag("poker_won"));
            Assert.Equal(!won, App.GameContext.GlobalSystem.HasFlag("poker_lost"));
            Assert.Null(GuiSteps.Field<AbstractMinigame>(App.Minigames, "_currentMinigame"));
            return won;
        }

        /// <summary>
        /// One game is steered to a win and then one to a loss (the second game also finds its dice
        /// shown again). The dice are random (the engine's Random takes no seed here), so a game
        /// that still ends the other way is played again.
        /// </summary>
        [Fact]
        public void PlayedGamesEndInAWinAndInALossForTheLogic()
        {
            App.StartEpisode("episode_1");
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);

            foreach (bool forWin in new[] { true, false })
            {
                int games = 1;
                while (Play(forWin) != forWin)
                {
                    Assert.True(++games <= 20);
                }
            }

            _game.StopToMainMenu();
        }

        /// <summary>
        /// Nothing can be called above FiveOfAKind, so when the pirate calls it the decision panel
        /// offers only No, and the challenge ends the game for the logic.
        /// </summary>
        [Fact]
        public void AFiveOfAKindCallCanOnlyBeChallenged()
        {
            App.StartEpisode("episode_1");
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);
            App.ChapterLoader.LoadedChapter.ExportedFunctions.StartMinigame("minigames_poker");
            MgPoker poker = (MgPoker)GuiSteps.Field<AbstractMinigame>(App.Minigames, "_currentMinigame");
            PokerViewDecision decision = GuiSteps.Field<PokerViewDecision>(poker, "_viewDecision");
            FieldInfo pirateCall = typeof(MgPoker).GetField("_pirateCall", BindingFlags.NonPublic | BindingFlags.Instance);
            // The pirate's call is random: it is made FiveOfAKind while its call sequence plays.
            _game.StepUntil(() =>
            {
                var sequence = App.GameContext.SequencePlayer.PlayingMainSequence;
                if (sequence != null && sequence.Id.StartsWith("sequences_poker_pirate_call"))
                {
                    pirateCall.SetValue(poker, (PokerRollResult?)PokerRollResult.FiveOfAKind);
                }
                return GuiSteps.Field<bool>(decision, "_active");
            });
            LabelButton yes = GuiSteps.Field<LabelButton>(decision, "_yesButton");
            Assert.False(yes.Pickable || yes.Clickable);

            Choose(GuiSteps.Field<LabelButton>(decision, "_noButton"));
            _game.StepUntil(() => !App.GameContext.MinigameSystem.IsActive);
            Assert.True(App.GameContext.GlobalSystem.HasFlag("poker_won") || App.GameContext.GlobalSystem.HasFlag("poker_lost"));

            _game.StopToMainMenu();
        }
    }
}
