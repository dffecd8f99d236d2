// Stand-in for the Unity engine: Behaviour, a component that can be enabled and disabled.

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        // OnEnable was sent and OnDisable not yet.
        internal bool m_OnEnableSent;

        /// <summary>Enabling or disabling on an active GameObject sends OnEnable or OnDisable.</summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (m_Destroyed || m_GameObject == null || !m_Awoken || !m_GameObject.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    SceneRegistry.SendEnable(this);
                }
                else
                {
                    SceneRegistry.SendDisable(this);
                }
            }
        }
    }
}
