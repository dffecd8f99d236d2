// Stand-in for the Unity engine: WiiUSave, the Wii U save system, backed by a folder on disk.

using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// The console save system. The stand-in keeps the save area in a folder, by default
    /// Application.persistentDataPath + "/wiiu_save", created on first use; the system counts as
    /// initialized once that folder exists.
    /// </summary>
    public static class WiiUSave
    {
        public enum FSStatus
        {
            FS_STATUS_OK = 0,
            FS_STATUS_STORAGE_FULL = -12,
            FS_STATUS_MEDIA_NOT_READY = -15,
            FS_STATUS_FATAL_ERROR = -1024
        }

        public enum FSRetFlag
        {
            NONE = 0
        }

        private const string DefaultFolderName = "wiiu_save";

        private static string _saveFolder;

        /// <summary>
        /// Stand-in (host side): the folder that holds the save area. Null (the default) means
        /// Application.persistentDataPath + "/wiiu_save".
        /// </summary>
        public static string SaveFolder
        {
            get
            {
                if (_saveFolder != null)
                {
                    return _saveFolder;
                }
                return Path.Combine(Application.persistentDataPath ?? ".", DefaultFolderName);
            }
            set { _saveFolder = value; }
        }

        /// <summary>
        /// Stand-in (host side): when set, GetFreeSpaceSize reports this many bytes instead of the
        /// drive's real free space (to play a full storage).
        /// </summary>
        public static long? FreeSpaceOverride { get; set; }

        /// <summary>
        /// Stand-in (host side): how many times FlushQuota committed the save area.
        /// </summary>
        public static int FlushCount { get; internal set; }

        /// <summary>
        /// True once the save folder exists (it is created here on first use).
        /// </summary>
        public static bool saveSystemInitialized
        {
            get { return EnsureFolder(); }
        }

        /// <summary>
        /// The account slot of the signed-in user (the stand-in has one, 1).
        /// </summary>
        public static int accountNo
        {
            get { return 1; }
        }

        public static WiiUSAVECommand SaveCommand(int accountNo)
        {
            EnsureFolder();
            return new WiiUSAVECommand(accountNo);
        }

        /// <summary>
        /// Creates the save folder if needed; false when it cannot exist.
        /// </summary>
        internal static bool EnsureFolder()
        {
            try
            {
                string folder = SaveFolder;
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return Directory.Exists(folder);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }
        }
    }
}
