/*
 * Savegame component whose listing, saving, autosaving, loading and deleting are left to
 * subclasses. Save and load results arrive through the callback delegates declared here. CanSave
 * holds the shared rule for when saving is allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.Savegame;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents {
    public abstract class AbstractSavegameManager : AbstractApplicationComponent {
        public delegate void SaveOperationEventHandler(object sender, SavegameSaveOperationEventArgs e);
        public delegate void LoadOperationEventHandler(object sender, SavegameLoadOperationEventArgs e);

        public abstract IEnumerable<AbstractSavegameItem> GetSavegames();
        public abstract void Save(string name, SaveOperationEventHandler onComplete);
        public abstract void Save(string name, AbstractSavegameItem item, SaveOperationEventHandler onComplete);
        public abstract void Autosave();
        public abstract void EpisodeAutosave(string targetEpisode);
        public abstract void Load(AbstractSavegameItem item, LoadOperationEventHandler onComplete);
        public abstract TimeSpan CurrentTimePlayed { get; }

        public AbstractSavegameManager(AbstractGameApplication application)
            : base(application) {
        }
        /// <summary>
        /// Context is checked first because Control is assigned in the same OnGameContextChanged
        /// call, so it is only read once a context exists. Saving is refused until then, while
        /// Control disallows interaction, and while a minigame is active.
        /// </summary>
        public virtual bool CanSave() {
            if (Context == null) {
                return false;
            }
            if (!Control.MayInteract()) {
                return false;
            }
            if (Context.MinigameSystem.IsActive) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// By default, creating a new save is always allowed.
        /// </summary>
        public virtual bool CanCreateNewSave() {
            return true;
        }
        protected abstract void DeleteSavegame(AbstractSavegameItem item);
        protected abstract void WriteSavegame(AbstractSavegameItem item);
    }

}
