// Stand-in for the Unity engine: Component, a part attached to a GameObject (lookups and Unity 4 shortcuts).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        // Lifecycle bookkeeping kept by the scene: Awake ran once the GameObject was first active.
        internal bool m_Awoken;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject != null ? m_GameObject.transform : null; }
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        internal override string GetName()
        {
            return m_GameObject != null ? m_GameObject.name : base.GetName();
        }

        internal override void SetName(string value)
        {
            if (m_GameObject != null)
            {
                m_GameObject.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        /// <summary>
        /// Called by the frame loop every frame, before the scripts' Update, for every enabled
        /// component of an active GameObject. Holders override it to advance their state.
        /// </summary>
        internal virtual void EngineFrame(float deltaTime)
        {
        }

        /// <summary>Called once, when the GameObject is first active in the scene (where scripts get Awake).</summary>
        internal virtual void EngineAwake()
        {
        }

        public bool CompareTag(string tag)
        {
            return m_GameObject.CompareTag(tag);
        }

        public T GetComponent<T>() where T : Component
        {
            return m_GameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return m_GameObject.GetComponent(type);
        }

        public T[] GetComponents<T>() where T : Component
        {
            return m_GameObject.GetComponents<T>();
        }

        public Component[] GetComponents(Type type)
        {
            return m_GameObject.GetComponents(type);
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return m_GameObject.GetComponentInChildren<T>();
        }

        public Component GetComponentInChildren(Type type)
        {
            return m_GameObject.GetComponentInChildren(type);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return m_GameObject.GetComponentsInChildren(type, includeInactive);
        }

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
    }
}
