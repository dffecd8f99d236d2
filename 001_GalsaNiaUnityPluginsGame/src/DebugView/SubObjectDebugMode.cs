/*
 * Builds a toggle list of sub objects grouped under the scene object that owns them. After each
 * scene change it scans every SubObjectIdentifier, walks up the transform hierarchy to the nearest
 * SceneObjectIdentifier, and adds one header per owner followed by one option per distinct sub
 * object identifier. Selecting an option looks the owner up again through the scene manager by
 * asset id and flips that sub object. OnSceneChange clears the options before the next scan, and
 * Update and PrintContent pass straight through to the options collection.
 */
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using UnityEngine;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class SubObjectDebugMode : DebugMode
    {
        OptionsCollection _options = new OptionsCollection();
        
        public SubObjectDebugMode(DebugView view) : base(view)
        {
        }

        public override string Name
        {
            get { return "Sub Objects"; }
        }

        public override string Description
        {
            get { return "Enable / Disable Sub Objects (e.g. Outfits)"; }
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            Dictionary<SceneObjectIdentifier, List<SubObjectIdentifier>> objects = new Dictionary<SceneObjectIdentifier,List<SubObjectIdentifier>>();
            SceneObjectIdentifier parent;
            foreach (SubObjectIdentifier obj in GameObject.FindObjectsOfType<SubObjectIdentifier>())
            {
                parent = FindSceneObjectIdentifier(obj.gameObject);
                if (parent == null)
                    continue;

                if (!objects.ContainsKey(parent))
                    objects.Add(parent, new List<SubObjectIdentifier>());

                List<SubObjectIdentifier> subObjects = objects[parent];
                // Sub objects with the same identifier under one owner are listed once, because
                // ToggleSubObject addresses a sub object only by its identifier.
                if (!subObjects.Exists(sub => sub.identifier == obj.identifier))
                    objects[parent].Add(obj);
            }

            foreach(KeyValuePair<SceneObjectIdentifier, List<SubObjectIdentifier>> pair in objects)
            {
                _options.AddHeader(pair.Key.AssetId);

                foreach(SubObjectIdentifier sub in pair.Value)
                {
                    // The ids are copied into locals inside the loop so that each lambda captures
                    // its own pair of values.
                    string assetId = pair.Key.AssetId;
                    string objectId = sub.identifier;
                    _options.AddOption(objectId, () => ToggleSubObject(assetId, objectId));
                }
            }
        }

        private void ToggleSubObject(string assetId, string objectId)
        {
            SceneObjectBase obj = View.Application.SceneManager.GetObject(assetId);
            if (obj != null)
            {
                // Reads the current state and sets the opposite. An asset id that the scene
                // manager cannot resolve leaves everything unchanged.
                bool status = obj.IsSubObjectEnabled(objectId, false);

                if (status)
                {
                    obj.DisableSubObject(objectId);
                }
                else
                {
                    obj.EnableSubObject(objectId);
                }
            }
        }

        /// <summary>
        /// Checks the object itself first and then recurses through each parent. It returns null
        /// when the root is reached without a match, and such sub objects are skipped.
        /// </summary>
        private SceneObjectIdentifier FindSceneObjectIdentifier(GameObject go)
        {
            if (go.GetComponent<SceneObjectIdentifier>() != null)
                return go.GetComponent<SceneObjectIdentifier>();

            if (go.transform.parent != null)
                return FindSceneObjectIdentifier(go.transform.parent.gameObject);

            return null;
        }

        public override void OnSceneChange(SceneChangeRequest request)
        {
            _options.Clear();
        }

        public override void Update()
        {
            _options.Update();
        }

        public override void PrintContent()
        {
            _options.PrintContent();
        }
    }
}
