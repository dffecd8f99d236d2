/*
 * Round-trips a game state through XML. A state built from a new-game document is changed through
 * GlobalSystem flags and GameState setters, copied out with CopyGameState and rebuilt in a fresh
 * GameContext. Every change must come back, and a second copy must match the first exactly. It
 * also checks that changes don't leak into the source document.
 */
using System.Xml;
using GalsaNia.Game.Core.Game;
using Xunit;

namespace GalsaNia.Tests.Core
{
    public class GameStateTests
    {
        /// <summary>
        /// A new game: current scene and shot, the current character, one global flag and one
        /// character placed in the start scene.
        /// </summary>
        private const string NewGame =
            "<gamestate>" +
            "<currentscene sceneid=\"scene_street\" shot=\"default\"/>" +
            "<currentcharacter id=\"char_hero\"/>" +
            "<global><flag id=\"intro_seen\"/></global>" +
            "<characters><character id=\"char_hero\" scene=\"scene_street\"/></characters>" +
            "</gamestate>";

        [Fact]
        public void AStateChangedInPlayIsExportedAndImportedBackEqual()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(NewGame);
            GameContext context = new GameContext();
            context.GameState = GameState.Create(doc.DocumentElement, null);
            GlobalSystem global = new GlobalSystem(context);
            // Started without saved data, the flags come from the state, which is why intro_seen
            // is already set.
            global.Start();

            Assert.True(global.HasFlag("intro_seen"));
            global.AddFlag("door_open");
            global.RemoveFlag("intro_seen");
            context.GameState.SetCurrentSceneId("scene_yard");
            context.GameState.SetCurrentShot("gate");
            // The lamp and item_door don't appear in the document, so these calls rely on the
            // getters creating missing entries.
            context.GameState.GetPersistenceState("lamp").SetData("visualState", "value", "on");
            context.GameState.SetCurrentCharacterId("char_dog");
            context.GameState.GetCharacterState("char_hero").CurrentScene = "scene_yard";
            context.GameState.GetItemState("item_door").VisualState = "open";

            XmlDocument saved = context.CopyGameState();
            Assert.Contains("door_open", saved.OuterXml);
            // The source document stays without door_open, so the state must not write into the
            // XML it was created from.
            Assert.DoesNotContain("door_open", doc.OuterXml);

            GameContext loaded = new GameContext();
            loaded.GameState = GameState.Create(saved.DocumentElement, null);
            GlobalSystem loadedGlobal = new GlobalSystem(loaded);
            // The flags are handed over from the first GlobalSystem's export rather than read only
            // from the copied XML.
            loadedGlobal.Start(global.ExportState());

            Assert.True(loadedGlobal.HasFlag("door_open"));
            Assert.False(loadedGlobal.HasFlag("intro_seen"));
            Assert.Equal("scene_yard", loaded.GameState.GetCurrentSceneId());
            Assert.Equal("gate", loaded.GameState.GetCurrentShot());
            Assert.Equal("char_dog", loaded.GameState.GetCurrentCharacterId());
            Assert.Equal("scene_yard", loaded.GameState.GetCharacterState("char_hero").CurrentScene);
            Assert.Equal("open", loaded.GameState.GetItemState("item_door").VisualState);
            Assert.Equal("on", loaded.GameState.GetPersistenceState("lamp").GetData("visualState"));
            // Copying the reloaded state must give the same XML text, so a save and load followed
            // by another save changes nothing.
            Assert.Equal(saved.OuterXml, loaded.CopyGameState().OuterXml);
        }
    }
}
