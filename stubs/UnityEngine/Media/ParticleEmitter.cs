// Stand-in for the Unity engine: ParticleEmitter, the legacy particle emitter (an enabled flag only).

namespace UnityEngine
{
    public class ParticleEmitter : Component
    {
        private bool _enabled = true;

        public ParticleEmitter()
        {
        }

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }
}
