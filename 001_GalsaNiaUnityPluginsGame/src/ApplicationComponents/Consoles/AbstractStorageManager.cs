/*
 * Keeps console save data as one in-memory XML document rooted at savedata, which holds a config
 * node and a savegame node. The save and fill methods edit or read that document, and every edit
 * marks it dirty. OnUpdate then starts a save once no save is running, and finishes it when the
 * subclass's IsSaveComplete reports done; the busy indicator is shown while saving. Subclasses get
 * and replace the whole document as UTF-8 bytes through GetByteData and SetByteData.
 */
using System;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.Savegame;
using GalsaNia.UnityPlugins.Game.View;
using UnityEngine;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;

using System.Text;


namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Consoles
{
    public abstract class AbstractStorageManager : AbstractApplicationComponent
    {

        /// <summary>
        /// _isDirty marks unsaved edits and _isSaving a save in flight. A change made while saving
        /// leaves _isDirty set, so OnUpdate starts another save after the current one completes.
        /// </summary>
        protected bool _isSaving;
        protected bool _isDirty;

        protected XmlHelper _data = null;

        protected abstract bool IsSaveComplete();

        public AbstractStorageManager(AbstractGameApplication application) : base(application)
        {
            _data = new XmlHelper();
            _data.FromString("<savedata />");
        }

        public override void OnUpdate()
        {
            // Edits made mid-save don't start a second save; they wait until CompleteSave clears
            // _isSaving.
            if (_isDirty && !_isSaving)
            {
                _isSaving = true;
                _isDirty = false;

                StartSave();
            }
            // This is checked in the same update right after StartSave, so a subclass that
            // finishes synchronously completes within one update.
            if (_isSaving && IsSaveComplete())
            {
                CompleteSave();
            }
        }

        protected virtual void StartSave()
        {
            _isSaving = true;
            _isDirty = false;
            if (Application.BusyView.IsInitialized)
            {
                Application.BusyView.Show(BusyView.Cause.Saving);
            }

            Debug.Log("[STORAGE] Save started (" + DateTime.Now + ")");
        }

        protected virtual void CompleteSave()
        {
            _isSaving = false;
            // If new edits arrived during the save, the busy indicator stays up because OnUpdate
            // starts the next save on its following call, and BusyView ignores a repeated Show for
            // the same cause.
            if (!_isDirty) {                
                if (Application.BusyView.IsInitialized)
                {
                    Application.BusyView.Hide(BusyView.Cause.Saving);
                }
            }

            Debug.Log("[STORAGE] Save completed (" + DateTime.Now + ")");
        }


        protected string GetData() {
           return _data.Document.OuterXml;
        }

        protected byte[] GetByteData() {            
            return Encoding.UTF8.GetBytes(GetData());
        }

        protected void SetByteData(byte[] data) {
            // The text is parsed into a new helper, which replaces _data only after that; this
            // does not mark the data dirty.
            string xml = Encoding.UTF8.GetString(data);            
            XmlHelper x = new XmlHelper();
            x.FromString(xml);
            _data = x;            
        }

        public virtual bool HasConfig { get { return _data.HasChildNode("config"); } }
        public virtual bool HasSavegame { get { return _data.HasChildNode("savegame"); } }

        /// <summary>
        /// store configuration data locally 
        /// </summary>
        public void SaveConfig(ConfigData data)
        {       
            XmlHelper config = _data.GetOrCreateChildNode("config");
            config.SetAttribute("sl", data.SpeachLang);
            config.SetAttribute("tl", data.TextLang);
            config.SetAttribute("vs", data.SpeachVolume);
            config.SetAttribute("vm", data.MusicVolume);
            config.SetAttribute("ve", data.EffectVolume);

            // One unlock node per entry, replacing the stored list.
            config.DestoyElement("unlocks");
            XmlHelper unlocks = config.GetOrCreateChildNode("unlocks");
            foreach (string unlock in data.Unlocks)
            {
                unlocks.CreateChildNode("unlock").SetValue(unlock);
            }

            _isDirty = true;
        }

        /// <summary>
        /// read configuration data from local file
        /// </summary>
        public void FillConfigData(ConfigData data)
        {
            XmlHelper config = _data.GetChildNode("config");            
            // Missing attributes fall back to an empty language and volume 0. Unlocks is cleared
            // first, so afterwards it holds only the stored entries. HasConfig tells whether the
            // config node read here exists.
            data.SpeachLang = config.GetAttribute("sl", "");
            data.TextLang = config.GetAttribute("tl", "");
            data.SpeachVolume = config.GetAttribute("vs", 0.0f);
            data.MusicVolume = config.GetAttribute("vm", 0.0f);
            data.EffectVolume = config.GetAttribute("ve", 0.0f);
            data.Unlocks.Clear();
            foreach (XmlHelper unlock in config.GetChildNodes("unlocks/unlock"))
            {
                data.Unlocks.Add(unlock.GetValue());
            }
        }
        
        /// <summary>
        /// save current gamestate (episode, chapter, gamestate xml)
        /// </summary>
        public void SaveGame(string episode, string chapter, System.Xml.XmlDocument gamestate)
        {
            XmlHelper savegame = _data.GetOrCreateChildNode("savegame");
            // A regular save sets complete to false and records episode and chapter. The previous
            // gamestate element is removed before the new one is imported, so only one remains.
            savegame.SetAttribute("complete", false);
            savegame.SetAttribute("episode", episode);
            savegame.SetAttribute("chapter", chapter);
            savegame.DestoyElement("gamestate");
            savegame.ImportElement(gamestate.DocumentElement);

            _isDirty = true;
        }

        /// <summary>
        /// save setting for targeted next episode
        /// </summary>
        /// <param name="nextEpisode">id of targeted episode</param>
        /// <param name="gamestate">current gamestate, it's requires becausethe savegame creation mechanism (see SavegameProvider.SaveComplete)</param>
        public void SaveEpisodeComplete(string nextEpisode, System.Xml.XmlDocument gamestate)
        {
            XmlHelper savegame = _data.GetOrCreateChildNode("savegame");
            // Episode now holds the next episode id, and the chapter attribute from the last
            // regular save is left as it was.
            savegame.SetAttribute("complete", true);
            savegame.SetAttribute("episode", nextEpisode);
            savegame.DestoyElement("gamestate");
            savegame.ImportElement(gamestate.DocumentElement);

            _isDirty = true;
        }

        /// <summary>
        /// create and return the savegame item for continue
        /// </summary>
        public AbstractSavegameItem GetSavegame()
        {
            // GetOrCreateChildNode adds an empty savegame node when none exists, without marking
            // the data dirty. Episode and TargetedEpisode both come from the episode attribute, so
            // after SaveEpisodeComplete both name the next episode.
            XmlHelper savegame = _data.GetOrCreateChildNode("savegame");
            return new ConsoleSavegameItem()
            {
                Chapter = savegame.GetAttribute("chapter", ""),
                Episode = savegame.GetAttribute("episode", ""),
                EpisodeCompleteSavegame = savegame.GetAttribute("complete", false),
                TargetedEpisode = savegame.GetAttribute("episode", ""),
                Gamestate = savegame.GetChildNode("gamestate").Elelemt,
            };
        }
    }
}
