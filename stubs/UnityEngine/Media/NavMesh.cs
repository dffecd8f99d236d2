// Stand-in for the Unity engine: NavMesh queries on a navigable surface that is the whole of space.

namespace UnityEngine
{
    /// <summary>
    /// Plain navigation: every point is navigable and every path is a straight line. Area masks
    /// are accepted and ignored; NavMeshObstacles do not block.
    /// </summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// Finds the point itself (distance 0, hit true).
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit(sourcePosition, 0f, true);
            return true;
        }

        /// <summary>
        /// Fills path with the straight two-corner path from source to target, status
        /// PathComplete.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (path == null)
            {
                return false;
            }
            path.Set(new Vector3[] { sourcePosition, targetPosition }, NavMeshPathStatus.PathComplete);
            return true;
        }
    }
}
