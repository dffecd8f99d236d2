// Stand-in for the Unity engine: AudioListener, the ears of the scene (an enabled flag only).

namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public AudioListener()
        {
        }
    }
}
