// Stand-in for the Unity engine: WiiUSAVECommand, save-area commands for one account, on the stand-in's save folder.

using System;
using System.IO;

namespace UnityEngine
{
    public class WiiUSAVECommand
    {
        private readonly int _accountNo;

        internal WiiUSAVECommand(int accountNo)
        {
            _accountNo = accountNo;
        }

        /// <summary>
        /// Stand-in (host side): the account this command acts for.
        /// </summary>
        public int AccountNo
        {
            get { return _accountNo; }
        }

        /// <summary>
        /// Stand-in (host side): the folder this command acts on.
        /// </summary>
        public string SavePath
        {
            get { return WiiUSave.SaveFolder; }
        }

        /// <summary>
        /// Commits the save area. OK when the save folder exists.
        /// </summary>
        public WiiUSave.FSStatus FlushQuota(WiiUSave.FSRetFlag errHandling)
        {
            if (!WiiUSave.EnsureFolder())
            {
                return WiiUSave.FSStatus.FS_STATUS_MEDIA_NOT_READY;
            }
            WiiUSave.FlushCount++;
            return WiiUSave.FSStatus.FS_STATUS_OK;
        }

        /// <summary>
        /// Free bytes of the drive that holds the save folder (or WiiUSave.FreeSpaceOverride).
        /// </summary>
        public WiiUSave.FSStatus GetFreeSpaceSize(ref long freeSpaceSize, WiiUSave.FSRetFlag errHandling)
        {
            if (!WiiUSave.EnsureFolder())
            {
                return WiiUSave.FSStatus.FS_STATUS_MEDIA_NOT_READY;
            }
            if (WiiUSave.FreeSpaceOverride.HasValue)
            {
                freeSpaceSize = WiiUSave.FreeSpaceOverride.Value;
                return WiiUSave.FSStatus.FS_STATUS_OK;
            }

            try
            {
                DriveInfo drive = FindDrive(Path.GetFullPath(WiiUSave.SaveFolder));
                if (drive == null)
                {
                    return WiiUSave.FSStatus.FS_STATUS_FATAL_ERROR;
                }
                freeSpaceSize = drive.AvailableFreeSpace;
                return WiiUSave.FSStatus.FS_STATUS_OK;
            }
            catch (IOException)
            {
                return WiiUSave.FSStatus.FS_STATUS_FATAL_ERROR;
            }
            catch (UnauthorizedAccessException)
            {
                return WiiUSave.FSStatus.FS_STATUS_FATAL_ERROR;
            }
        }

        /// <summary>
        /// The mounted drive whose root is the longest prefix of the path.
        /// </summary>
        private static DriveInfo FindDrive(string fullPath)
        {
            DriveInfo best = null;
            int bestLength = -1;
            StringComparison comparison = Path.DirectorySeparatorChar == '\\'
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string root;
                try
                {
                    if (!drive.IsReady)
                    {
                        continue;
                    }
                    root = drive.RootDirectory.FullName;
                }
                catch (IOException)
                {
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }

                bool under = fullPath.Equals(root.TrimEnd(Path.DirectorySeparatorChar), comparison)
                    || fullPath.StartsWith(root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar, comparison);
                if (under && root.Length > bestLength)
                {
                    best = drive;
                    bestLength = root.Length;
                }
            }

            if (best == null)
            {
                string root = Path.GetPathRoot(fullPath);
                if (!string.IsNullOrEmpty(root))
                {
                    best = new DriveInfo(root);
                }
            }
            return best;
        }
    }
}
