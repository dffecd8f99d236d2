// Stand-in for the Unity engine: Object, the base of every engine object (identity, destroy, instantiate, find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of all engine objects. A destroyed object compares equal to null and converts to
    /// false, as in Unity. Every live object is kept in a weak registry for
    /// Resources.FindObjectsOfTypeAll.
    /// </summary>
    public class Object
    {
        private static int s_NextInstanceId;
        private static readonly List<WeakReference<Object>> s_All = new List<WeakReference<Object>>();
        private static int s_PruneAt = 1024;

        private int m_InstanceId;
        private string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_Destroying;
        // Loaded from Resources or an AssetBundle: Destroy needs allowDestroyingAssets.
        internal bool m_IsPersistent;

        public Object()
        {
            Register();
        }

        internal void Register()
        {
            m_InstanceId = ++s_NextInstanceId;
            lock (s_All)
            {
                // Only a weak reference is kept, so an object that nothing else references drops
                // out of AllLive once the garbage collector takes it; in Unity a loaded object
                // stays findable until it is destroyed or unloaded, whether or not any script
                // still references it.
                s_All.Add(new WeakReference<Object>(this));
                if (s_All.Count >= s_PruneAt)
                {
                    s_All.RemoveAll(w => !w.TryGetTarget(out Object o) || o.m_Destroyed);
                    s_PruneAt = Math.Max(1024, s_All.Count * 2);
                }
            }
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return m_Name;
        }

        internal virtual void SetName(string value)
        {
            m_Name = value ?? "";
        }

        public int GetInstanceID()
        {
            return m_InstanceId;
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
            {
                return false;
            }
            return CompareObjects(this, o);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        private static bool CompareObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null;
            bool rhsNull = (object)rhs == null;
            if (lhsNull && rhsNull)
            {
                return true;
            }
            if (rhsNull)
            {
                return lhs.m_Destroyed;
            }
            if (lhsNull)
            {
                return rhs.m_Destroyed;
            }
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return !CompareObjects(exists, null);
        }

        /// <summary>Destroyed at the end of the frame (or after t seconds of game time).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null)
            {
                return;
            }
            if (obj.m_IsPersistent)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            SceneRegistry.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (obj == null)
            {
                return;
            }
            if (obj.m_IsPersistent && !allowDestroyingAssets)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            SceneRegistry.DestroyNow(obj);
        }

        /// <summary>Marks the root GameObject so that loading a level keeps it.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go != null)
            {
                go.transform.root.gameObject.m_DontDestroyOnLoad = true;
            }
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, true, position, rotation);
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        /// <summary>Components and GameObjects of active scene objects; other types from all loaded objects.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            return Find(type, true);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return (T[])Find(typeof(T), true);
        }

        public static Object[] FindSceneObjectsOfType(Type type)
        {
            return Find(type, false);
        }

        private static Object[] Find(Type type, bool includeAssets)
        {
            var found = new List<Object>();
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                foreach (GameObject go in SceneRegistry.GameObjects)
                {
                    if (go.activeInHierarchy)
                    {
                        found.Add(go);
                    }
                }
            }
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type.IsAssignableFrom(typeof(Component)))
            {
                foreach (GameObject go in SceneRegistry.GameObjects)
                {
                    if (!go.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Component c in go.m_Components)
                    {
                        if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                        {
                            found.Add(c);
                        }
                    }
                }
            }
            if (includeAssets && !typeof(Component).IsAssignableFrom(type) && !typeof(GameObject).IsAssignableFrom(type))
            {
                foreach (Object o in AllLive())
                {
                    if (type.IsInstanceOfType(o) && !(o is Component) && !(o is GameObject))
                    {
                        found.Add(o);
                    }
                }
            }
            return ToTypedArray(found, type);
        }

        internal static Object[] ToTypedArray(List<Object> list, Type type)
        {
            Object[] result = typeof(Object).IsAssignableFrom(type)
                ? (Object[])Array.CreateInstance(type, list.Count)
                : new Object[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                result[i] = list[i];
            }
            return result;
        }

        /// <summary>Every object not destroyed and not yet collected, oldest first.</summary>
        internal static List<Object> AllLive()
        {
            var live = new List<Object>();
            lock (s_All)
            {
                s_All.RemoveAll(w => !w.TryGetTarget(out Object o) || o.m_Destroyed);
                foreach (WeakReference<Object> w in s_All)
                {
                    if (w.TryGetTarget(out Object o))
                    {
                        live.Add(o);
                    }
                }
            }
            return live;
        }

        /// <summary>Member-wise copy used by Instantiate for objects that are not GameObjects or components.</summary>
        internal Object ShallowCopy()
        {
            // Reference-type fields such as arrays, lists and nested class instances stay shared
            // with the original, and non-serialized fields are copied too; Unity's Instantiate
            // copies an object's serialized data, so the clone there gets its own arrays and
            // lists.
            Object copy = (Object)MemberwiseClone();
            copy.m_Destroyed = false;
            copy.m_Destroying = false;
            copy.m_IsPersistent = false;
            copy.Register();
            return copy;
        }
    }
}
