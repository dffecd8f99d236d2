using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Motion
{
	using GalsaNia.UnityPlugins.Game.ApplicationComponents;
	/// <summary>
	/// DO NOT USE IN BOUT2
	/// </summary>
	[System.Obsolete("DEPRECATED - DO NOT USE IN BOUT2")]
	[RequireComponent(typeof(Animator))]
	public class JoypadMotionController : MotionController, IApplicationComponentBehaviour<CameraManager>
	{
		//Camera Manager provides the appropriate Camera instance we need references to
		private CameraManager _cameraManager;
		
		private const float PROBE_START_SPEED = 6.5f;
		
		/// <summary>
		/// The facade to use.
		/// </summary>
		private MecanimFacade _meca = new MecanimFacade();

		private FacialExpressionController _facial;

		public float TurnAroundThreshold = 0.8f;
		public float MoveUndersteerGradient = 0.5f;
		public float MoveDirDamping = 0.2f;
		public float SpeedDamping = 0.2f;
		public float MinAheadDistance = 0.4f;
		public float MaxAheadDistance = 0.6f;
		public float StopDistance = 0.4f;
		public float FocusAnglePerSecond = 180;
		public bool ForceStrictIdleCheck = true;

		/// <summary>
		/// If enabled, MecanimFacade tries to match position and rotation properly.
		/// </summary>
		public bool ForcePreciseMatch = true;



		/// <summary>
		/// Gets or sets the probe speed.
		/// </summary>
		/// <value>The probe speed.</value>
		public float ProbeSpeed = 10;

		private enum ProbeState
		{
			Starting,
			Moving,
			Finished
		}
		
		//! The probe that will stand in as a target
		public GameObject NavProbe;
		
		public bool Speaking;
		

		#region Setting/Retrieving Properties

		private Vector3 _focusTargetCurrent = Vector3.zero;

		public MecanimFacade Meca {
			get {
				return _meca;
			}
		}
		
		/// <summary>
		/// Gets or sets the gesture.
		/// </summary>
		/// <value>The gesture.</value>
		public MecanimFacade.Gestures Gesture;

		/// <summary>
		/// Gets or sets the posture.
		/// </summary>
		/// <value>The posture.</value>
		public MecanimFacade.Postures Posture;

		/// <summary>
		/// Gets a value indicating whether actor is idle.
		/// </summary>
		/// <value>The is idle.</value>
		public override bool IsIdle {
			get {
				// The strict check is on by default; the relaxed one lets jobs end earlier.
				if (!ForceStrictIdleCheck) {
					return _meca.IsIdle;
				} else {
					return _meca.IsIdleStrict;
				}
			}
		}

		//! Stops motion immediately
		public override void Stop()
		{
			base.Stop();
			ClearMeca();
		}
		
		private void ClearMeca()
		{
			if (_meca != null) _meca.Reset();
		}

		/// <summary>
		/// Starts work.
		/// </summary>
		public override void Start()
		{
			base.Start();
		
			// Replaces the agent found by the base Start, so the base class drives the probe's
			// agent and moves the probe, not this body.
			_agent = NavProbe.GetComponent<NavMeshAgent>();
			if (!_agent) Debug.LogError("No valid NavProbe found!");

			_meca.Animator = GetComponent<Animator>();
			_facial = GetComponent<FacialExpressionController>();
		}
		
		/// <summary>
		/// Sets a specific <c>CameraManager</c>.
		/// </summary>
		/// <param name="camMgr"><c>CameraManager</c> that is used by this component. </param>
		/// 
		public void SetComponent(CameraManager camMgr)
		{
			_cameraManager = camMgr;
		}

		/// <summary>
		/// Gets the angle between camera and avatar.
		/// </summary>
		/// <returns>The cam to avatar angle.</returns>
		public float GetCamToAvatarAngleRad()
		{
			Camera refCam = null;

			if (_cameraManager != null && _cameraManager.CurrentCamera != null) {
				refCam = _cameraManager.CurrentCamera.Camera;
			} else {
				refCam = Camera.main;
			}
			
			
			if (refCam == null) {
				Debug.LogWarning("Reference Cam missing!");
				return 0.0f;
				}
			
			var camDir = refCam.transform.rotation * Vector3.forward;
			Vector2 camDir2 = new Vector2(camDir.x, camDir.z);
			// Only the ground-plane heading counts; camera pitch is ignored.
			camDir2.Normalize();
			
			var avatarDir = transform.rotation * Vector3.forward;
			Vector2 avatarDir2 = new Vector2(avatarDir.x, avatarDir.z);
			avatarDir2.Normalize();
			
			// compute angle between vectors
			float angle = (float)(System.Math.Atan2(camDir2.y, camDir2.x) - System.Math.Atan2(avatarDir2.y, avatarDir2.x));
			
			return angle;
		}

		#endregion

		#region MecaStuff

		public override void SetPosture(string posture)
		{
			Debug.Log("Setting Posture to " + posture);
			// Names are matched case-sensitively; an unknown name falls back to Default rather
			// than throwing.
			bool postureSuccess = System.Enum.IsDefined(typeof(MecanimFacade.Postures), posture);
			if (postureSuccess) {
				Posture = (MecanimFacade.Postures)System.Enum.Parse(typeof(MecanimFacade.Postures), posture);
			} else {
				Posture = MecanimFacade.Postures.Default;
			}
			Debug.Log("Posture is " + Posture);
		}

		public void Update()
		{
			// Inspector values are pushed into the facade first so that this frame's job or input
			// logic and the final facade update use them.
			UpdateProperties();

			// Control Mecanim
			if (HasJob())
			{
				UpdateJob();
			}
			// Control Mecanim with direct input
			else if (HasDirectInput())
			{
				UpdateDirectInput();
			}
			
			UpdateFocusTarget();

			_meca.Update();
		}

		private void UpdateFocusTarget()
		{
			if (IsFocusRequired()) {

				// setup focus as soon as possible
				if (_meca.FocusWeight == 0) {
					_focusTargetCurrent = GetFocusPosition();
				} else {
					// adjust focus target if new focus differs from old focus
					if (_focusTargetCurrent != GetFocusPosition()) {
						Vector3 newFocusTarget = GetFocusPosition();
						Vector3 oldMovePos = (_focusTargetCurrent - transform.position);
						Vector3 newMovePos = (newFocusTarget - transform.position);
						float deltaAngle = Vector3.Angle(oldMovePos, newMovePos);
						// Limits turning of the look point to FocusAnglePerSecond; e.g. 180°/s at
						// 0.02 s per frame toward a 90° change gives a factor of 0.04. A zero
						// angle divides to infinity and clamps to 1, snapping.
						float lerpFactor = Mathf.Clamp01(FocusAnglePerSecond * Time.deltaTime / deltaAngle);
						_focusTargetCurrent = Vector3.Lerp(_focusTargetCurrent, newFocusTarget, lerpFactor);
					}
				}

				_meca.SetFocusTarget(_focusTargetCurrent);
			} else {
				_meca.ClearFocusTarget();
			}
		}
		
		private void UpdateProperties()
		{
			_meca.Gesture = Gesture;
			_meca.Posture = Posture;

			_meca.MoveDirDamping = MoveDirDamping;
			_meca.SpeedDamping = SpeedDamping;
			_meca.TurnAroundThreshold = TurnAroundThreshold;
			_meca.MoveUndersteerGradient = MoveUndersteerGradient;

			_meca.ForcePreciseMatch = ForcePreciseMatch;
			
			// Keep updated with our FacialExpressionController
			if (_facial != null) {
				Speaking = _facial.IsTalking;
			}
			
			_meca.Speaking = Speaking;
		}

		private void UpdateDirectInput()
		{
			if (_directInput.command == DirectMotion.InputCommand.Evaluate)
			{
				// While evaluation reports still active, the idle check below is skipped and the
				// direct input stays open.
				if (_directInput.Evaluate())
				{
					// speed still above deadzone, don't update whilst weak stopping?
					return;
				}
			}
			else if (_directInput.command == DirectMotion.InputCommand.Turn)
			{
				// Each turn command is applied once; later frames only wait for idle.
				if (!_directInput.isCommandHandled)
				{
					// process command
					float cmdAngle = Mathf.Atan2(_directInput.commandVector.x, _directInput.commandVector.y);
					_meca.StandTurnAngle = cmdAngle - GetCamToAvatarAngleRad();
					
					// mark command as handled
					_directInput.isCommandHandled = true;
				}
			}
			else if (_directInput.command == DirectMotion.InputCommand.Move)
			{
				float angle;
				Vector2 controlVector = _directInput.Vector;
				if (controlVector.magnitude > 0)
				{
					angle = Mathf.Atan2(_directInput.Vector.x, _directInput.Vector.y);
					_meca.Speed = _directInput.Vector.magnitude;
					_meca.WalkAngle = angle - GetCamToAvatarAngleRad();
				}
				else
				{
					// A hard stop
					ClearMeca();
				}
			}

			// complete manual control
			if (_meca.IsIdle)
			{
				DirectInputDone();
			}
		}
		
		
		private void UpdateJob()
		{
			// Mecanim bug or not, we can't apply smooth stops with a diminishing input.
			// Let's use the distance between agent's destination and our probe to calc
			// difference in distances and achive the smooth-stop-by-slowdown effect.
			if (_initialDistanceToTarget <= MinAheadDistance)
			{
				FinalizeJobByStandTurn();
				return;
			}
			

			if (_initialDistanceToTarget <= _job.TargetPositionTolerance)
			{
				FinalizeJobByStandTurn();
				return;
			}

			// While the probe is still starting, no walk angle or speed is sent.
			ProbeState state = UpdateNavProbe();
			switch (state)
			{
				case ProbeState.Starting:
					// let the probe get ahead first
					return;
				case ProbeState.Moving:
				case ProbeState.Finished:
					break;
			}
			
			// We'll approach our target until inside the job's tolerance
			float distanceToJobTarget = _agent.remainingDistance + GetDistanceToNavProbe();
			if (distanceToJobTarget <= StopDistance || _job.IsWithinTolerance(transform))
			{
				FinalizeJob();
				return;
			}
			
			const float remainingDistderivateVelocity = 0.1f;
			// Speed ramps from 1 down to 0.1 over the last StopDistance; e.g. with StopDistance
			// 0.4 and 0.6 left, (0.6-0.4)/0.4 = 0.5.
			float velocitySlowDownFactor = Mathf.Clamp((distanceToJobTarget - StopDistance) / StopDistance, remainingDistderivateVelocity, 1.0f);
			
			_meca.WalkAngle = GetAngleToNavProbe();
			_meca.Speed = velocitySlowDownFactor;
		}
		
		private void FinalizeJobByStandTurn()
		{
			float angle = _job.HasTargetRotation ? GetAngleToTargetRotation() : GetAngleToJobTarget();
			bool withinTolerance = _job.IsWithinTolerance(transform);
			
			if (_meca.IsIdle)
			{
				if (!withinTolerance)
				{
					_meca.StandTurnAngle = angle;
				}
				else
				{
					JobDone();
				}
			}
			
			// please be aware this flag can be 'false' whilst still standing turning!
			if (_meca.IsStandTurning && _job.IsMatchRequired)
			{
				_meca.MatchTarget(_job.TargetPosition, _job.TargetRotation, _job.MatchMask);
			}
		}
		
		private void FinalizeJob()
		{
			_meca.Speed = 0;
			// Heading is only steered toward the target rotation until the stop animation starts.
			if (_job.HasTargetRotation && !_meca.IsStopping)
			{
				_meca.WalkAngle = GetAngleToTargetRotation();
			}
			
			if (_meca.IsStopping && _job.IsMatchRequired)
			{
				_meca.MatchTarget(_job.TargetPosition, _job.TargetRotation, _job.MatchMask);
			}
			
			if (_meca.IsIdle) JobDone();
		}

		/// <summary>
		/// Completes the current job.
		/// </summary>
		protected override void JobDone()
		{
			// check if position was reached
			if (!_job.IsPositionWithinTolerance(transform))
			{
				// target missed!
				Vector3 diff = transform.position - _job.TargetPosition;
				Debug.LogWarning("Target position was MISSED by " + Vector3ToString(diff) + ". Please correct the NavMesh to make make this movement possible!");
			}
			// check if rotation was reached
			if (!_job.IsRotationWithinTolerance(transform))
			{
				// target missed!
				float angleDiff = Quaternion.Angle(transform.rotation, _job.TargetRotation);
				Debug.LogWarning("Target rotation was MISSED by " + angleDiff + ".");
			}

			ClearMeca();
			base.JobDone();
		}

		public override void FinishJob()
		{
			base.FinishJob();

			// Simply 'lock in' at destination state
			transform.position = _agent.destination;
			transform.rotation = _job.TargetRotation;

			// Important: Clearing the MECA is sufficient due to not allowing any updates
			// beside Mecanim and NavProbe.
			// Mecanim automatically updates the body based on the current state of affairs.
			// NavProbe movement causes movement, but integration is prevented.
			ClearMeca();
			
			// Mark as done
			base.JobDone();
		}
		
		public override void DirectInputDone()
		{
			ClearMeca();
			base.DirectInputDone();
		}

		#endregion
		
		#region Calculating Navigation Probe
		private ProbeState UpdateNavProbe()
		{
			SetAgentSpeed();
			float ndist = GetDistanceToNavProbe();

			// if probe is beyond MinAheadDistance, keep on tracking it
			if (ndist > MinAheadDistance)
			{
				return ProbeState.Moving;
			}
			else if (IsAgentMoving)
			{
				// still not within min dist, let it catch up a bit
				return ProbeState.Starting;
			}

			// within probe desire not devias, use this node
			return ProbeState.Finished;
		}
		
		private void SetAgentSpeed()
		{
			float probedist = GetDistanceToNavProbe();
			float remdist = _agent.remainingDistance;
			float spd = Mathf.Max(_meca.MotionPerFrame, ProbeSpeed);
			
			if (probedist > MinAheadDistance)
			{
				// Beyond MinAheadDistance the probe slows to near 0.01 as it nears
				// MaxAheadDistance so it does not run away; past that the lerp clamps.
				spd = Mathf.Lerp(spd, 0.01f, (probedist - MinAheadDistance) / (MaxAheadDistance - MinAheadDistance));
			}
			else if (probedist <= MinAheadDistance)
			{
				// probe needs to be further away to ramp up moving speed NOT TO FEED ANGLE ERRORS!
				spd = Mathf.Lerp(PROBE_START_SPEED, spd, (MinAheadDistance - probedist) / MinAheadDistance);
			}
			
			if (float.IsNaN(spd))
			{
				// to prevent NaN injection into NavAgent!
				spd = 0.0f;
			}
			
			// Lerp clamps at 1, so speed fades only in the last unit of path; e.g. 0.25 remaining
			// gives a quarter of spd.
			_agent.speed = Mathf.Lerp(0, spd, remdist);	
		}

		#endregion

		#region Helpers

		private float GetDistanceToNavProbe()
		{
			return (transform.position - NavProbe.transform.position).magnitude;
		}
		
		private float GetAngleToTargetRotation()
		{
			return Mathf.Deg2Rad * AngleToTargetDeg(transform.rotation * Vector3.forward, _job.TargetRotation * Vector3.forward, transform.up);
		}
		
		/// <summary>
		/// Gets angle to target in Radians towards _job.Position.
		/// </summary>
		/// <returns>The angle between current relative forward and target forward.</returns>
		private float GetAngleToJobTarget()
		{
			Vector3 currentDir = (_job.TargetPosition - transform.position);
			return Mathf.Deg2Rad * AngleToTargetDeg(transform.forward, currentDir, _agent.transform.up);
		}
		
		/// <summary>
		/// Gets angle to target in Radians towards the navigation probe.
		/// </summary>
		/// <returns>The angle between current relative forward and the direction to the probe.</returns>
		private float GetAngleToNavProbe()
		{
			Vector3 currentDir = (_agent.transform.position - transform.position);
			return Mathf.Deg2Rad * AngleToTargetDeg(transform.forward, currentDir, _agent.transform.up);
		}
		
		/// <summary>
		/// Gets angle between two vectors in Degrees.
		/// </summary>
		/// <returns>The angle in Degrees.</returns>
		private float AngleToTargetDeg(Vector3 fwd, Vector3 targetDir, Vector3 upDir)
		{
			float angle = Vector3.Angle(fwd, targetDir);
			
			// compute rotation direction by creating perpendicular vector
			// to target and check with up direction. This is called signed angle
			// since if gives a direction and not only a magnitude.
			Vector3 sign = Vector3.Cross(fwd, targetDir);
			float dot = Vector3.Dot(sign, upDir);

			// Parallel or anti-parallel vectors give no turn sense, so the result is 0 even when
			// facing backwards.
			if (dot == 0.0f)
			{
				return 0;	
			}
			
			return dot > 0.0f ? angle : -angle;
		}
		#endregion
	}
}
