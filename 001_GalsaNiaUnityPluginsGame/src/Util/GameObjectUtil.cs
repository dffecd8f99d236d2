/*
 * Helpers for searching and adjusting the Unity scene hierarchy. They build a slash path for an
 * object, find objects by asset id through their SceneObjectIdentifier, search for tags
 * depth-first, refresh colliders and toggle a behaviour by type. The searches walk transforms
 * recursively or scan the whole scene, so their cost grows with the number of objects involved.
 */
using UnityEngine;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;

namespace GalsaNia.UnityPlugins.Game.Util {
    public static class GameObjectUtil {

        static public string GetGameObjectPath(GameObject go) {  // http://answers.unity3d.com/questions/8500/is-there-a-way-to-get-the-full-address-of-a-gameob.html
            // Walks from the object up to the root and puts each name in front of the path; e.g.
            // Root > Arm > Hand gives "/Root/Arm/Hand", and a null object gives "".
            string path = "";

            GameObject current = go;
            while (current != null) {
                path = "/" + current.name + path;
                if (current.transform.parent != null) {
                    current = current.transform.parent.gameObject;
                } else {
                    current = null;
                }
            }

            return path;
        }

        /// <summary>
        /// A primary asset id match also needs the position id when one is given; an alternative id
        /// match ignores the position id. The first match in the search order wins, and
        /// FindObjectsOfType only returns active objects.
        /// </summary>
        public static GameObject FindGameObjectByAssetId(string assetId, string positionId = null) {
            foreach (SceneObjectIdentifier identifier in Object.FindObjectsOfType(typeof(SceneObjectIdentifier))) {
                if (identifier.AssetId == assetId) {
                    if (string.IsNullOrEmpty(positionId) || identifier.HasPositionId(positionId)) {
                        return identifier.gameObject;
                    }
                }

                if (identifier.AlternativeAssetIds != null && identifier.AlternativeAssetIds.Contains(assetId)) {
                    return identifier.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches depth-first, checking the object itself first and then its children in order;
        /// returns null when nothing matches.
        /// </summary>
        public static GameObject FindChildWithTag(GameObject obj, string tag) {
            if (obj.CompareTag(tag)) { return obj; }

            foreach (Transform child in obj.transform) {
                GameObject go = FindChildWithTag(child.gameObject, tag);
                if (go != null) { return go; }
            }

            return null;
        }

        /// <summary>
        /// Names come back in the same depth-first order, the root included, with duplicates kept.
        /// </summary>
        public static string[] FindChildNamesWithTag(GameObject root, string tag) {
            List<GameObject> goList = new List<GameObject>();
            CollectTags(root, tag, goList);

            List<string> nameList = new List<string>();
            foreach (GameObject go in goList) {
                nameList.Add(go.name);
            }

            return nameList.ToArray();
        }

        private static void CollectTags(GameObject obj, string tag, List<GameObject> results) {
            if (obj.CompareTag(tag)) { results.Add(obj); }

            foreach (Transform child in obj.transform) {
                CollectTags(child.gameObject, tag, results);
            }
        }

        /// <summary>
        /// Recurses into every child; colliders that are disabled stay disabled.
        /// </summary>
        internal static void UpdateColliders(GameObject gameObject) {
            if (gameObject.collider != null ) {
                // this 'update' is required so that the colliders are updated only once
                if (gameObject.collider.enabled) {
                    gameObject.collider.enabled = false;
                    gameObject.collider.enabled = true;
                }
            }

            foreach ( Transform child in gameObject.transform ) {
                UpdateColliders( child.gameObject );
            }
        }

        /// <summary>
        /// Extension method; it does nothing when the transform has no component of type T.
        /// </summary>
        public static void EnableBehavior<T>(this Transform owner, bool enable) where T : Behaviour {
            if (owner.GetComponent<T>() != null ) {
                T component = owner.GetComponent<T>();
                component.enabled = enable;
            }
        }
    }
}
