using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Tests.Gui;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.Minigames;
using GalsaNia.UnityPlugins.Game.Minigames.DrunkenPunch;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Minigames
{
    [Collection("Game")]
    public class DrunkenPunchHitTests
    {
        private readonly GameRun _game;

        public DrunkenPunchHitTests(GameRun game)
        {
            _game = game;
            _game.UntilMainMenu();
        }

        private AbstractGameApplication App
        {
            get { return _game.Application; }
        }

        /// <summary>
        /// The logic starts the punch; the stick steers the cursor onto each of the five targets,
        /// which stay on screen, and the accept button punches it. After each of the first four
        /// hits sc_mg_punch plays its sequence for seq01..seq04, after the fifth "done" stops the
        /// minigame, and five hits grant the achievement.
        /// </summary>
        [Fact]
        public void FiveTargetsHitByInputPlayTheLogicsSequencesAndGrantTheAchievement()
        {
            App.StartEpisode("episode_1");
            _game.StepUntil(() => App.ApplicationState == ApplicationState.Ingame);
            App.ChapterLoader.LoadedChapter.ExportedFunctions.StartMinigame("minigames_drunkenpunch");
            MgDrunkenPunch punch = Assert.IsType<MgDrunkenPunch>(GuiSteps.Field<AbstractMinigame>(App.Minigames, "_currentMinigame"));
            ZoneChase cursor = GuiSteps.Field<ZoneChase>(punch, "_cursorMotion");

            List<string> played = new List<string>();
            for (int frame = 0; App.GameContext.MinigameSystem.IsActive; frame++)
            {
                Assert.True(frame < 900, "the targets were not all hit; log:\n" + _game.Log);
                Assert.True(App.GuiSystem.SafeFrame.ScreenRect.Contains(punch.TargetScreenPos), "target off screen at " + punch.TargetScreenPos);
                // The stick pushes the cursor toward the target (its y axis is flipped); the
                // button is held while the cursor is on the target.
                Vector3 toTarget = punch.TargetScreenPos - cursor.Value;
                Input.SetAxis("Axis 1 1", toTarget.normalized.x);
                Input.SetAxis("Axis 1 2", -toTarget.normalized.y);
                Input.SetKey(KeyCode.Joystick2Button2, toTarget.magnitude < 30f);
                FrameLoop.Step();
                ActionSequence sequence = App.GameContext.SequencePlayer.PlayingMainSequence;
                if (sequence != null && !played.Contains(sequence.Id))
                    played.Add(sequence.Id);
            }
            Input.SetAxis("Axis 1 1", 0f);
            Input.SetAxis("Axis 1 2", 0f);
            Input.SetKey(KeyCode.Joystick2Button2, false);

            Assert.Equal(new[] { "seq_punch01", "seq_punch02", "seq_punch03", "seq_punch04" }, played);
            Assert.True(App.GameContext.GlobalSystem.HasFlag("punch_done"));
            Assert.Null(GuiSteps.Field<AbstractMinigame>(App.Minigames, "_currentMinigame"));
            Assert.True(App.Achievements.GetAchievementState("mg_punch"));

            _game.StopToMainMenu();
        }
    }
}
