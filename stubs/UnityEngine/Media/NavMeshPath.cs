// Stand-in for the Unity engine: NavMeshPath (corner list and status) and NavMeshPathStatus.

namespace UnityEngine
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    public sealed class NavMeshPath
    {
        private Vector3[] _corners = new Vector3[0];
        private NavMeshPathStatus _status = NavMeshPathStatus.PathInvalid;

        public NavMeshPath()
        {
        }

        /// <summary>
        /// The corner points of the path (a copy).
        /// </summary>
        public Vector3[] corners
        {
            get { return (Vector3[])_corners.Clone(); }
        }

        public NavMeshPathStatus status
        {
            get { return _status; }
        }

        internal void Set(Vector3[] corners, NavMeshPathStatus status)
        {
            _corners = corners ?? new Vector3[0];
            _status = status;
        }
    }
}
