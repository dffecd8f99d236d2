// Stand-in for the Unity engine: GameObject (components, activation, tags) and PrimitiveType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5,
    }

    /// <summary>
    /// A scene object: always has a Transform, holds components, can be active or not. A new
    /// GameObject joins the scene at once; a prefab template (m_IsAsset) stays out of it and its
    /// scripts get no messages until Instantiate clones it.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        private readonly Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal bool m_DontDestroyOnLoad;
        private string m_Tag = "Untagged";

        public GameObject()
            : this("New Game Object", false)
        {
        }

        public GameObject(string name)
            : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components)
            : this(name, false)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!asset)
            {
                SceneRegistry.GameObjects.Add(this);
            }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        /// <summary>
        /// Any int is kept here, unlike Unity, which accepts only layers 0 to 31 and logs an error
        /// for others.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return m_Tag; }
            // Any string is accepted and null becomes "Untagged", unlike Unity, which throws for a
            // tag that is not defined in the tag list.
            set { m_Tag = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get { return !m_IsAsset && !m_Destroyed && IsActiveChain(); }
        }

        // activeSelf of this object and all its parents (prefab templates included).
        internal bool IsActiveChain()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.m_ActiveSelf)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>OnEnable/OnDisable (and a first Awake) go to the scripts whose activity changes.</summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (activeInHierarchy != was)
            {
                SceneRegistry.PropagateActive(this, !was);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return AddComponent(typeof(T)) as T;
        }

        /// <summary>Adds the components named by RequireComponent first; Awake and OnEnable run at once if active.</summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                Debug.LogError("Can't add component 'Transform' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            Component c = CreateComponent(componentType);
            if (c != null)
            {
                SceneRegistry.Activate(c);
            }
            return c;
        }

        /// <summary>Creates and attaches a component without any message (prefab building and cloning).</summary>
        internal Component CreateComponent(Type componentType)
        {
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(componentType, true);
            }
            catch (Exception e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            return GetComponent(typeof(T)) as T;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>() where T : Component
        {
            return Collect<T>(typeof(T), false, true);
        }

        public Component[] GetComponents(Type type)
        {
            return Collect<Component>(type, false, true);
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return GetComponentInChildren(typeof(T)) as T;
        }

        public Component GetComponentInChildren(Type type)
        {
            Component[] all = Collect<Component>(type, true, false);
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            return Collect<T>(typeof(T), true, includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return Collect<Component>(type, true, includeInactive);
        }

        private T[] Collect<T>(Type type, bool children, bool includeInactive) where T : Component
        {
            var found = new List<T>();
            var objects = new List<GameObject>();
            if (children)
            {
                SceneRegistry.Collect(this, objects);
            }
            else
            {
                objects.Add(this);
            }
            foreach (GameObject go in objects)
            {
                if (!includeInactive && !go.IsActiveChain())
                {
                    continue;
                }
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                    {
                        found.Add((T)c);
                    }
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// A tag that is not defined just gives an empty array in this stub, unlike Unity, which
        /// throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var found = new List<GameObject>();
            foreach (GameObject go in SceneRegistry.GameObjects)
            {
                if (go.m_Tag == tag && go.activeInHierarchy)
                {
                    found.Add(go);
                }
            }
            return found.ToArray();
        }

        /// <summary>An active GameObject by name, or by a path "root/child/…" from a root.</summary>
        public static GameObject Find(string name)
        {
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            foreach (GameObject go in SceneRegistry.GameObjects)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (slash < 0 && go.name == path)
                {
                    return go;
                }
                if (slash >= 0 && go.transform.m_Parent == null && go.name == path.Substring(0, slash))
                {
                    Transform t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        /// <summary>A GameObject named after the type, with MeshFilter, MeshRenderer and the matching collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            string collider = type == PrimitiveType.Sphere ? "SphereCollider"
                : type == PrimitiveType.Cube ? "BoxCollider"
                : type == PrimitiveType.Plane || type == PrimitiveType.Quad ? "MeshCollider"
                : "CapsuleCollider";
            foreach (string typeName in new[] { "MeshFilter", "MeshRenderer", collider })
            {
                // A type missing from this assembly is skipped, and no mesh is assigned to the
                // MeshFilter, unlike Unity, where a primitive always gets its built-in mesh and
                // all three components.
                Type t = typeof(GameObject).Assembly.GetType("UnityEngine." + typeName);
                if (t != null)
                {
                    go.AddComponent(t);
                }
            }
            return go;
        }

        /// <summary>Plain: animation is not evaluated; the clip and time are kept for read-back.</summary>
        public void SampleAnimation(AnimationClip clip, float time)
        {
            SampledClip = clip;
            SampledTime = time;
        }

        /// <summary>Stand-in read-back: the pose last set by SampleAnimation.</summary>
        public AnimationClip SampledClip { get; private set; }

        public float SampledTime { get; private set; }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public Camera camera
        {
            get { return GetComponent<Camera>(); }
        }

        public AudioSource audio
        {
            get { return GetComponent<AudioSource>(); }
        }

        public Animation animation
        {
            get { return GetComponent<Animation>(); }
        }

        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public Light light
        {
            get { return GetComponent<Light>(); }
        }

        public ParticleSystem particleSystem
        {
            get { return GetComponent<ParticleSystem>(); }
        }

        public ParticleEmitter particleEmitter
        {
            get { return GetComponent<ParticleEmitter>(); }
        }
    }
}
