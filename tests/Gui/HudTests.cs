using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game.GUI;
using Xunit;

namespace GalsaNia.Tests.Gui
{
    [Collection("Game")]
    public class HudTests
    {
        private readonly GameRun _game;

        public HudTests(GameRun game)
        {
            _game = game;
            GuiSteps.ToIngame(_game);
        }

        [Fact]
        public void ADialogOptionChosenInTheViewReachesTheTopicLogic()
        {
            var context = _game.Application.GameContext;
            Asset topic = PoolManager.Instance.GetAssetById("topic_hello");
            var heard = new List<string>();
            topic.Logic = new AssetLogic(topic, (name, data) => heard.Add(name + ":" + data));
            var pool = PoolManager.Instance.GetPool<TextPool>();
            context.DialogSystem.Start(topic.GetLogic(), new[] { pool.GetTypedAssetById("txt_ask"), pool.GetTypedAssetById("txt_bye") });

            var view = _game.Application.InGameViewManager.DialogView;
            var options = GuiSteps.Field<List<Container>>(view, "_options");
            Assert.Equal(2, options.Count);
            GuiSteps.WaitIdle(_game);
            _game.Application.GuiSystem.PickDrawable((Drawable)options[1]);
            _game.Press(GuiSteps.Accept);

            Assert.Equal(new[] { "dialog.Select:txt_bye" }, heard);
            Assert.False(context.DialogSystem.IsActive);
            topic.Logic = null;
            GuiSteps.ToMainMenu(_game);
        }

        [Fact]
        public void ThePartyBarShowsAPortraitPerMemberWithTheActiveOneSelected()
        {
            var members = GuiSteps.Field<IDictionary>(_game.Application.InGameViewManager.PartyView, "_members");
            Assert.Equal(new[] { "char_hero", "char_dog" }, members.Values.Cast<Character>().Select(c => c.Id).ToArray());
            foreach (DictionaryEntry member in members)
            {
                Assert.Equal(((Character)member.Value).Id == "char_hero", ((Button)member.Key).Selected);
            }
            GuiSteps.ToMainMenu(_game);
        }
    }
}
