using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.Scripting
{
    /// <summary>
    /// The functions that state-chart and sequence scripts may call; every public method is a
    /// function of the scripts. The game overrides what needs the engine.
    /// </summary>
    public abstract class AbstractExportedFunctions
    {
        protected GameContext Context { get; private set; }

        public void SetGameContext(GameContext context)
        {
            Context = context;
        }

        public virtual void GoToScene(string assetId)
        {
        }

        public virtual void SwitchToScene(string assetId)
        {
        }

        public virtual void GoToShot(string assetId, string shotName)
        {
        }

        public virtual void SpawnInScene(string assetId, string shotName, string position, string rotation)
        {
        }

        public virtual void SetCurrentShot(string sceneId, string shotname)
        {
            Context.SetCurrentShot(shotname);
        }

        public virtual void GameOver()
        {
        }

        public virtual bool HasGlobalFlag(string flag)
        {
            return Context.GlobalSystem.HasFlag(flag);
        }

        public void SetGlobalFlag(string flag)
        {
            Context.GlobalSystem.AddFlag(flag);
        }

        public void RemoveGlobalFlag(string flag)
        {
            Context.GlobalSystem.RemoveFlag(flag);
        }

        /// <summary>
        /// Puts the item into the current character's inventory.
        /// </summary>
        public void AddItem(string itemId)
        {
            Context.Inventory.Add((ItemAsset)Asset.Find(itemId));
        }

        public void RemoveItem(string itemId)
        {
            Context.Inventory.Remove((ItemAsset)Asset.Find(itemId));
        }

        public void PlaySequence(string sequenceId)
        {
            Context.SequencePlayer.PlaySequence((ActionSequence)Asset.Find(sequenceId));
        }

        public void StartMinigame(string minigameId)
        {
            Context.MinigameSystem.Start((Minigame)Asset.Find(minigameId));
        }

        /// <summary>
        /// Ends the running minigame, e.g. once its logic heard win, lose or quit.
        /// </summary>
        public void StopMinigame()
        {
            Context.MinigameSystem.Stop();
        }

        /// <summary>
        /// Makes the party member the current character, as its logic does on "character.Activate".
        /// </summary>
        public void SetCurrentCharacter(string characterId)
        {
            Context.SetCurrentCharacter((Character)Asset.Find(characterId));
        }

        /// <summary>
        /// Offers the texts as dialog options; the chosen one's id goes to the topic's logic as
        /// "dialog.Select".
        /// </summary>
        public void StartDialog(string topicId, params string[] optionTextIds)
        {
            Context.DialogSystem.Start(Asset.Find(topicId).GetLogic(), optionTextIds.Select(id => (TextAsset)Asset.Find(id)));
        }

        /// <summary>
        /// Null where no avatar stands in a scene.
        /// </summary>
        public virtual string GetAvatarPosition()
        {
            return null;
        }

        public virtual string GetAvatarRotation()
        {
            return null;
        }

        /// <summary>
        /// Moves the character to another scene in the game state.
        /// </summary>
        public virtual void SetCurrentSceneOfCharacter(string assetId, string sceneparam)
        {
            Context.GameState.GetCharacterState(assetId).CurrentScene = sceneparam;
        }
    }
}
