/*
 * Two in-game HUD views are checked by driving the shared game run into play, reading view
 * internals through GuiSteps.Field and feeding gamepad input through the fixture and Unity's input
 * and frame loop. xunit builds a new instance for each test, so the constructor puts every test
 * into the game first, and both tests end by returning to the main menu for the next test on the
 * same run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game.GUI;
using Xunit;

namespace GalsaNia.Tests.Gui
{
    /// <summary>
    /// The "Game" collection hands every test class in it the same GameRun and keeps them from
    /// running in parallel.
    /// </summary>
    [Collection("Game")]
    public class HudTests
    {
        private readonly GameRun _game;

        public HudTests(GameRun game)
        {
            _game = game;
            GuiSteps.ToIngame(_game);
        }

        /// <summary>
        /// A dialog started as the chapter's logic starts it: the stick moves down to the second
        /// option and accept gives it to the topic's logic (sc_topic_hello).
        /// </summary>
        [Fact]
        public void ADialogOptionChosenByStickAndAcceptReachesTheTopicLogic()
        {
            var context = _game.Application.GameContext;
            // Only log text written after this mark is searched, so lines from earlier tests
            // cannot satisfy the assertion.
            int start = _game.Log.Length;
            _game.Application.ChapterLoader.LoadedChapter.ExportedFunctions.StartDialog("topic_hello", "txt_ask", "txt_bye");

            var view = _game.Application.InGameViewManager.DialogView;
            var options = GuiSteps.Field<List<Container>>(view, "_options");
            Assert.Equal(new[] { "How are you?", "Goodbye." }, options.Select(o => ((Label)o).Text).ToArray());
            // Input is given only once the GUI reports idle, as elsewhere before a press.
            GuiSteps.WaitIdle(_game);
            // The axis is held at -1 for one frame and then released, so the dialog sees a single
            // step down, from the first option to the second ("Goodbye.").
            UnityEngine.Input.SetAxis("Axis 1 2", -1f);
            UnityEngine.FrameLoop.Step();
            UnityEngine.Input.SetAxis("Axis 1 2", 0f);
            UnityEngine.FrameLoop.Step();
            _game.Press(GuiSteps.Accept);

            Assert.Contains("sc_topic_hello: dialog.Select txt_bye", _game.Log.Substring(start));
            Assert.False(context.DialogSystem.IsActive);
            GuiSteps.ToMainMenu(_game);
        }

        [Fact]
        public void ThePartyBarShowsAPortraitPerMemberWithTheActiveOneSelected()
        {
            // Keys of this dictionary are the portrait buttons and values are their characters.
            var members = GuiSteps.Field<IDictionary>(_game.Application.InGameViewManager.PartyView, "_members");
            Assert.Equal(new[] { "char_hero", "char_dog" }, members.Values.Cast<Character>().Select(c => c.Id).ToArray());
            foreach (DictionaryEntry member in members)
            {
                // Each portrait must be selected exactly when its character is char_hero.
                Assert.Equal(((Character)member.Value).Id == "char_hero", ((Button)member.Key).Selected);
            }
            GuiSteps.ToMainMenu(_game);
        }
    }
}
