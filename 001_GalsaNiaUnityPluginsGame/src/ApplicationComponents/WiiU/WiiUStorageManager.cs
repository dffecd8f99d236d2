/*
 * Keeps the save data in one file under Unity's persistent data path and loads it only once the
 * console save system reports it is ready. Init marks the component initialized at once, and
 * OnUpdate polls each frame until loading can run; the stored config is then applied and the
 * savegame menu refreshed. A save checks free space against the current serialized data, rewrites
 * the file and flushes the quota, and only a successful flush completes the save.
 */
using System;
using System.IO;
using System.Xml;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.ApplicationComponents.Consoles;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.WiiU
{
    public class WiiUStorageManager : AbstractStorageManager
    {
        private const string FILE_NAME = "BouT2_Save.bin";
        private WiiUGameApplication _application;
        /// <summary>
        /// Set after the first load so OnUpdate reads the file only once, even though the save
        /// system stays ready on later frames.
        /// </summary>
        private bool _dataLoaded;

        public WiiUStorageManager(WiiUGameApplication application) : base(application)
        {
            this._application = application;
        }

        public override void Init()
        {
            // Loading waits in OnUpdate until the console save system is ready.
            SetInitialized();
        }

        public override void OnUpdate()
        {
            if (!_dataLoaded && WiiUSave.saveSystemInitialized)
            {
                string path = Path.Combine(UnityEngine.Application.persistentDataPath, FILE_NAME);
                if (File.Exists(path))
                {
                    ReadData(path);
                }
                else
                {
                    // With no file yet, loading starts from an empty root element.
                    _data.FromString("<savedata />");
                }
                // The config read its values in Init, before this load: the stored settings and
                // unlocks are applied now.
                if (HasConfig)
                {
                    FillConfigData(this.Application.Config.Data);
                    this.Application.Config.ApplyChanges();
                }
                this.Application.BookMenuViewManager.Main.RefeshSavegames();
                this._dataLoaded = true;
            }
            base.OnUpdate();
        }

        private void ReadData(string path)
        {
            Debug.Log("[WIIU] Read Data");
            // Only XmlException is caught here; other errors from reading the file propagate, and
            // _dataLoaded then stays false.
            try 
            {
                SetByteData(File.ReadAllBytes(path));
            }
            catch (XmlException ex)
            {
                Debug.LogError(ex);
            }
        }

        protected override void StartSave()
        {
            // base.StartSave is reached only when there is room for the data.
            if (!CanSave())
            {
                // Nothing was written: the data stays dirty for a later save.
                _isSaving = false;
                _isDirty = true;
                return;
            }

            base.StartSave();
            WiiUSAVECommand command = WiiUSave.SaveCommand(WiiUSave.accountNo);
            if (CanSave(command))
            {
                string path = Path.Combine(UnityEngine.Application.persistentDataPath, FILE_NAME);
                // The old file is removed first so that a shorter save written with OpenOrCreate
                // leaves no trailing bytes from the previous one.
                if (File.Exists(path))
                    File.Delete(path);
                FileStream file = new FileStream(path, FileMode.OpenOrCreate);
                byte[] data = GetByteData();
                file.Write(data, 0, data.Length);
                file.Close();

                // A failed flush returns before CompleteSave, so the save is not marked complete.
                WiiUSave.FSStatus result = command.FlushQuota(WiiUSave.FSRetFlag.NONE);
                if (result != WiiUSave.FSStatus.FS_STATUS_OK)
                {
                    Debug.LogError("[WIIU] Could not write file");
                    return;
                }

                CompleteSave();
            }
            else
            {
                Debug.LogError("[WIIU] Save failed");
            }
        }

        protected override bool IsSaveComplete()
        {
        // StartSave writes and flushes synchronously, so there is nothing left to wait for.
        return true;
        }

        /// <summary>
        /// With checkSavagameManager true, the application's savegame manager can refuse first;
        /// otherwise free space alone decides.
        /// </summary>
        internal bool CanSave(bool checkSavagameManager = false)
        {
            if (checkSavagameManager && !this._application.SavegameManager.CanSave())
            {
                return false;
            }
            return CanSave(WiiUSave.SaveCommand(WiiUSave.accountNo));
        }

        /// <summary>
        /// With 300,000 bytes of data and 200,000 bytes free this returns false; any query status
        /// other than FS_STATUS_OK also returns false, whatever the sizes.
        /// </summary>
        private bool CanSave(WiiUSAVECommand wiiUSAVECommand)
        {
            Int64 freeSpaceSize = 0;
            WiiUSave.FSStatus result = wiiUSAVECommand.GetFreeSpaceSize(ref freeSpaceSize, WiiUSave.FSRetFlag.NONE);
            int saveFileSize = GetByteData().Length;
            if (result != WiiUSave.FSStatus.FS_STATUS_OK)
                return false;
            if (saveFileSize > freeSpaceSize)
            {
                Debug.Log("[Storage] not enough free space: " + freeSpaceSize);
                return false;
            }
            return true;
        }

        private WiiUSave.FSStatus checkFreeSpace(WiiUSAVECommand wiiUSAVECommand)
        {
            Int64 freeSpaceSize = 0;
            WiiUSave.FSStatus result = wiiUSAVECommand.GetFreeSpaceSize(ref freeSpaceSize, WiiUSave.FSRetFlag.NONE);
            // At least 524,288 bytes are required even for smaller data, so 100,000 bytes of data
            // against 400,000 free yields FS_STATUS_STORAGE_FULL; a full result takes precedence
            // over the query status.
            int saveFileSize = Math.Max(1024 * 512, GetByteData().Length);
            if (saveFileSize > freeSpaceSize)
            {
                return WiiUSave.FSStatus.FS_STATUS_STORAGE_FULL;
            }
            return result;
        }
    }
}
