using System.Collections.Generic;
using System.Linq;
using GalsaNia.Tests.Gui;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Minigames;
using GalsaNia.UnityPlugins.Game.Minigames.PickingStones;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Minigames
{
    /// <summary>
    /// Nim in a running game: the chapter's logic starts "minigames_nim" (the exported
    /// StartMinigame), MinigameManager starts MgPickingStones, the GUI's clicks play it, and its
    /// event reaches the minigame's chart (sc_mg_nim), which sets a flag and stops it.
    /// </summary>
    [Collection("Game")]
    public class NimInGameTests
    {
        private readonly GameRun _game;

        public NimInGameTests(GameRun game)
        {
            _game = game;
            _game.UntilMainMenu();
        }

        private AbstractGameApplication App
        {
            get { return _game.Application; }
        }

        private MgPickingStones StartNim()
        {
            App.StartEpisode("episode_1");
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);
            App.ChapterLoader.LoadedChapter.ExportedFunctions.StartMinigame("minigames_nim");
            Assert.True(App.GameContext.MinigameSystem.IsActive);
            MgPickingStones nim = GuiSteps.Field<AbstractMinigame>(App.Minigames, "_currentMinigame") as MgPickingStones;
            Assert.NotNull(nim);
            return nim;
        }

        private void AssertStopped()
        {
            Assert.False(App.GameContext.MinigameSystem.IsActive);
            Assert.Null(GuiSteps.Field<AbstractMinigame>(App.Minigames, "_currentMinigame"));
        }

        [Fact]
        public void CancelSendsQuitToTheLogicWhichStopsTheMinigame()
        {
            MgPickingStones nim = StartNim();
            FrameLoop.Run(10);

            GuiSteps.Field<Button>(nim, "_cancelBtn").Click();

            Assert.True(App.GameContext.GlobalSystem.HasFlag("nim_quit"));
            AssertStopped();
            _game.StopToMainMenu();
        }

        /// <summary>
        /// Plays until the minigame stops: at each of the player's turns the move (row, count)
        /// is chosen from the model's rows, the marbles are clicked as the GUI does (hover,
        /// click) and then Ready.
        /// </summary>
        private void Play(MgPickingStones nim, System.Func<List<int>, int[]> move)
        {
            List<List<GuiMarble>> rows = GuiSteps.Field<List<List<GuiMarble>>>(nim, "_marbleRows");
            Assert.Equal(new[] { 1, 3, 5, 7 }, rows.Select(r => r.Count));
            Button ready = GuiSteps.Field<Button>(nim, "_readyBtn");

            int turns = 0;
            while (true)
            {
                _game.StepUntil(() => GuiSteps.Field<object>(nim, "_state").ToString() == "PlayerTurn" || !App.GameContext.MinigameSystem.IsActive);
                if (!App.GameContext.MinigameSystem.IsActive)
                {
                    break;
                }
                FrameLoop.Run(15);
                NimGame model = GuiSteps.Field<NimGame>(nim, "_game");
                Assert.Equal(model._rows, rows.Select(r => r.Count(m => m.Visible)));
                int[] take = move(model._rows);
                foreach (GuiMarble marble in rows[take[0]].Where(m => m.Visible).Take(take[1]))
                {
                    Assert.True(marble.Pickable);
                    marble.MouseEnter();
                    marble.Click();
                    marble.MouseLeave();
                    Assert.True(marble.IsSelected());
                }
                ready.Click();
                Assert.True(++turns < 16);
            }
        }

        /// <summary>
        /// The AI opens (nate_start is false); the player takes one marble from the first row
        /// left each turn and the AI leaves the last marble to the player, who loses (misère).
        /// </summary>
        [Fact]
        public void APlayedGameEndsInLoseForTheLogic()
        {
            MgPickingStones nim = StartNim();
            Play(nim, rows => new[] { rows.FindIndex(n => n > 0), 1 });

            Assert.Contains("YOU LOSE!", _game.Log);
            Assert.True(App.GameContext.GlobalSystem.HasFlag("nim_lost"));
            Assert.False(App.GameContext.GlobalSystem.HasFlag("nim_won"));
            AssertStopped();
            _game.StopToMainMenu();
        }

        /// <summary>
        /// The AI's opening leaves a nim sum; the player answers with the misère strategy and
        /// leaves the last marble to the AI.
        /// </summary>
        [Fact]
        public void APlayedGameEndsInWinForTheLogic()
        {
            MgPickingStones nim = StartNim();
            Play(nim, Misere);

            Assert.Contains("YOU WIN!", _game.Log);
            Assert.True(App.GameContext.GlobalSystem.HasFlag("nim_won"));
            Assert.False(App.GameContext.GlobalSystem.HasFlag("nim_lost"));
            AssertStopped();
            _game.StopToMainMenu();
        }

        private static int[] Misere(List<int> rows)
        {
            int sum = rows.Aggregate(0, (a, n) => a ^ n);
            List<int> big = Enumerable.Range(0, rows.Count).Where(i => rows[i] > 1).ToList();
            if (big.Count == 1)
            {
                // Leave an odd number of single marbles.
                int ones = rows.Count(n => n == 1);
                int keep = ones % 2 == 1 ? 0 : 1;
                return new[] { big[0], rows[big[0]] - keep };
            }
            for (int i = 0; i < rows.Count; i++)
            {
                if ((rows[i] ^ sum) < rows[i])
                {
                    return new[] { i, rows[i] - (rows[i] ^ sum) };
                }
            }
            return new[] { rows.FindIndex(n => n > 0), 1 };
        }
    }
}
