/*
 * Game context for the Unity layer. The constructor builds the core subsystems, with a Unity
 * sequence player bound to the application. It adds a CurrentCharacterChanged event that fires
 * when the controlled character switches. Game state, avatar and inventory are all updated before
 * the event fires, so handlers already see the new character in place.
 */
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game {
    public class UnityGameContext : GameContext {
        public delegate void CurrentCharacterChangedHandler(string newCharacterId, string oldCharacterId, string targetSceneId);
        /// <summary>
        /// Handlers receive the new id, the previous id and the id of the scene the new character
        /// is in.
        /// </summary>
        public EventUtil<CurrentCharacterChangedHandler> CurrentCharacterChanged = new EventUtil<CurrentCharacterChangedHandler>();

        public UnityGameContext(AbstractGameApplication application) {
            _avatar = new Avatar(this);
            _party = new Party(this);
            _inventory = new Inventory(this);
            _seqPlayer = new UnitySequencePlayer(application, this);
            _dialogSystem = new DialogSystem(this);
            _mgSystem = new MinigameSystem(this);
            _questSystem = new QuestSystem(this);
            _globalSystem = new GlobalSystem(this);
            _achievementSystem = new AchievementSystem(this);
        }

        override public void Destroy()
        {
            // Subscribers are cleared only after the base teardown has run.
            base.Destroy();
            CurrentCharacterChanged.Clear();
        }

        override public void SetCurrentCharacter(Character character) {
            // Captured before the state changes so the event can still report the previous id.
            string oldCharacterId = GameState.GetCurrentCharacterId();
            string newCharacterId = character.Id;

            // Selecting the character that is already current does nothing and raises no event. A
            // null character throws on character.Id before this check is reached.
            if (newCharacterId == GameState.GetCurrentCharacterId()) { return; } //no change 

            HandItem = null;
            GameState.SetCurrentCharacterId(newCharacterId);

            Avatar.Character = character;
            Inventory.CurrentCharacter = newCharacterId;

            // check scene changed
            string targetSceneId;
            // A character without a current scene counts as staying in the current scene, so no
            // scene change is flagged for it.
            if (character.GetCurrentScene() != null)
                targetSceneId = character.GetCurrentScene().Id;
            else
                targetSceneId = GameState.GetCurrentSceneId();

            if(targetSceneId != GameState.GetCurrentSceneId())
                _isMultiCharacterSceneChanged = true;

            CurrentCharacterChanged.Invoke(newCharacterId, oldCharacterId, targetSceneId);
        }
    }
}
