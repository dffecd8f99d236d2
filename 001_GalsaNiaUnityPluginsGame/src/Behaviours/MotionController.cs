namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	using GalsaNia.UnityPlugins.Game.SceneObjects;
	using UnityEngine;
	using System;

	/// <summary>
	/// DO NOT USE IN BOUT2
	/// </summary>
	[System.Obsolete("DEPRECATED - DO NOT USE IN BOUT2")]
	public abstract class MotionController : MonoBehaviour
	{
		protected Transform _navTargetGizmo;
		protected Transform _jobTargetGizmo;
		protected Transform _focusTargetGizmo;
		protected Transform _navProbeGizmo;

		protected NavMeshAgent _agent;
		protected Animation _anim;

		//! Our brand new jobby job.
		protected MotionJob _job;
		
		//! Direct inputs can be sent to the motion controller. 
		protected DirectMotion _directInput;

		protected float _initialDistanceToTarget;
		
		private Vector3? _focusPosition = null;
		private SceneObjectBase _focusTarget;

		public abstract bool IsIdle { get; }

		/// <summary>Checks if AI is moving towards a target.</summary>
		///<value>True if the agent is pathfinding or heading towards a destination.</value>
		public virtual bool IsAgentMoving
		{
			// A path that is still being computed counts as moving, so the agent reads as busy
			// before its first route exists.
			get { return _agent.pathPending || (_agent.hasPath && _agent.remainingDistance > 0); }
		}

		/// <summary>
		/// Gets the navigation agent.
		/// </summary>
		/// <value>The navigation agent.</value>
		public NavMeshAgent Agent
		{
			get { return _agent; }
		}

		public virtual void Start()
		{
			// All four gizmos are siblings found by name under the parent; a missing one is null
			// here and only some later uses check for it.
			_navTargetGizmo = transform.parent.Find("nav_target");
			_jobTargetGizmo = transform.parent.Find("job_target");
			_focusTargetGizmo = transform.parent.Find("focus_target");
			_navProbeGizmo = transform.parent.Find("nav_probe");
			_agent = GetComponent<NavMeshAgent>();
			_anim = GetComponent<Animation>();
			_job = null;
		}

		/// <summary>
		/// Forcibly finishes the current job.
		/// IMPORTANT:
		/// This method should only be called in exceptional cases to prevent motion errors!
		/// </summary>
		public virtual void FinishJob()
		{
		}

		protected virtual void JobDone()
		{
			// The agent is stopped before the job completes, so a handler reacting to completion
			// finds the agent already halted.
			_agent.Stop();

			MotionJob finishedJob = _job;
			if (finishedJob != null)
			{
				finishedJob.Complete(MotionCompleteResult.Done);
			}

			// Cleared after Complete so a handler that queries HasJob during completion still sees
			// the finishing job; a job started by that handler is kept.
			if (_job == finishedJob)
			{
				_job = null;
			}
		}

		public virtual void Stop()
		{
			// Direct input is cancelled first, then the job; both end up null whether or not they
			// were set.
			if (_directInput != null)
			{
				_directInput.Complete(MotionCompleteResult.Canceled);
			}

			_directInput = null;

			if (_job != null)
			{
				_job.Complete(MotionCompleteResult.Canceled);
			}

			_agent.Stop();

			_job = null;
		}

		public virtual void PlaceAt(Vector3 pos, Quaternion rot)
		{
			transform.position = pos;
			transform.rotation = rot;
			
			// Reposition gizmos to avoid initial sliding
			// The NavMeshAgents should be deactivated for this
			foreach (var agent in transform.parent.GetComponentsInChildren<NavMeshAgent>())
			{
				agent.enabled = false;
			}
			_navProbeGizmo.position = pos;
			_navTargetGizmo.position = pos;
			_jobTargetGizmo.position = pos;
			_focusTargetGizmo.position = pos;
			foreach (var agent in transform.parent.GetComponentsInChildren<NavMeshAgent>())
			{
				agent.enabled = true;
			}
		}
		
		public virtual void Move(MotionJob job)
		{
			// Any running job and direct input are cancelled before the new job is stored, so at
			// most one job is active at a time.
			Stop();
			
			// setup job
			_job = job;

			// calc target
			MoveAgent();
			
		}
		
		public virtual void Move(DirectMotion dm)
		{
			// Unlike the job overload this does not cancel the previous direct input; it is
			// replaced without a completion call.
			_directInput = dm;
		}
		
		public virtual void SetPosture(string posture)
		{
		}

		public virtual bool HasDirectInput()
		{
			return (_directInput != null);
		}

		public virtual void DirectInputDone()
		{
			if (_directInput != null)
			{
				_directInput.Complete(MotionCompleteResult.Done);
			}

			_directInput = null;
		}

		public void ClearFocus()
		{
			_focusTarget = null;
			_focusPosition = null;
			// Unlike Focus, this tolerates a missing focus gizmo.
			if (_focusTargetGizmo != null && _focusTargetGizmo.gameObject != null)
			{
				_focusTargetGizmo.gameObject.SetActive(false);
			}
		}

		public virtual void Focus(Vector3 targetPosition)
		{
			_focusTarget = null;
			_focusTargetGizmo.position = targetPosition;
			_focusTargetGizmo.gameObject.SetActive(true);
			_focusPosition = targetPosition;
		}

		public virtual void Focus(SceneObjectBase focusTarget)
		{
			// The gizmo is not moved here; GetFocusPosition moves it every time it is read while
			// this target is set.
			_focusTarget = focusTarget;
			Vector3 focusPosition = _focusTarget.GetFocusPosition();
			_focusPosition = focusPosition;
		}
		
		protected bool IsFocusRequired()
		{
			return _focusPosition.HasValue;
		}
		
		protected Vector3 GetFocusPosition()
		{
			// A live target is re-queried on every call, so a moving target is followed; a fixed
			// position is returned as stored.
			if (_focusTarget != null) {
				Vector3 focusPosition = _focusTarget.GetFocusPosition();
				_focusTargetGizmo.position = focusPosition;
				_focusTargetGizmo.gameObject.SetActive(true);
				return focusPosition;
			}

			// Throws if no focus is set; callers check IsFocusRequired first.
			return _focusPosition.Value;
		}

		protected virtual void MoveAgent()
		{
			// Important: jobs must do the target position update
			// since one could have removed the Target object
			if (_jobTargetGizmo != null)
			{
				_jobTargetGizmo.position = _job.TargetPosition;
				_jobTargetGizmo.rotation = _job.TargetRotation;
			}

			// navigate to navmesh
			NavMeshHit navMeshHit;
			// Searches up to 500 units from the target for a mesh point in area mask 1.
			bool foundNaviPosition = NavMesh.SamplePosition(_job.TargetPosition, out navMeshHit, 500.0f, 1); 
			if (foundNaviPosition)
			{
				// Update joypad navigation probe
				_agent.transform.position = transform.position;
				_agent.transform.rotation = transform.rotation;

				// Move a bit ahead along the path to do directional predication
				_agent.destination = navMeshHit.position;
				// Straight-line distance, not path length; the gamepad variant compares it with
				// MinAheadDistance and the job tolerance.
				_initialDistanceToTarget = Vector3.Distance(_agent.transform.position, navMeshHit.position);
			}
			else
			{
				// failed to resolve a NavMesh position
				Debug.LogWarning("Job.Position couldn't be resolved to NavMesh position!");
			}

			// Checked even when no mesh point was found, so a target already within tolerance
			// still completes at once.
			if (_job.IsWithinTolerance(transform))
			{
				// We aint moving at all
				JobDone();
				return;
			}
		
			// move target gizmo to navmeshposition
			if (_navTargetGizmo != null)
			{
				// When sampling failed this writes the default hit position.
				_navTargetGizmo.position = navMeshHit.position;
			}
		}

		/// <summary>
		/// Recalculate target position.
		/// </summary>
		protected void Repath()
		{
			// Targets the raw job position without mesh sampling, unlike MoveAgent.
			_navTargetGizmo.position = _job.TargetPosition;
			_navTargetGizmo.rotation = _job.TargetRotation;
			_agent.destination = _navTargetGizmo.transform.position;
		}

		public bool HasJob()
		{
			return (_job != null);
		}

		public float GetDistanceToTarget()
		{
			if (_job != null)
			{
				return _job.DistanceToTarget(transform);
			}

			// -1 signals that there is no job, since a real distance is never negative.
			return -1.0f;
		}

		public static string Vector3ToString(Vector3 v)
		{
			return "[X:" + Math.Round((double)v.x, 5)
			+ " Y:" + Math.Round((double)v.y, 5) + " Z:" + Math.Round((double)v.z, 5) + "]";
		}
		
		internal void SetNavLayerMask(int mask)
		{
			_agent.walkableMask = mask;
		}
		
		internal int GetNavLayerMask()
		{
			return _agent.walkableMask;
			
		}
	}
}
