/*
 * Loads asset bundle files from disk into a single AssetBundleContainer. Subclasses read that
 * container through Bundle, and Unload releases all the bundles together.
 */
using System.IO;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ResourceData
{
    public abstract class AbstractAssetBundlePack
    {
        private AssetBundleContainer _bundle;

        protected AssetBundleContainer Bundle { get { return _bundle; } }

        public AbstractAssetBundlePack()
        {
            _bundle = new AssetBundleContainer();
        }

        /// <summary>
        /// Returns true only when the file exists and Unity creates a bundle from it. The bundle is
        /// renamed to its path before it is added; a missing file returns false without logging.
        /// </summary>
        protected bool LoadBundle(string path)
        {
            if (File.Exists(path))
            {
                AssetBundle bundle = AssetBundle.CreateFromFile(path);
                if (bundle != null)
                {
                    bundle.name = path;
                    _bundle.AddBundle(bundle);
                    Debug.Log("loaded asset bundle " + path);
                    return true;
                }
                else
                    Debug.Log("error loading bundle at: " + path);
            }
            return false;
        }

        public void Unload()
        {
            _bundle.Unload();
        }
    }
}
