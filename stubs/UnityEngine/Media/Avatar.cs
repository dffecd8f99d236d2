// Stand-in for the Unity engine: Avatar (a humanoid rig description, empty here) and AvatarTarget.

namespace UnityEngine
{
    /// <summary>
    /// Body part an Animator target match acts on.
    /// </summary>
    public enum AvatarTarget
    {
        Root = 0
    }

    /// <summary>
    /// Rig description of an Animator. The stand-in has no rigs; the type exists for the
    /// engine's shape only.
    /// </summary>
    public class Avatar : Object
    {
        internal Avatar()
        {
        }
    }
}
