/*
 * Moves a character by following a NavMeshAgent on a separate probe object. While the agent has a
 * pending or unfinished path, the character copies the probe's position and rotation each frame.
 * When the agent stops, the character rotates toward the job's target rotation and then completes
 * the job, logging a warning if the position is outside tolerance. The agent, the job, HasJob,
 * JobDone and IsFocusRequired come from the MotionController base.
 */
using UnityEngine;


namespace GalsaNia.UnityPlugins.Game.Behaviours.Motion
{
    // controls character motion by assigning NavMeshAgent navigation data paths
    // to a parent object. Moves and rotates the character when in walk mode
    // but directly assigns the rotation when standturn is required
    [AddComponentMenu("GalsaNia/Character/NavAgent based Motion")]
    class NavAgentDrivenMotionController : MotionController
    {
        public GameObject NavProbe;

        public override bool IsIdle { get { return !IsAgentMoving; } }
        /// <summary>
        /// Counts as moving while a path is still being computed or an existing path has distance
        /// left.
        /// </summary>
        public override bool IsAgentMoving { get { return _agent.pathPending || (_agent.hasPath && (_agent.remainingDistance > 0)); } }

        public override void Start()
        {
            base.Start();
            // The agent is looked up on NavProbe rather than on this object; if it is missing,
            // only an error is logged.
            _agent = NavProbe.GetComponent<NavMeshAgent>();
            if (!_agent)
            {
                Debug.LogError("No valid NavProbe found!");
            }
        }

        public void Update()
        {
            if (HasJob())
            {
                if (IsAgentMoving)
                {
                    transform.position = _agent.transform.position;
                    transform.rotation = _agent.transform.rotation;
                }
                else if (!_job.IsRotationWithinTolerance(transform))
                {
                    // Turns at 360 degrees per second, so a 90° correction takes 0.25 s spread
                    // over several frames.
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, _job.TargetRotation, 360 * Time.deltaTime);
                }
                else 
                {
                    if (! _job.IsPositionWithinTolerance(transform))
                    {
                        var err = transform.position - _job.TargetPosition;
                        Debug.LogWarning("Target position was MISSED by " + err + ". Please correct the NavMesh to make make this movement possible!");
                    }
                    // Reached once rotation is within tolerance; the job completes even when the
                    // position was missed.
                    JobDone();
                }
            }
            IsFocusRequired();
        }

    }
}
