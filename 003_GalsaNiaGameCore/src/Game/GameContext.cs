using System;
using System.Xml;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// The running game: its state, the systems working on it, the current character and scene,
    /// and the items under the mouse and in the hand.
    /// </summary>
    public class GameContext
    {
        public delegate void ItemChangedHandler(GameContext sender, ItemChangedEventArgs args);

        /// <summary>
        /// The item before and after a change of the mouse-over or hand item.
        /// </summary>
        public class ItemChangedEventArgs : EventArgs
        {
            public ItemAsset OldItem { get; private set; }
            public ItemAsset NewItem { get; private set; }

            public ItemChangedEventArgs(ItemAsset oldItem, ItemAsset newItem)
            {
                OldItem = oldItem;
                NewItem = newItem;
            }
        }

        /// <summary>
        /// The contexts created and not yet destroyed.
        /// </summary>
        public static int ContextCount { get; private set; }

        public EventUtil<ItemChangedHandler> MouseOverItemChanged = new EventUtil<ItemChangedHandler>();
        public EventUtil<ItemChangedHandler> HandItemChanged = new EventUtil<ItemChangedHandler>();
        /// <summary>
        /// Raised before the state is copied for a savegame, to write what is still to be stored.
        /// </summary>
        public EventUtil<Action> PreGameStateSaving = new EventUtil<Action>();
        /// <summary>
        /// Raised with the copy for a savegame, which the handlers may still change.
        /// </summary>
        public EventUtil<Action<XmlDocument>> GameStateSaving = new EventUtil<Action<XmlDocument>>();

        protected Avatar _avatar;
        protected Party _party;
        protected Inventory _inventory;
        protected DialogSystem _dialogSystem;
        protected MinigameSystem _mgSystem;
        protected QuestSystem _questSystem;
        protected GlobalSystem _globalSystem;
        protected AchievementSystem _achievementSystem;
        protected ActionSequencePlayer _seqPlayer;
        /// <summary>
        /// Set when a change of the current character leads into another scene, where that
        /// character already is; the next GoToScene does not move it there again.
        /// </summary>
        protected bool _isMultiCharacterSceneChanged;

        private ItemAsset _mouseOverItem;
        private ItemAsset _handItem;

        public GameContext()
        {
            ContextCount++;
        }

        public GameState GameState { get; set; }

        public Avatar Avatar { get { return _avatar; } }
        public Party Party { get { return _party; } }
        public Inventory Inventory { get { return _inventory; } }
        public DialogSystem DialogSystem { get { return _dialogSystem; } }
        public MinigameSystem MinigameSystem { get { return _mgSystem; } }
        public QuestSystem QuestSystem { get { return _questSystem; } }
        public GlobalSystem GlobalSystem { get { return _globalSystem; } }
        public AchievementSystem AchievementSystem { get { return _achievementSystem; } }
        public ActionSequencePlayer SequencePlayer { get { return _seqPlayer; } }

        /// <summary>
        /// The character the game state names as current; null when it is not found.
        /// </summary>
        public Character CurrentCharacter
        {
            get { return GameState == null ? null : Asset.Find(GameState.GetCurrentCharacterId()) as Character; }
        }

        /// <summary>
        /// The scene the game state names as current; null when it is not found.
        /// </summary>
        public Scene CurrentScene
        {
            get { return GameState == null ? null : Asset.Find(GameState.GetCurrentSceneId()) as Scene; }
        }

        public ItemAsset MouseOverItem
        {
            get { return _mouseOverItem; }
            set
            {
                if (_mouseOverItem != value)
                {
                    ItemAsset oldItem = _mouseOverItem;
                    _mouseOverItem = value;
                    MouseOverItemChanged.Invoke(this, new ItemChangedEventArgs(oldItem, value));
                }
            }
        }

        public ItemAsset HandItem
        {
            get { return _handItem; }
            set
            {
                if (_handItem != value)
                {
                    ItemAsset oldItem = _handItem;
                    _handItem = value;
                    HandItemChanged.Invoke(this, new ItemChangedEventArgs(oldItem, value));
                }
            }
        }

        /// <summary>
        /// Makes the character the current one: the hand is emptied, and the avatar and the
        /// inventory follow it.
        /// </summary>
        public virtual void SetCurrentCharacter(Character character)
        {
            if (character.Id == GameState.GetCurrentCharacterId())
            {
                return;
            }
            HandItem = null;
            GameState.SetCurrentCharacterId(character.Id);
            Avatar.Character = character;
            Inventory.CurrentCharacter = character.Id;
        }

        /// <summary>
        /// Enters the scene at the shot: the state takes both, the current character moves into
        /// the scene, and the scene's logic gets "scene.Enter" with the shot.
        /// </summary>
        public void GoToScene(Scene scene, string shot)
        {
            GameState.SetCurrentSceneId(scene.Id);
            GameState.SetCurrentShot(shot);
            Character character = CurrentCharacter;
            if (character != null && !_isMultiCharacterSceneChanged)
            {
                character.CurrentState.CurrentScene = scene.Id;
            }
            _isMultiCharacterSceneChanged = false;
            SendToLogic(scene.GetLogic(), "scene.Enter", shot);
        }

        public void SetCurrentShot(string shot)
        {
            GameState.SetCurrentShot(shot);
        }

        /// <summary>
        /// Does nothing for an asset without logic.
        /// </summary>
        public void SendToLogic(AssetLogic logic, string eventName, object data)
        {
            if (logic != null)
            {
                logic.Send(eventName, data);
            }
        }

        /// <summary>
        /// The state for a savegame: a copy that later play does not change.
        /// </summary>
        public XmlDocument CopyGameState()
        {
            PreGameStateSaving.Invoke();
            XmlDocument copy = GameState.Export();
            GameStateSaving.Invoke(copy);
            return copy;
        }

        public virtual void Destroy()
        {
            MouseOverItemChanged.Clear();
            HandItemChanged.Clear();
            PreGameStateSaving.Clear();
            GameStateSaving.Clear();
            ContextCount--;
        }
    }
}
