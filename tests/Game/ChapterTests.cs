/*
 * Loads the data folder's episode_1 chapters through the shared game and checks the asset pools
 * that they fill. It then runs an item's logic in a hand-built game context. It also runs a state
 * chart whose script does not parse and checks that the error is logged.
 */
using System.Linq;
using System.Xml;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Scripting;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game;
using Xunit;

namespace GalsaNia.Tests.Game
{
    [Collection("Game")]
    public class ChapterTests
    {
        private readonly GameRun _game;

        public ChapterTests(GameRun game)
        {
            _game = game;
            _game.UntilMainMenu();
        }

        [Fact]
        public void AChapterLoadsItsPoolsFromTheDataFolder()
        {
            Assert.Contains(_game.Application.ChapterLoader.Episodes, e => e.Id == "episode_1" && e.Chapters.Length == 2);

            _game.LoadChapter();

            PoolManager pools = PoolManager.Instance;
            Assert.IsType<ItemAsset>(pools.GetAssetById("item_door"));
            Assert.IsType<Scene>(pools.GetAssetById("scene_start"));
            Assert.NotNull(pools.GetPool<ActionSequencePool>().GetTypedAssetById("seq_intro"));
            Assert.NotNull(_game.Application.ChapterLoader.LoadedChapter.DefaultGameState);
            Assert.NotNull(pools.GetPool<TopicPool>().GetTypedAssetById("topic_hello"));

            // chapter_2 has no items file: the pool is there, and empty.
            _game.LoadChapter("chapter_2");
            // A chapter without an items file still gets an ItemPool, so code that asks for the
            // pool finds an empty one rather than none.
            Assert.True(PoolManager.Instance.HasPool<ItemPool>());
            Assert.Empty(PoolManager.Instance.GetPool<ItemPool>().GetAssets());
        }

        [Fact]
        public void AnItemsLogicRunsItsLuaConditionAndAction()
        {
            _game.LoadChapter();
            var chapter = _game.Application.ChapterLoader.LoadedChapter;
            var context = new UnityGameContext(_game.Application);
            // The context is assembled by hand: state from the chapter's defaults, the global
            // system started, exported functions pointed at the context, the pool's current state
            // set, and then the assets started.
            context.GameState = GameState.Create(chapter.DefaultGameState, chapter.DataBinding);
            context.GlobalSystem.Start();
            chapter.ExportedFunctions.SetGameContext(context);
            PoolManager.Instance.CurrentGameState = context.GameState;
            // AsyncStartAssets returns an enumerator; looping MoveNext to its end runs the whole
            // start without stepping any frames.
            var start = PoolManager.Instance.AsyncStartAssets(context);
            while (start.MoveNext())
            {
            }

            ItemAsset door = (ItemAsset)PoolManager.Instance.GetAssetById("item_door");
            // The door's logic gets item.Use with no payload, and the assert below shows that its
            // script sets door_open in the global system.
            context.SendToLogic(door.GetLogic(), "item.Use", null);
            Assert.True(context.GlobalSystem.HasFlag("door_open"));

            // A broken script is reported as a script error, and the game goes on.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<scxml id='sc_broken' initial='a'><state id='a'><transition event='go' target='b'><script>this is not lua</script></transition></state><state id='b'/></scxml>");
            var broken = StateChartPool.CreateStateChartFromDoc("sc_broken", doc);
            broken.Start();
            // Taking the transition runs the broken script; the test passes only if this call
            // returns and the error reaches the log.
            broken.Send("go");
            Assert.Contains("ERROR IN SCRIPT: this is not lua", _game.Log);
        }
    }
}
