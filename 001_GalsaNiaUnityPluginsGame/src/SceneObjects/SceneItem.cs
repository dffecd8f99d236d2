/*
 * A scene object for a non-character item asset, exposing that asset.
 */
using GalsaNia.Game.Core.Assets;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    public class SceneItem : LogicSceneObjectBase
    {
        public SceneItem(SceneManager manager, ItemAsset asset, SceneObjectIdentifier identifier)
            : base(manager, asset, identifier)
        {
        }

        /// <summary>
        /// Returns the base _asset field, which the constructor filled with an ItemAsset.
        /// </summary>
        public ItemAsset Asset { get { return this._asset; } }
    }
}
