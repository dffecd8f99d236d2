// Stand-in for the Unity engine: Resources, loading assets from files under <Application.dataPath>/Resources.
//
// File conventions (shared with AssetBundle). Resources.Load("a/b", type) looks for
// <dataPath>/Resources/a/b.<ext> (exact name first, then ignoring case); the type asked decides the file:
//   TextAsset             .txt .xml .csv .txa .bytes .json   (text is the bytes read as UTF-8)
//   Texture2D / Texture   .png    a blank texture of the size in the PNG header
//   AudioClip             .wav    a silent clip of the length in the WAV header
//   GameObject            .prefab JSON { "name": "n", "active": true, "tag": "t", "layer": 0,
//                                 "position": [x,y,z], "rotation": [x,y,z] (Euler) or [x,y,z,w], "scale": [x,y,z],
//                                 "components": [ { "type": "Full.Type.Name", "enabled": true, "fields": { ... } } ],
//                                 "children": [ <same shape> ] }
//                         The prefab is a template kept out of the scene (no script messages); Instantiate clones
//                         it into the scene. A component type asked for gives that component of the prefab root.
//   anything else         .asset  JSON object of the public fields (ScriptableObject subclasses and other objects)
//   untyped Load(path)    the first of .prefab .asset .png .wav and the text extensions; an untyped .asset
//                         names its class in "$type": "Full.Type.Name".
// Field values in "fields" and .asset files: numbers, strings, booleans, enums by name or number, arrays and
// lists, nested objects for [Serializable] classes and structs; Vector2/3/4 and Rect as number arrays;
// Quaternion as [x,y,z,w] or three Euler angles; Color as [r,g,b(,a)] or "#RRGGBB(AA)". A field whose type is a
// UnityEngine.Object takes an asset path ("textures/wood"); inside a prefab "#" is its root and "#a/b" a child
// by path (the GameObject, or its component of the field's type). Members are fields of any visibility, or
// else properties with a setter (so engine holders take e.g. "fieldOfView": 40 or "clip": "sounds/x").
// A missing file gives null, as in the engine. Loaded objects are cached per path and type.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static AssetStore s_Store;

        private static AssetStore Store
        {
            get
            {
                string root = System.IO.Path.Combine(Application.dataPath, "Resources");
                if (s_Store == null || s_Store.Root != root)
                {
                    s_Store = new AssetStore(root, false);
                }
                return s_Store;
            }
        }

        public static Object Load(string path)
        {
            return Store.Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return Store.Load(path, systemTypeInstance);
        }

        public static T Load<T>(string path) where T : Object
        {
            return Store.Load(path, typeof(T)) as T;
        }

        /// <summary>All live objects of the type: scene objects, inactive ones, prefab templates and loaded assets.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var found = new List<Object>();
            foreach (Object o in Object.AllLive())
            {
                if (type.IsInstanceOfType(o))
                {
                    found.Add(o);
                }
            }
            return Object.ToTypedArray(found, type);
        }

        /// <summary>The asset stays usable (a later access would reload it in the engine).</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            if (assetToUnload is GameObject || assetToUnload is Component || assetToUnload is AssetBundle)
            {
                Debug.LogError("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components or AssetBundles");
            }
        }

        /// <summary>Done at the start of the next frame.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation(null);
        }

        internal static void Reset()
        {
            s_Store = null;
        }
    }
}
