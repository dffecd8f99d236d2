// Stand-in for the Unity engine: the live scene (registry of GameObjects, script lifecycle, destroy and start queues).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Engine side of the scene: all live GameObjects (prefab templates excluded), the pending
    /// Start calls and the pending Destroy calls. Lifecycle follows Unity: Awake once the
    /// GameObject is first active, OnEnable/OnDisable with activation, Start before the first
    /// Update, OnDisable and OnDestroy on destruction.
    /// </summary>
    internal static class SceneRegistry
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, double>> s_DestroyQueue = new List<KeyValuePair<Object, double>>();

        internal static void Activate(Component c)
        {
            if (c.m_Destroyed || c.m_GameObject == null || !c.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                try
                {
                    c.EngineAwake();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                if (c is MonoBehaviour)
                {
                    ScriptMessages.Send(c, "Awake");
                }
            }
            Behaviour b = c as Behaviour;
            if (b != null && b.m_Enabled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
            {
                SendEnable(b);
            }
        }

        internal static void SendEnable(Behaviour b)
        {
            if (b.m_OnEnableSent)
            {
                return;
            }
            b.m_OnEnableSent = true;
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb != null)
            {
                ScriptMessages.Send(mb, "OnEnable");
                if (!mb.m_Started && !mb.m_StartQueued)
                {
                    mb.m_StartQueued = true;
                    s_StartQueue.Add(mb);
                }
            }
        }

        internal static void SendDisable(Behaviour b)
        {
            if (!b.m_OnEnableSent)
            {
                return;
            }
            b.m_OnEnableSent = false;
            if (b is MonoBehaviour)
            {
                ScriptMessages.Send(b, "OnDisable");
            }
        }

        /// <summary>Sends the activation messages down the part of the hierarchy whose activeSelf is set.</summary>
        internal static void PropagateActive(GameObject go, bool active)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (active)
                {
                    Activate(c);
                }
                else
                {
                    if (c is Behaviour)
                    {
                        SendDisable((Behaviour)c);
                    }
                    if (c is MonoBehaviour)
                    {
                        Coroutine.StopAll((MonoBehaviour)c, null);
                    }
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                GameObject cg = child.m_GameObject;
                if (!cg.m_Destroyed && cg.m_ActiveSelf)
                {
                    PropagateActive(cg, active);
                }
            }
        }

        internal static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                MonoBehaviour[] batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_Enabled || !mb.m_GameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    mb.m_Started = true;
                    ScriptMessages.Send(mb, "Start");
                }
            }
        }

        /// <summary>The components of the GameObjects active now, in creation order.</summary>
        internal static List<Component> ActiveComponents()
        {
            var list = new List<Component>();
            foreach (GameObject go in GameObjects.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    list.AddRange(go.m_Components);
                }
            }
            return list;
        }

        internal static void SendToScripts(List<Component> components, string message, bool startedOnly, params object[] args)
        {
            foreach (Component c in components)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy)
                {
                    continue;
                }
                if (startedOnly && (!mb.m_Enabled || !mb.m_Started))
                {
                    continue;
                }
                ScriptMessages.Send(mb, message, args);
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_DestroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + delay));
        }

        internal static void RunDestroyQueue()
        {
            foreach (KeyValuePair<Object, double> entry in s_DestroyQueue.ToArray())
            {
                if (entry.Value <= Time.s_Time + 1e-6)
                {
                    s_DestroyQueue.Remove(entry);
                    DestroyNow(entry.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed || obj.m_Destroying)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            obj.m_Destroying = true;
            if (obj is GameObject)
            {
                DestroyGameObject((GameObject)obj);
            }
            else if (obj is Component)
            {
                DestroyComponent((Component)obj);
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    ScriptMessages.Send(obj, "OnDisable");
                    ScriptMessages.Send(obj, "OnDestroy");
                }
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Behaviour)
            {
                SendDisable((Behaviour)c);
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Coroutine.StopAll(mb, null);
                if (mb.m_Awoken)
                {
                    ScriptMessages.Send(mb, "OnDestroy");
                }
            }
            if (c.m_GameObject != null)
            {
                c.m_GameObject.m_Components.Remove(c);
            }
            c.m_Destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy)
            {
                PropagateActive(go, false);
            }
            var subtree = new List<GameObject>();
            Collect(go, subtree);
            foreach (GameObject g in subtree)
            {
                g.m_Destroying = true;
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c is MonoBehaviour && c.m_Awoken && !c.m_Destroyed)
                    {
                        Coroutine.StopAll((MonoBehaviour)c, null);
                        ScriptMessages.Send(c, "OnDestroy");
                    }
                }
            }
            go.transform.Detach();
            foreach (GameObject g in subtree)
            {
                foreach (Component c in g.m_Components)
                {
                    c.m_Destroyed = true;
                }
                g.m_Destroyed = true;
                GameObjects.Remove(g);
            }
        }

        internal static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.m_Children)
            {
                Collect(child.m_GameObject, into);
            }
        }

        /// <summary>Destroys every root not marked DontDestroyOnLoad, then sends OnLevelWasLoaded.</summary>
        internal static void LoadLevel(string levelName, int index)
        {
            foreach (GameObject go in GameObjects.ToArray())
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroyOnLoad)
                {
                    DestroyNow(go);
                }
            }
            Application.s_LoadedLevelName = levelName;
            Application.s_LoadedLevel = index;
            LoadSceneDescription(levelName);
            Time.s_LevelLoadTime = Time.s_Time;
            SendToScripts(ActiveComponents(), "OnLevelWasLoaded", false, index);
        }

        /// <summary>
        /// An engine scene is not written: the level's objects come from an optional
        /// <dataPath>/Scenes/<levelName>.prefab (the Resources prefab JSON), instantiated into the
        /// scene as the level's root object (named as the level). No file: an empty level.
        /// </summary>
        private static void LoadSceneDescription(string levelName)
        {
            if (string.IsNullOrEmpty(levelName) || string.IsNullOrEmpty(Application.dataPath))
            {
                return;
            }
            string folder = System.IO.Path.Combine(Application.dataPath, "Scenes");
            if (!System.IO.Directory.Exists(folder))
            {
                return;
            }
            GameObject template = new AssetStore(folder, false).Load(levelName, typeof(GameObject)) as GameObject;
            if (template != null)
            {
                // Unity's Instantiate names a copy after its source with a "(Clone)" suffix, so
                // the next line gives the level root the template's own name.
                GameObject root = (GameObject)Cloner.Instantiate(template, false, Vector3.zero, Quaternion.identity);
                root.name = template.name;
            }
        }

        /// <summary>Forgets the whole scene without sending messages (for tests).</summary>
        internal static void Clear()
        {
            foreach (GameObject go in GameObjects)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                }
            }
            GameObjects.Clear();
            s_StartQueue.Clear();
            s_DestroyQueue.Clear();
        }
    }
}
