/*
 * Typed lookups by id into the inherited bundle container, returning null when there is no
 * container.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ResourceData
{
    public abstract class AbstractDataPack : AbstractAssetBundlePack
    {
        public virtual Texture2D GetTexture(string id)
        {
            if (Bundle != null)
                return Bundle.GetResource<Texture2D>(id);
            return null;
        }
        public T GetResource<T>(string id) where T : UnityEngine.Object
        {
            if (Bundle != null)
                return Bundle.GetResource<T>(id);
            return null;
        }
    }
}
