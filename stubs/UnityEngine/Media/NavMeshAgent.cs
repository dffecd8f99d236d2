// Stand-in for the Unity engine: NavMeshAgent, moving its transform straight toward the destination over frames.

namespace UnityEngine
{
    /// <summary>
    /// Navigation holder. Setting destination gives it a straight path at once (pathPending is
    /// never true); every frame it moves the transform toward the destination at speed and turns
    /// it toward the horizontal direction of travel; on arrival the path is cleared. Stop clears
    /// the path too; a new destination starts moving again.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        // Degrees per second, the engine's default angular speed.
        private const float AngularSpeed = 120f;

        private Vector3 _destination;
        private bool _hasDestination;
        private bool _hasPath;
        private float _speed = 3.5f;
        private int _walkableMask = -1;

        public NavMeshAgent()
        {
        }

        /// <summary>
        /// Where the agent goes. Reads the agent's position while none was set.
        /// </summary>
        public Vector3 destination
        {
            get { return _hasDestination ? _destination : transform.position; }
            set
            {
                _destination = value;
                _hasDestination = true;
                _hasPath = true;
            }
        }

        /// <summary>
        /// Units per second.
        /// </summary>
        public float speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        /// <summary>
        /// Straight-line distance to the destination while there is a path, else 0.
        /// </summary>
        public float remainingDistance
        {
            get { return _hasPath ? Vector3.Distance(transform.position, _destination) : 0f; }
        }

        public bool hasPath
        {
            get { return _hasPath; }
        }

        /// <summary>
        /// Always false: paths are computed at once.
        /// </summary>
        public bool pathPending
        {
            get { return false; }
        }

        /// <summary>
        /// Navigation layer mask; kept only (the whole space is walkable).
        /// </summary>
        public int walkableMask
        {
            get { return _walkableMask; }
            set { _walkableMask = value; }
        }

        /// <summary>
        /// Stops moving and drops the path.
        /// </summary>
        public void Stop(bool stopUpdates = false)
        {
            _hasPath = false;
        }

        internal override void EngineFrame(float deltaTime)
        {
            if (!_hasPath)
            {
                return;
            }

            Transform t = transform;
            Vector3 position = t.position;
            Vector3 toTarget = _destination - position;

            Vector3 flat = new Vector3(toTarget.x, 0f, toTarget.z);
            if (flat.sqrMagnitude > 1e-8f)
            {
                Quaternion look = Quaternion.LookRotation(flat.normalized);
                t.rotation = Quaternion.RotateTowards(t.rotation, look, AngularSpeed * deltaTime);
            }

            Vector3 next = Vector3.MoveTowards(position, _destination, _speed * deltaTime);
            t.position = next;
            if ((_destination - next).sqrMagnitude <= 1e-10f)
            {
                t.position = _destination;
                _hasPath = false;
            }
        }
    }
}
