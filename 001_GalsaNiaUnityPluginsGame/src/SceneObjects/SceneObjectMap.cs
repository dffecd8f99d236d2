/*
 * Keeps scene objects in two levels of dictionaries, first by asset id and then by location id.
 * Atmosphere objects sit under an empty location key, while items and characters are stored once
 * for each of their position ids, with the same instance under each. Find falls back from an exact
 * location match to any location for the asset, and then to alternative asset ids. Destroy tears
 * down every stored entry and empties the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using UnityEngine;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    internal class LocationMap : Dictionary<String, SceneObjectBase>
    {
    }

    internal class SceneObjectMap : Dictionary<String, LocationMap>
    {
        private SceneManager _manager;

        public SceneObjectMap(SceneManager manger)
        {
            this._manager = manger;
        }

        public void Destroy()
        {
            // An object stored under several position ids gets Destroy called once for each of its
            // entries.
            foreach (LocationMap locationMap in this.Values)
                foreach (SceneObjectBase obj in locationMap.Values)
                    obj.Destroy();
            this.Clear();
        }

        public SceneObjectBase Insert(SceneObjectIdentifier identifier, String currentSceneId)
        {
            SceneObjectBase obj = new SceneAtmoObject(this._manager, identifier);

            if (!this.ContainsKey(identifier.AssetId))
                this.Add(identifier.AssetId, new LocationMap());

            // Dictionary.Add throws if this asset id already has an entry under the empty key.
            this[identifier.AssetId].Add(String.Empty, obj);
            return obj;
        }


        public SceneObjectBase Insert(ItemAsset asset, SceneObjectIdentifier identifier, String currentSceneId)
        {
            SceneObjectBase obj = null;

            // Character assets become SceneCharacter; every other asset becomes a SceneItem.
            if (asset is Character)
                obj = new SceneCharacter(this._manager, asset as Character, identifier);
            else
                obj = new SceneItem(this._manager, asset, identifier);

            if (!this.ContainsKey(asset.Id))
                this.Add(asset.Id, new LocationMap());

            // Each position id maps to the same object; a repeated id makes Add throw.
            foreach (var id in identifier.PositionIds)
                this[asset.Id].Add(id, obj);

            return obj;
        }

        public SceneObjectBase Find(String itemId, String locationId)
        {
            if (this.ContainsKey(itemId) && this[itemId].ContainsKey(locationId))
                return this[itemId][locationId];

            // The object returned here is whichever one the dictionary enumerates first, which is
            // not guaranteed to be a particular location.
            if (this.ContainsKey(itemId) && this[itemId].Count > 0)
                return this[itemId].Values.First();

            // As a last resort, every stored object is scanned for the id among its alternative
            // asset ids.
            foreach (var dict in this.Values)
            foreach (var item in dict.Values)
                if (item.Identifier.AlternativeAssetIds != null && item.Identifier.AlternativeAssetIds.Contains(itemId))
                    return item;

            return null;
        }
    }
}
