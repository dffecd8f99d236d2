/*
 * Side-view avatar that moves only along x and faces right or left by mirroring its local scale.
 * The move methods set a target x, a tolerance and a callback, then switch the state to Walk.
 * Update steps toward that target at movementSpeed units per second. On arrival it switches to
 * Idle, turns any pending target rotation into a facing, and reports Success. While idle it plays
 * "Talk" when the speech provider is talking above minSpeechLevel and "Idle" otherwise.
 */
using System.Linq;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.SceneObjects.Pathing;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character._2d
{
    public partial class AvatarController2d : MonoBehaviour, IAvatarController, ISpeachBehaviour
    {
        public float movementSpeed = 0.8f;
        public bool adjustSpeechSpeed = true;
        public float minSpeechLevel = 0.025f;
				
		private const float MOVEMENT_SPEED = 1.6f;
		private MotionState _currentState;
        private ApplicationActionCompleteCallback _moveTargetCallback;
        private ISpeachProvider _speechProvider;
        private Animator _animator;
		/// <summary>
		/// Update reads .Value while walking, so every path into Walk sets this first; it is set
		/// back to null on arrival.
		/// </summary>
		private Vector3? _targetPosition;
		private Quaternion? _targetRotation;
		private float _targetTolerance;
		/// <summary>
		/// True means facing left (-x); Update applies it as a scale of -1 on x each frame.
		/// </summary>
		private bool _fliped;
		/// <summary>
		/// These bounds are enforced only on player-driven moves, through Clamp.
		/// </summary>
		public float minX;
		public float maxX;

        public bool IsMobile
        {
            get { return true; }
        }

        public bool IsIdle
        {
            get { return _currentState == MotionState.Idle; }
        }

        public bool IsWalking
        {
            get { return _currentState == MotionState.Walk; }
        }

        public void SetSpeechProvider(ISpeachProvider provider)
        {
            _speechProvider = provider;
        }

        public void SetEnabled(bool value)
        {
            enabled = value;
        }

        #region MonoBehaviour
		public void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		public void Reset()
		{ }
        #endregion

        #region Implementation of IAvatarController

        public void StopMove()
        {
			
        }

        public float GetDistanceToTarget()
        {
			if(_targetPosition != null)
				return Mathf.Abs(transform.position.x - _targetPosition.Value.x);

			return 0;
        }

        public float GetAvatarAngleViewSpace()
        {
			// A sprite faces the viewer's right or left only: 0 or pi radians.
			return _fliped ? Mathf.PI : 0;
        }

        public float GetAnimationNormalizedTime(AnimationClip clip = null)
        {
			return _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        }

        public void MoveOnPathForceMotion(Path path)
        {
			MoveOnPath(path, 0);
        }

        public Vector3 GetPosition()
        {
			return transform.position;
        }

        public Quaternion GetRotation()
        {
			return transform.rotation;
        }

        public Vector3 GetForwardDir()
        {
			return _fliped ? Vector3.left : Vector3.right;
        }

        public float GetTurnThreshold()
        {
            return 0;
        }

        public void MoveOnPath(Path path, float posTolerance, ApplicationActionCompleteCallback callback = null)
        {
			// Only the last node matters; intermediate nodes, teleports and animation nodes are
			// not followed.
			_targetPosition = path.Nodes.Last().TargetPosition;
			_targetTolerance = posTolerance;
			_moveTargetCallback = callback;

			// A target at exactly the current x counts as left-facing.
			if( _targetPosition.Value.x > transform.position.x )
				_fliped = false;
			else
				_fliped = true;

        	_currentState = MotionState.Walk;
        }

        public void SetTargetRotation(Quaternion rot, float tolerance = 0)
        {
            // The tolerance is ignored; the rotation is applied only when a walk arrives in
            // Update.
            _targetRotation = rot;
        }

        public void SetTargetPosition(Vector3 pos)
        {
			// Does not change state, so the avatar moves toward this position only once the state
			// is Walk.
			_targetPosition = pos;
        }  

        public void SetTargetOrientation(Vector3 targetPosition, float tolerance = 0)
        {
			if( targetPosition.x > transform.position.x )
				_fliped = false;
			else
				_fliped = true;
        }

        public void MovePlayerDriven(IControllerAxisProvider axis, ApplicationActionCompleteCallback callback = null)
        {
			// 0.3 is the stick dead zone. Each call moves the target 0.1 units, so calls must keep
			// coming for the walk to continue. Example: at x 2.0 with maxX 2.05, the target
			// becomes 2.05.
			if( axis.QueryLeftStick().X > 0.3 )
			{
				// move right.
				_targetPosition = Clamp(new Vector3(transform.position.x + 0.1f, transform.position.y, transform.position.z));
				_targetTolerance = 0;
				_currentState = MotionState.Walk;
				_fliped = false;
				_moveTargetCallback = callback;
			}
			else if( axis.QueryLeftStick().X < -0.3 )
			{
				_targetPosition = Clamp(new Vector3(transform.position.x - 0.1f, transform.position.y, transform.position.z));
				_targetTolerance = 0;
				_currentState = MotionState.Walk;
				_fliped = true;
				_moveTargetCallback = callback;
			}
			else
			{
				// Inside the dead zone the state is left as it was and only the callback hears
				// Failed.
				if(callback != null )
					callback.Invoke( ApplicationActionResult.Failed );
			}
        }

		private Vector3 Clamp( Vector3 pos )
		{
			return new Vector3( Mathf.Clamp( pos.x, minX, maxX ), pos.y, pos.z );
		}

		public void SetPosture(string posture)
		{
			// Toggles the bool parameter named by posture instead of setting it to a fixed value.
			bool currentState = _animator.GetBool(posture);
			_animator.SetBool( posture, !currentState );
		}

        #endregion

        #region Implementation of IEntityController

        public MotionState GetMotionState()
        {
            return MotionState.Idle;
        }

        #endregion

        public void Update()
        {
			if( _fliped )
				transform.localScale = new Vector3(-1,1,1);
			else
				transform.localScale = new Vector3(1,1,1);

			if( _currentState == MotionState.Walk )
			{
				// Example: at x 0, target 1, speed 0.8 and deltaTime 0.5, the avatar moves to 0.4
				// this frame.
				if(Mathf.Abs(transform.position.x - _targetPosition.Value.x) > _targetTolerance )
				{
					transform.position = new Vector3( Mathf.MoveTowards( transform.position.x, _targetPosition.Value.x, movementSpeed * Time.deltaTime ), transform.position.y, transform.position.z );
					_animator.Play("Walk", 0);
					_animator.speed = 1;
				}
				else
				{
					_currentState = MotionState.Idle;
					_targetPosition = null;

					if( _targetRotation != null )
					{
						// The facing follows the sign of the rotated right vector's x; a negative
						// value faces left.
						if( (_targetRotation.Value * Vector3.right).x < 0 )
						{
							_fliped = true;
						}
						else
						{
							_fliped = false;
						}
						_targetRotation = null;
					}

					// The callback is kept after it fires, so a later walk that sets no new one
					// would report to it again.
					if( _moveTargetCallback != null )
						_moveTargetCallback.Invoke(ApplicationActionResult.Success);
				}
			}
			else if(_currentState == MotionState.Idle)
			{
                if (_speechProvider != null && _speechProvider.IsTalking && _speechProvider.GetCurrentAudioLevel() > minSpeechLevel) {
					var stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
					if(!stateInfo.IsName("Talk"))
						_animator.Play("Talk");

                    if (adjustSpeechSpeed)
                        _animator.speed = _speechProvider.GetCurrentAudioLevel()*15f;
				}
				else
				{
					// Play is called only when the state is not already "Idle", so a running loop
					// is not restarted.
					bool playing = _animator.GetCurrentAnimatorStateInfo(0).IsName("Idle");
					if(!playing)
						_animator.Play("Idle");

					// return animation to regular speed after speech
					_animator.speed = 1;
				}
			} 
        }
        

    }
}
