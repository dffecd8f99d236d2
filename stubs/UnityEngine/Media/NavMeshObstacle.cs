// Stand-in for the Unity engine: NavMeshObstacle (an enabled flag only; it blocks nothing).

namespace UnityEngine
{
    public class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacle()
        {
        }
    }
}
