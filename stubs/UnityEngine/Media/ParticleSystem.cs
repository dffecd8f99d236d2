// Stand-in for the Unity engine: ParticleSystem, a playing flag and emission switch kept as told (no particles).

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool _playing;
        private bool _enableEmission = true;

        public ParticleSystem()
        {
        }

        public bool isPlaying
        {
            get { return _playing; }
        }

        public bool enableEmission
        {
            get { return _enableEmission; }
            set { _enableEmission = value; }
        }

        /// <summary>
        /// Starts the system, and with withChildren the systems below it too.
        /// </summary>
        public void Play(bool withChildren = true)
        {
            _playing = true;
            if (!withChildren)
            {
                return;
            }
            foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
            {
                if (child != null)
                {
                    child._playing = true;
                }
            }
        }
    }
}
