using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Tests.Support;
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
            _game = game;
        }

        [Fact]
        public void SwitchingTheCurrentCharacterMakesTheOtherMemberTheAvatar()
        {
            Ingame.Start(_game, "scene_yard");
            var app = _game.Application;
            try
            {
                Assert.Equal("char_hero", app.SceneManager.GetAvatarCharacter().Character.Id);
                Assert.True(app.GameContext.Party.IsCharacterInParty("char_dog"));

                var dog = PoolManager.Instance.GetPool<CharacterPool>().GetTypedAssetById("char_dog");
                app.GameContext.SetCurrentCharacter(dog);
                FrameLoop.Step();

                Assert.Equal("char_dog", app.GameContext.CurrentCharacter.Id);
                Assert.Equal("char_dog", app.SceneManager.GetAvatarCharacter().Character.Id);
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
