/*
 * Moves and animates a character by choosing one motion driver per frame and handing it to a
 * wrapper, built by the overridable CreateMecaWrapper, that turns its requests into animator
 * motion. Update gives priority to a playing queued animation, then manual steering, then path
 * steering, then target matching, and otherwise falls back to the animation queue. The public move
 * methods abort the competing drivers before starting their own, and they clear queued animations
 * unless one is already playing. After the driver runs, the position is pulled toward the navmesh
 * point nearest the path's ahead position at a capped rate, and the rotation may be forced
 * upright. Start must run before Update or any move call, because it creates the wrapper and all
 * drivers.
 */
using System;
using System.Linq;
using GalsaNia.UnityPlugins.Game.SceneObjects.Pathing;
using UnityEngine;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using CameraManager = GalsaNia.UnityPlugins.Game.ApplicationComponents.CameraManager;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	//! Controls the movement of and animations on character avatars
	public class AvatarController : CharacterBehaviour, IAvatarController, ISpeachBehaviour, IApplicationComponentBehaviour<CameraManager>
	{   
		/// <summary>
		/// Multiplies the length of the animator's per-frame displacement in ConstrainPathY, so the
		/// vertical correction can be at most half of the step the animation made this frame.
		/// </summary>
		protected const float CONSTRAIN_YDIST_PER_SECOND = 0.5f;
		/// <summary>
		/// At 50 fps this allows 2 * 0.02 = 0.04 units of correction per frame in ConstrainPathY.
		/// </summary>
		protected const float CONSTRAIN_DISTANCE_PER_SECOND = 2; 
		/// <summary>
		/// Used for correction during and after manual moves; at 50 fps, 5 * 0.02 = 0.1 units per
		/// frame.
		/// </summary>
		protected const float CONSTRAIN_DISTANCE_PER_SECOND_MANUAL_MOVE = 5; 
		private CameraManager _cameraManager;
		public ISpeachProvider Speaker;
		private IMecaWrapper _mecaWrapper;
		private Animator _animator;
		/// <summary>
		/// Becomes true while manual steering runs and stays true until the motion state is Idle,
		/// so the navmesh correction continues after input stops.
		/// </summary>
		private bool _constrainMM;
		/// <summary>
		/// Makes OnTargetMatching fire once per target-matching phase; a frame of path steering
		/// resets it.
		/// </summary>
		private bool _stepEventSend;
		protected AnimationPlayback _animationDriver;
		protected TargetMatching _tgtMatching;
		protected ManualSteering _manualSteering;
		protected PathSteering _pathSteering;
		/// <summary>
		/// Stored for callers of GetTurnThreshold; nothing in this class reads it.
		/// </summary>
		public float TurnThreshold = 60;
		public float SteerRatio = 1.0f;
		/// <summary>
		/// SteerRatio, StepRatio and StopDistance are pushed on every Update only when above zero,
		/// so -1 leaves the wrapper's or driver's own values in place.
		/// </summary>
		public float StepRatio = -1.0f;
		public float StopDistance = -1;
		public bool ForcePathY = true;
		public bool ForceUpright = true;
		/// <summary>
		/// Invoked with an object array holding the sender, the position error and the rotation
		/// angle error.
		/// </summary>
		public EventUtil<MotionErrorEventHandler> OnTargetMatching = new EventUtil<MotionErrorEventHandler>();
		public delegate void MotionErrorEventHandler( AvatarController sender, Vector3 posError, float rotError );


		#region Unity MonoBehaviour proxies
		/// <summary>
		/// Each driver receives this controller. Subclasses call base.Start first and then adjust
		/// the drivers, as BirdController does.
		/// </summary>
		public virtual void Start()
		{
			_mecaWrapper = CreateMecaWrapper();
			_animationDriver = new AnimationPlayback( this );
			_manualSteering = new ManualSteering( this );
			_pathSteering = new PathSteering( this );
			_tgtMatching = new TargetMatching( this );
		}

		public void OnDestroy()
		{
			if(_mecaWrapper != null)
				_mecaWrapper.Destroy();
			_mecaWrapper = null;
			_animationDriver = null;
			_manualSteering = null;
			_pathSteering = null;
			_tgtMatching = null;
		}
		#endregion

		#region Unity Component

		public void SetComponent(CameraManager component)
		{
			_cameraManager = component;
		}
		#endregion
		#region ISpeachBehaviour implementation

		public void SetSpeechProvider(ISpeachProvider provider)
		{
			Speaker = provider;
		}

        public void SetEnabled(bool value)
        {
            this.enabled = value;
        }

		#endregion

		public virtual IMecaWrapper CreateMecaWrapper()
		{
			return new MecanimWrapper();
		}

		/// <summary>
		/// A clip that is already playing is kept, so the player can take over without cutting the
		/// animation.
		/// </summary>
		public void MovePlayerDriven( IControllerAxisProvider axis, ApplicationActionCompleteCallback callback = null)
		{
			_pathSteering.Abort();
			_tgtMatching.Clear();
			if(_mecaWrapper.MotionState != MotionState.PlayAnimation)
				_animationDriver.Clear();
			_manualSteering.Start( axis, callback );
		}

		public void MoveOnPath( Path path, float posTolerance, ApplicationActionCompleteCallback callback = null )
		{
			// When the path is already within tolerance nothing moves and the callback reports
			// Success at once.
			if( !_pathSteering.IsPathWithinSkipTolerance( path, posTolerance ) )
			{
				_manualSteering.Abort();
				_tgtMatching.Clear();
				if( _mecaWrapper.MotionState != MotionState.PlayAnimation )
					_animationDriver.Clear();
				_pathSteering.Start( path, callback );
				// The stop distance is applied after Start, using the caller's position tolerance.
				_pathSteering.SetStopDistance(posTolerance, false);
			}
			else
			{
				_pathSteering.IsPathWithinSkipTolerance( path, posTolerance );
				if( callback != null )
					callback.Invoke( ApplicationActionResult.Success );
			}
		}

		public void MoveOnPathForceMotion( Path path )
		{
			_manualSteering.Abort();
			_tgtMatching.Clear();
            if (_mecaWrapper.MotionState != MotionState.PlayAnimation)
                _animationDriver.Clear();
            _pathSteering.Start(path, null);
            // Unlike MoveOnPath there is no tolerance check or callback, and the stop distance is
            // 0 with the second argument true.
            _pathSteering.SetStopDistance(0, true);
		}

		public void SetTargetRotation( Quaternion targetRotation, float tolerance = 0 )
		{
			// The rotation goes both to path steering and to target matching, so it applies at the
			// end of a path as well as during matching.
			_pathSteering.SetTargetRotation(targetRotation);
			_tgtMatching.SetRotation( targetRotation );
			_tgtMatching.SetRotationTolerance( tolerance );
		}

		public void SetTargetPosition( Vector3 targetPosition )
		{
			_tgtMatching.SetPosition( targetPosition );
		}

		public void SetTargetOrientation( Vector3 targetPosition, float tolerance = 0 )
		{
			_tgtMatching.SetOrientationTarget( targetPosition );
			_tgtMatching.SetRotationTolerance( tolerance );
		}

		public virtual void Update()
		{
			// The Animator is fetched on the first Update rather than in Start, and the wrapper
			// gets the same reference.
			if (_animator == null)
			{
				_animator = GetComponent<Animator>();
				_mecaWrapper.Animator = _animator;
			}

			if (_animationDriver != null)
			{
				_animationDriver.Speaker = Speaker;
			}
			if (StopDistance > 0 && _pathSteering != null)
			    _pathSteering.StopDistance = StopDistance;
			if (SteerRatio > 0)
				_mecaWrapper.SteerRatio = SteerRatio;
			if (StepRatio > 0)
				_mecaWrapper.StepRatio = StepRatio;
			// A playing animation wins only while path steering supplies no clip of its own;
			// otherwise the steering branches below run.
			if( _mecaWrapper.MotionState == MotionState.PlayAnimation && _pathSteering.CurrentClip == null)
			{
				_mecaWrapper.Update(_animationDriver);
			}
			else if( _manualSteering.IsRequested )
			{
				_manualSteering.Update();
				_mecaWrapper.Update( _manualSteering );
				// Speed it up a bit so we get roughly to the accurate position ahead.
				_constrainMM = true;
			}
			else if( _pathSteering.IsRequested )
			{
				_pathSteering.Update();
				_mecaWrapper.Update( _pathSteering );
				ConstrainPathY();
				// Resetting these means the next matching phase reports its error again and the
				// manual-move correction ends.
				_stepEventSend = false;
				_constrainMM = false;
			}
			else if( _tgtMatching.IsRequested )
			{
				if( !_stepEventSend )
				{
					_stepEventSend = true;
					OnTargetMatching.Invoke( new object[] { this, _tgtMatching.DeltaPos, _tgtMatching.DeltaRotationAngle } );
				}
				_tgtMatching.Update();
				_mecaWrapper.Update( _tgtMatching );
			}
			else
			{
				_mecaWrapper.Update( _animationDriver );
				// Vertical correction runs only when no manual correction is pending, the avatar
				// is moving, and nothing is queued.
				if( (!_constrainMM) &&
				   (GetMotionState() != MotionState.Idle) &&
				   (!_animationDriver.IsAnimationRequested()) )
				{   // no special animation, normal idle
					ConstrainPathY();
				}
			}
			if( _constrainMM )
			{
				// x and z always follow the navmesh here, and y only when ForcePathY is set; the
				// flag clears once the wrapper reports Idle.
				float constrainDistance = CONSTRAIN_DISTANCE_PER_SECOND_MANUAL_MOVE * Time.deltaTime;
				ConstrainToNavmesh( true, ForcePathY, true, constrainDistance );
				if( GetMotionState() == MotionState.Idle )
					_constrainMM = false;
			}
			if( ForceUpright )
				ConstrainUpright();
		}

		#region Helper
		private void ConstrainPathY()
		{
			// We take a smaller value of the animator derived displacement and a fixed walkspeed assumption.
			float constrainDistance = CONSTRAIN_DISTANCE_PER_SECOND * Time.deltaTime;
			// Example: with deltaTime 0.02 the cap is 0.04; an animator step of 0.03 gives 0.5 *
			// 0.03 = 0.015; the smaller value, 0.015, is used.
			float constrainDisplacement = Math.Min( constrainDistance, CONSTRAIN_YDIST_PER_SECOND * _animator.deltaPosition.magnitude );
			// Only the y axis moves, and only when ForcePathY is set; x and z stay as the
			// animation left them.
			ConstrainToNavmesh( false, ForcePathY, false, constrainDisplacement );
		}

		private void ConstrainUpright()
		{
			Vector3 angles = transform.rotation.eulerAngles;
			// Pitch and roll are dropped and yaw is kept.
			if( angles.x != 0 || angles.z != 0 )
			{
				transform.rotation = Quaternion.Euler( 0, angles.y, 0 );
			}
		}

		public Vector3 GetCameraOrientation()
		{
			// The camera manager comes from SetComponent. A missing camera logs a warning and
			// falls back to world forward.
			var referenceCam = _cameraManager.CurrentCamera.Camera;
			if (referenceCam != null)
				return referenceCam.transform.rotation * Vector3.forward;
			else
			{
				Debug.LogWarning("Reference Cam missing!");
				return Vector3.forward;
			}
		}

		public Vector3 GetAvatarOrientation()
		{
			return transform.rotation * Vector3.forward;
		}
		#endregion

		public MotionState GetMotionState()
		{
			return _mecaWrapper.MotionState;
		}

		public float GetAvatarAngleViewSpace()
		{
			Vector3 avatarDir = GetAvatarOrientation();
			avatarDir.y = 0;
			avatarDir.Normalize();
			Vector3 cameraDir = GetCameraOrientation();
			cameraDir.y = 0;
			cameraDir.Normalize();
			// Atan2(z, x) gives each heading in the ground plane. The difference is in radians and
			// is not wrapped, so it lies within (-2π, 2π). Example: a camera facing +z (π/2) and
			// an avatar facing +x (0) give π/2.
			return (float)(Math.Atan2( cameraDir.z, cameraDir.x) - Math.Atan2 (avatarDir.z, avatarDir.x));
		}

		public Vector3 GetPosition()
		{
			return gameObject.transform.position;
		}

		public Quaternion GetRotation()
		{
			return gameObject.transform.rotation;
		}

		public Vector3 GetForwardDir()
		{
			return gameObject.transform.forward;
		}

		public void StopMove()
		{
			// Manual steering and queued animations are left running.
			if( _pathSteering.IsRequested )
				_pathSteering.Abort();
			if( _tgtMatching.IsRequested )
				_tgtMatching.Clear();
		}
		#region IMonoBehaviour implementation

		public void Reset()
		{            
		}

		#endregion

		#region IAvatarController implementation

		public bool IsMobile
		{
			get { return true; }
		}

		public bool IsIdle
		{
            // Idle only when no driver, including the animation queue, has a pending request; the
            // wrapper's motion state is not consulted.
            get { return !_manualSteering.IsRequested && !_pathSteering.IsRequested && !_tgtMatching.IsRequested && !_animationDriver.IsAnimationRequested(); }
		}

		public bool IsWalking
		{
			get { return _manualSteering.IsRequested || _pathSteering.IsRequested; }
		}

		public float GetDistanceToTarget()
		{
			return _pathSteering.GetDistanceToGoal();
		}

		internal Vector3 GetAheadPosition( float aheadDistance )
		{
			return _pathSteering.GetPathPosition( aheadDistance );
		}

		public float GetTurnThreshold()
		{
			return TurnThreshold;
		}

		internal void PlayAnimation( AnimationClip clip, AnimationReference reference = null )
		{
			_animationDriver.Queue( clip, reference );
		}

		internal void CrossfadeAnimation( AnimationClip clip, float fadeLength, AnimationReference reference )
		{
			_animationDriver.Queue( clip, reference, fadeLength );
		}

		public float GetAnimationNormalizedTime( AnimationClip clip = null)
		{
			// A null clip asks for the active state's time instead of a specific clip's.
			if (clip != null)
			{
				return _mecaWrapper.GetNormalizedTime(clip);
			}
			else
			{
				return _mecaWrapper.GetCurrentActiveStateNormalizedTime();
			}
		}

		public float GetAnimationTime(AnimationClip clip)
		{
			return _mecaWrapper.GetTime(clip);
		}
		
		internal void SpecialAnimationDone()
		{
			// Drops every queued request, including the one now playing.
			_animationDriver.Clear();
		}

		public void SetPosture(string posture)
		{
			_mecaWrapper.SetPosture(posture);
		}
		#endregion
		/// <summary>
		/// Samples the navmesh within 500 units of the path position at distance 0, using the
		/// owner's layer mask; with no hit the position is unchanged. Selected axes take the mesh
		/// coordinate and the others keep the current one, and MoveTowards limits the step.
		/// Example: at (0, 1, 0) with mesh point (0, 0.9, 0), y only and delta 0.04, the result is
		/// (0, 0.96, 0).
		/// </summary>
		private void ConstrainToNavmesh( bool xAxis, bool yAxis, bool zAxis, float deltaDistance )
		{
			if( !xAxis && !yAxis && !zAxis )
				return;
			Vector3 aheadPos = GetAheadPosition( 0 );
			NavMeshHit navHit;
			if( NavMesh.SamplePosition( aheadPos, out navHit, 500, Owner.GetNavLayerMask() ) )
			{
				var meshPosition = navHit.position;
				var objPosition = transform.position;

				var targetPosition = new Vector3( ( xAxis ? meshPosition.x : objPosition.x ),
												 ( yAxis ? meshPosition.y : objPosition.y ),
												 ( zAxis ? meshPosition.z : objPosition.z ) );

				Vector3 newPosition = Vector3.MoveTowards( objPosition, targetPosition, deltaDistance );
				transform.position = newPosition;
			}
		}

		private void OnDrawGizmos()
		{
			Vector3? matchPos;
			Quaternion? matchRot;
			// White is the line to the match position; the black lines show the step along forward
			// and then the strafe along forward turned 90° about up.
			if( _tgtMatching != null && _tgtMatching.IsMatchRequired( out matchPos, out matchRot ) )
			{
				if( matchPos != null )
				{
					Gizmos.color = Color.white;
					Vector3 cPos = GetPosition();
					Gizmos.DrawLine( cPos, matchPos.Value );

					Gizmos.color = Color.black;
					Vector3 step = cPos +
						GetForwardDir() * _tgtMatching.Step;
					Vector3 strafe = step +
						Quaternion.AngleAxis( 90, Vector3.up ) * GetForwardDir() * _tgtMatching.Strafe;
					Gizmos.DrawLine( cPos, step );
					Gizmos.DrawLine( step, strafe );
				}
			}

			if( _pathSteering != null && _pathSteering.Path != null )
			{
				var cached = _pathSteering.Path.Nodes;
				var count = cached.Count;

				// With fewer than two nodes the method returns here, which also skips the
				// ahead-position marker below.
				if (count < 2)
					return;

				var prev = cached.First();

				for (int i = 1; i < count; i++)
				{
					var node = cached[i];

					if (node is WalkNode)
					{
						// draw Target lines
						Gizmos.color = Color.yellow;
						Gizmos.DrawLine(prev.TargetPosition, node.TargetPosition);
					}
					else if (node is TeleportNode)
					{
						var tel = node as TeleportNode;
						Gizmos.color = Color.magenta;
						Gizmos.DrawLine(prev.TargetPosition, tel.FromPosition);

						//red indicates teleport
						Gizmos.color = Color.red;
						Gizmos.DrawLine(tel.FromPosition, tel.ToPosition);
					}
					else if (node is AnimationNode)
					{
						var anim = node as AnimationNode;
						Gizmos.color = Color.magenta;
						Gizmos.DrawLine(prev.TargetPosition, anim.AnimoPosition);

						Gizmos.color = Color.green;
						Gizmos.DrawLine( anim.AnimoPosition, anim.TargetPosition );
					}

					prev = node;
				}

                // The red line and sphere mark the same navmesh point that ConstrainToNavmesh
                // pulls toward.
                Vector3 aheadPos = GetAheadPosition( 0 );

				NavMeshHit navHit;

				if (NavMesh.SamplePosition(aheadPos, out navHit, 500, Owner.GetNavLayerMask()))
				{
					Gizmos.color = Color.red;

					var meshPosition = navHit.position;

					Gizmos.DrawLine(aheadPos, meshPosition);
					Gizmos.DrawWireSphere( meshPosition, 0.1f );
				}

			}
		}

	}
}
