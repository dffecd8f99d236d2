/*
 * Starts a game in scene_yard and presses the right trigger on the party bar. It then checks that
 * the game context's current character, the scene's avatar and the party view's selected button
 * all move from char_hero to char_dog without a scene load. The finally block leaves to the main
 * menu, so the next test in the Game collection starts there.
 */
using System.Collections;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Tests.Gui;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Scenes
{
    [Collection("Game")]
    public class PartyTests
    {
        private readonly GameRun _game;

        public PartyTests(GameRun game)
        {
            // The main menu is reached by Ingame.Start, not here.
            _game = game;
        }

        [Fact]
        public void TheRightTriggerMakesTheOtherMemberTheAvatar()
        {
            Ingame.Start(_game, "scene_yard");
            var app = _game.Application;
            try
            {
                Assert.Equal("char_hero", app.SceneManager.GetAvatarCharacter().Character.Id);
                Assert.True(app.GameContext.Party.IsCharacterInParty("char_dog"));

                // The right trigger on the party bar: the dog's logic hears character.Activate and switches.
                GuiSteps.WaitIdle(_game);
                // The press comes after WaitIdle, so a GUI effect still running doesn't swallow
                // the trigger.
                _game.Press(KeyCode.Joystick2Button6);

                Assert.Equal("char_dog", app.GameContext.CurrentCharacter.Id);
                Assert.Equal("char_dog", app.SceneManager.GetAvatarCharacter().Character.Id);
                var members = GuiSteps.Field<IDictionary>(app.InGameViewManager.PartyView, "_members");
                foreach (DictionaryEntry member in members)
                {
                    // Each party button is selected exactly when its character is the dog, so the
                    // hero's button must be cleared too.
                    Assert.Equal(((Character)member.Value).Id == "char_dog", ((Button)member.Key).Selected);
                }
                // Same scene: no scene change, the characters swap in place.
                Assert.False(app.SceneManager.IsLoading);
                Assert.Equal("scene_yard", app.SceneManager.LoadedScene);
            }
            finally
            {
                Ingame.Leave(_game);
            }
        }
    }
}
