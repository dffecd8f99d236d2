/*
 * Keeps file-based savegames in the platform savegame folder. Init creates the folder, reads every
 * *.ksg file as XML into a list of XmlSavegameItem, and starts an autosave coroutine. Play time is
 * the running stopwatch plus the time stored in the loaded save. Every save goes through SaveGame,
 * which does five things in order: it fills the item from the current game context, deletes the
 * item's previous file, assigns a new timestamped name unless it is the autosave, writes the
 * bytes, and re-sorts the list. The autosave always lives in autosave.ksg and is held both in
 * _autosave and in the list.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.Savegame;
using GalsaNia.UnityPlugins.Game.Util;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    [RequireApplicationComponent(typeof(Config))]
    public class SavegameManager : AbstractSavegameManager
    {
        public const string FILE_SAVEGAME_EXTENTION = "ksg";
        public const string AUTOSAVE_FILENAME = "autosave.ksg";

        public const int AUTOSAVE_DURATION_SECONDS = 120;

        private string _savegameFolder;

        /// <summary>
        /// Measures play time since the last load or main-menu visit, and runs only while in game.
        /// </summary>
        protected Stopwatch _playTime = new Stopwatch();
        /// <summary>
        /// Set when a timed autosave could not run. AutosaveLoop then retries every second instead
        /// of waiting the full interval.
        /// </summary>
        protected bool _isAutosavePending;
        /// <summary>
        /// Play time carried in from the loaded save, which is added to the stopwatch to get the
        /// total.
        /// </summary>
        protected TimeSpan _savegamePlayTime;

        protected AbstractSavegameItem _autosave;

        protected List<AbstractSavegameItem> _savegameList;
        public AbstractSavegameItem AutosaveItem
        {
            get
            {
                return _autosave;
            }
        }


        public SavegameManager(AbstractGameApplication application) : base(application)
        {
        }

        public override void Init()
        {
            _savegameFolder = PathUtil.GetSavegameFolder();

            if (!Directory.Exists(_savegameFolder))
            {
                Directory.CreateDirectory(_savegameFolder);
            }

            _savegameList = new List<AbstractSavegameItem>();

            UpdateSavegameList();

            Application.RunAsync(AutosaveLoop());

            base.Init();
        }

        protected virtual int AutosaveDuration
        {
            get
            {
                return AUTOSAVE_DURATION_SECONDS;
            }
        }

        /// <summary>
        /// A file that fails to parse is logged and skipped. The file named autosave.ksg is tagged
        /// as the autosave and also stored in _autosave. An item whose Filename is already listed
        /// is not added again, so repeated calls don't duplicate entries.
        /// </summary>
        protected virtual void UpdateSavegameList()
        {
            DirectoryInfo savegameFolder = new DirectoryInfo(_savegameFolder);
            FileInfo[] savegameFiles = savegameFolder.GetFiles(string.Format("*.{0}", FILE_SAVEGAME_EXTENTION), SearchOption.TopDirectoryOnly);

            foreach (FileInfo sgFile in savegameFiles)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(sgFile.FullName);

                    AbstractSavegameItem item = new XmlSavegameItem(doc, sgFile.Name);

                    if (sgFile.Name == AUTOSAVE_FILENAME)
                    {
                        item.Type = AbstractSavegameItem.SavegameType.Autosave;
                        _autosave = item;
                    }

                    if (_savegameList.Exists((sg) => sg.Filename == item.Filename) == false)
                    {
                        _savegameList.Add(item);
                    }
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.Log(string.Format("error loading savegame {0}: {1}", sgFile.Name, ex.Message));
                }
            }

            _savegameList.Sort();
        }

        /// <summary>
        /// The stopwatch runs only in Ingame and pauses in every other state. Entering the main
        /// menu clears both the stopwatch and the carried-in time.
        /// </summary>
        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
        {
            if (newState == ApplicationState.Ingame)
            {
                _playTime.Start();
            }
            else
            {
                _playTime.Stop();
            }

            if (newState == ApplicationState.MainMenu)
            {
                _playTime.Reset();
                _savegamePlayTime = TimeSpan.Zero;
            }
        }

        public override IEnumerable<AbstractSavegameItem> GetSavegames()
        {
            foreach (var item in _savegameList)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Saving needs all of the following: a game context, GUI interaction not blocked, no
        /// active minigame, no scene loading, and the application in game or in the in-game menu.
        /// </summary>
        public override bool CanSave()
        {
            if (Context == null)
            {
                return false;
            }

            if (!Control.MayInteract(BlockOperations.Gui))
            {
                return false;
            }

            if (Context.MinigameSystem.IsActive)
            {
                return false;
            }

            if (Application.SceneManager.IsLoading)
            {
                return false;
            }

            if (Application.ApplicationState != ApplicationState.Ingame && Application.ApplicationState != ApplicationState.IngameMenu)
            {
                return false;
            }

            return true;
        }

        public override bool CanCreateNewSave()
        {
            return true;
        }

        /// <summary>
        /// Creates the autosave item on first use with the fixed file name. It clears the
        /// episode-complete flags, so an earlier episode autosave is overwritten by an ordinary
        /// one.
        /// </summary>
        public override void Autosave()
        {
            if (!CanSave())
            {
                return;
            }

            if (_autosave == null)
            {
                _autosave = new XmlSavegameItem();
                _autosave.Filename = AUTOSAVE_FILENAME;
                _autosave.Name = "Autosave";
                _savegameList.Add(_autosave);
            }

            _autosave.EpisodeCompleteSavegame = false;
            _autosave.TargetedEpisode = "";

            SaveGame(_autosave, AbstractSavegameItem.SavegameType.Autosave);
            _isAutosavePending = false;
        }

        /// <summary>
        /// Unlike Autosave, this does not consult CanSave. It marks the autosave as
        /// episode-complete with the target episode, which Load then routes to
        /// LoadChapterCompleteSavegame.
        /// </summary>
        public override void EpisodeAutosave(string targetEpisode)
        {
            if (_autosave == null)
            {
                _autosave = new XmlSavegameItem();
                _autosave.Filename = AUTOSAVE_FILENAME;
                _autosave.Name = "Autosave";
                _savegameList.Add(_autosave);
            }

            _autosave.EpisodeCompleteSavegame = true;
            _autosave.TargetedEpisode = targetEpisode;

            SaveGame(_autosave, AbstractSavegameItem.SavegameType.Autosave);
            _isAutosavePending = false;
        }

        /// <summary>
        /// Renames and overwrites an existing item. When CanSave fails it returns without calling
        /// onComplete; otherwise it reports Success once SaveGame returns.
        /// </summary>
        public override void Save(string name, AbstractSavegameItem item, SaveOperationEventHandler onComplete)
        {
            if (!CanSave())
            {
                return;
            }

            item.Name = name;
            SaveGame(item);

            if (onComplete != null)
            {
                onComplete(this, new SavegameSaveOperationEventArgs(SaveOperationResult.Success));
            }
        }

        /// <summary>
        /// The new item already has a filename when SaveGame runs. SaveGame therefore tries to
        /// delete that path and then assigns a fresh timestamped name before writing.
        /// </summary>
        public override void Save(string name, SaveOperationEventHandler onComplete)
        {
            if (!CanSave() || !CanCreateNewSave())
            {
                return;
            }

            XmlSavegameItem item = new XmlSavegameItem();
            item.Filename = GetValidFilename();
            item.Name = name;

            _savegameList.Add(item);

            SaveGame(item);

            if (onComplete != null)
            {
                onComplete(this, new SavegameSaveOperationEventArgs(SaveOperationResult.Success));
            }
        }

        /// <summary>
        /// The stopwatch restarts from zero and the save's recorded time becomes the base, so
        /// CurrentTimePlayed continues from the stored total. onComplete is called before the
        /// chapter starts.
        /// </summary>
        public override void Load(AbstractSavegameItem item, LoadOperationEventHandler onComplete)
        {
            UnityEngine.Debug.Log("loading savegame: " + item.Name);
            _playTime.Reset();
            _savegamePlayTime = item.TimePlayed;

            if (item.EpisodeCompleteSavegame)
            {
                LoadChapterCompleteSavegame(item, onComplete);
            }
            else
            {
                if (onComplete != null)
                {
                    onComplete(this, new SavegameLoadOperationEventArgs(LoadOperationResult.Success));
                }

                Application.StartChapter(item.Episode, item.Chapter, GameState.Create((XmlNode)item.Gamestate, null), null, null);
            }
        }

        /// <summary>
        /// Only the global state of an episode-complete save is used. The game starts at the first
        /// chapter of the targeted episode, at that chapter's start scene, with no chapter game
        /// state. If the episode is unknown or its status ranks above ComingSoon, a notification is
        /// shown and Failure is reported.
        /// </summary>
        private void LoadChapterCompleteSavegame(AbstractSavegameItem item, LoadOperationEventHandler onComplete)
        {
            EpisodeInfo episode = Application.ChapterLoader.GetEpisodeInfo(item.TargetedEpisode);

            if (episode == null || episode.Status > EpisodeStatus.ComingSoon)
            {
                Application.Notifications.AddNotification(NotificationFactory.CreateInfo("episode_not_available", 
                                                                                            NotificationFactory.BaseNotificatonData.Priority.Info));
                if (onComplete != null)
                {
                    onComplete(this, new SavegameLoadOperationEventArgs(LoadOperationResult.Failure));
                }
                return;
            }

            GlobalState state = new GlobalState((XmlNode)item.Gamestate.SelectSingleNode("global") as XmlElement);

            ChapterInfo chapter = episode.Chapters[0];

            if (onComplete != null)
            {
                onComplete(this, new SavegameLoadOperationEventArgs(LoadOperationResult.Success));
            }

            Application.StartChapter(episode.Id, chapter.ChapterName, null, chapter.StartScene, state);
        }

        /// <summary>
        /// Every field is refreshed from the running game. The stored play time is the stopwatch
        /// plus the carried-in time; for example, 40 minutes played on top of a save holding 1 hour
        /// stores 1:40.
        /// </summary>
        protected void SaveGame(AbstractSavegameItem item, AbstractSavegameItem.SavegameType type = AbstractSavegameItem.SavegameType.Default)
        {
            item.Version = Application.GetGameVersion();

            if (type == AbstractSavegameItem.SavegameType.Autosave)
            {
                item.Name = "Autosave";
            }

            item.Type = type;
            item.Episode = Application.GetCurrentEpisodeName();
            item.Chapter = Application.GetCurrentChapterName();
            item.Gamestate = Context.CopyGameState().DocumentElement;
            item.TimePlayed = _playTime.Elapsed.Add(_savegamePlayTime);
            item.CreationDateTime = DateTime.Now;

            // if this save game is an existing save-game (that is getting overwritten) we'll delete the old save-game
            // this is important if the savegame type get's changed from default to autosave and vice versa
            if (item.Filename != null)
            {
                DeleteSavegame(item);
            }

            // for autosaves we won't generate a distinct savegame file name (we'd else generate infinite many savegames)
            if (type != AbstractSavegameItem.SavegameType.Autosave)
            {
                item.Filename = GetValidFilename();
            }

            WriteSavegame(item);
            _savegameList.Sort();
            UnityEngine.Debug.Log(string.Format("[{0}] game save in {1}", GetType().Name, item.Filename));

            Application.BusyView.Show(Game.View.BusyView.Cause.Saving);

            Application.BusyView.Hide(Game.View.BusyView.Cause.Saving);
        }

        protected override void DeleteSavegame(AbstractSavegameItem item)
        {
            string filepath = Path.Combine(_savegameFolder, item.Filename);
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
            }
        }

        /// <summary>
        /// File.Create truncates an existing file of the same name before the bytes are written.
        /// </summary>
        protected override void WriteSavegame(AbstractSavegameItem item)
        {
            byte[] data = item.GetData();
            FileStream fs = File.Create(Path.Combine(_savegameFolder, item.Filename));
            fs.Write(data, 0, data.Length);
            fs.Close();
        }

        /// <summary>
        /// The name carries the local time to the second, so two saves within the same second
        /// produce the same name.
        /// </summary>
        protected virtual string GetValidFilename()
        {
            return "bout2_" + DateTime.Now.ToString("yyyy-MM-dd HHmmss") + ".ksg";
        }

        /// <summary>
        /// Normally waits AutosaveDuration seconds, which is 120 by default, or 120000 ms. If the
        /// last attempt was blocked by ActionAutosave or CanSave, it waits only 1000 ms before
        /// trying again, and it returns to the long interval after a successful autosave.
        /// </summary>
        protected IEnumerator AutosaveLoop()
        {
            while (true)
            {
                if (_isAutosavePending)
                {
                    yield return Application.RunAsync(CoroutineHelper.WaitForMiliseconds(1000));
                }
                else
                {
                    yield return Application.RunAsync(CoroutineHelper.WaitForMiliseconds(AutosaveDuration * 1000));
                }
                
                if (!Application.ActionAutosave 
                        && CanSave())
                {
                    Autosave();
                    _isAutosavePending = false;
                }
                else
                {
                    _isAutosavePending = true;
                }
            }
        }

        public override TimeSpan CurrentTimePlayed
        {
            get
            {
                return _playTime.Elapsed.Add(_savegamePlayTime);
            }
        }

        #region new methods

        public virtual bool HasAutosave()
        {
            return _autosave != null;
        }

        /// <summary>
        /// True if an autosave exists or the list holds any entry. Once the autosave has been
        /// created or read, it is itself in the list.
        /// </summary>
        public virtual bool HasSavegames()
        {
            return _autosave != null || _savegameList.Count > 0;
        }

        #endregion
    }
}
