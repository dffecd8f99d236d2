/*
 * Builds a pack from every file ending in .data that sits directly in the given folder; a folder
 * that does not exist gives an empty pack.
 */
using System.IO;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ResourceData
{
    public class AssetDataPack : AbstractDataPack
    {
        public AssetDataPack(string path)
        {
            if (Directory.Exists(path))
            {
                DirectoryInfo info = new DirectoryInfo(path);
                foreach (FileInfo file in info.GetFiles("*.data", SearchOption.TopDirectoryOnly))
                {
                    // The result is ignored, so a file that fails to load is skipped and the
                    // others still load.
                    LoadBundle(file.FullName);
                }
            }
        }
    }
}
