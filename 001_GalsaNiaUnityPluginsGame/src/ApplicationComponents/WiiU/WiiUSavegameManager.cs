/*
 * Replaces file-based saves with a single slot in the WiiU application's Storage. Every save,
 * manual or automatic, writes the current episode, chapter and game state to that slot, and the
 * slot is the only savegame listed. Init skips the savegame folder and the base Init, leaves the
 * list empty, starts the inherited autosave loop and marks the component initialized.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.Savegame;
using GalsaNia.UnityPlugins.Game.Util;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.WiiU
{
    public class WiiUSavegameManager : SavegameManager
    {
        private WiiUGameApplication _application;

        public WiiUSavegameManager(WiiUGameApplication application) : base(application)
        {
            _application = application;
        }

        /// <summary>
        /// Calls SetInitialized directly instead of base.Init, so no savegame folder is created or
        /// scanned.
        /// </summary>
        public override void Init()
        {
            _savegameList = new List<AbstractSavegameItem>();

            Application.RunAsync(AutosaveLoop());

            SetInitialized();
        }

        /// <summary>
        /// When either check fails, nothing is written and no error is raised. Nothing is added to
        /// the savegame list.
        /// </summary>
        public override void Autosave()
        {
            // Storage is checked without asking the savegame manager again.
            if (CanSave() && _application.Storage.CanSave(false))
            {
                UnityEngine.Debug.Log("[WIIU] Saving autosave!");
                _application.Storage.SaveGame(_application.GetCurrentEpisodeName(), _application.GetCurrentChapterName(), Context.CopyGameState());
            }
        }

        /// <summary>
        /// Yields at most one item, the storage slot.
        /// </summary>
        public override IEnumerable<AbstractSavegameItem> GetSavegames()
        {
            if (_application.Storage.HasSavegame)
            {
                yield return _application.Storage.GetSavegame();
            }
        }

        public override bool HasAutosave()
        {
            return _application.Storage.HasSavegame;
        }

        public override bool CanCreateNewSave()
        {
            return false;
        }

        public override bool HasSavegames()
        {
            return _application.Storage.HasSavegame;
        }

        public override void Save(string name, AbstractSavegameItem item, SaveOperationEventHandler onComplete)
        {
            // A manual save goes to the same slot as the autosave; failure is reported when
            // Autosave skips writing.
            bool saved = CanSave();
            Autosave();

            if (onComplete != null)
            {
                onComplete(this, new SavegameSaveOperationEventArgs(saved ? SaveOperationResult.Success : SaveOperationResult.Failed));
            }
        }

        /// <summary>
        /// Adds the storage's own check to the base conditions, passing false unchanged to
        /// Storage.CanSave.
        /// </summary>
        public override bool CanSave()
        {
            if (!base.CanSave())
            {
                return false;
            }

            if (!_application.Storage.CanSave(false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// saved is captured before Autosave runs, so the reported result reflects CanSave at that
        /// moment. The name does not reach storage.
        /// </summary>
        public override void Save(string name, SaveOperationEventHandler onComplete)
        {
            bool saved = CanSave();
            Autosave();

            if (onComplete != null)
            {
                onComplete(this, new SavegameSaveOperationEventArgs(saved ? SaveOperationResult.Success : SaveOperationResult.Failed));
            }
        }

        /// <summary>
        /// Writes the episode-complete state straight to storage, without CanSave or a storage
        /// check.
        /// </summary>
        public override void EpisodeAutosave(string targetEpisode)
        {
            _application.Storage.SaveEpisodeComplete(targetEpisode, Context.CopyGameState());
        }
    }
}
