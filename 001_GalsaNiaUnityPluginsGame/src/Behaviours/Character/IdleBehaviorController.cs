/*
 * Chooses idle gaze and animation behaviours for a character while it stands still and no other
 * component holds its FocusController. After a scene change completes, Update advances _idleTimer.
 * Once the timer passes NextIdleThreshold, a weighted random pick, which depends on the previous
 * behaviour, selects one of: looking at an item, looking at the camera or avatar, an idle
 * animation variation, or nothing. Each action re-arms the timer through RollIdleTimer, and while
 * walking the character looks about two metres ahead on its path.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using Action=System.Action;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	[RequireComponent(typeof(FocusController))]
	[RequireComponent(typeof(AvatarController))]
	[AddComponentMenu("GalsaNia/Character/Idle")]
	public class IdleBehaviorController : CharacterBehaviour, IApplicationComponentBehaviour<CameraManager>, IApplicationComponentBehaviour<SceneManager>
	{
		private FocusController _focusCtrl;
		private AvatarController _walkCtrl;

		private SceneManager _sceneMgr;
		private CameraManager _camMgr;
		private AbstractAnimationProvider _animationProvider;
		
		private float _idleTimer;
		private string _lastRandomIdle = "";

		/// <summary>
		/// Cleared on every FocusChangedEvent, including those raised by this class's own Focus
		/// calls, so each caller sets it only after Focus returns. Focus set by any other component
		/// leaves it false, which blocks idle behaviour.
		/// </summary>
		private bool _isFocusSetByThis;
		private bool _sceneChangeComplete;

		private enum IdleBehavior
		{
			None = 0,
			LookAtItems = 1,
			PlayIdleVariation = 2,
			LookAtCamera = 3,
			LookAtAvatar = 4
		}

		private IdleBehavior _currentIdleBehavior;

		public void Awake()
		{
			_focusCtrl = gameObject.GetComponent<FocusController>();
			_focusCtrl.FocusChangedEvent += OnFocusChanged;
			
			_walkCtrl = gameObject.GetComponent<AvatarController>();
			_animationProvider = gameObject.GetComponent (typeof(AbstractAnimationProvider)) as AbstractAnimationProvider;
		}

		/// <summary>
		/// With no owner the threshold is never reached; a retired owner uses 0 and any other owner
		/// uses 4.
		/// </summary>
		public float NextIdleThreshold
		{
			get
			{
				if(Owner == null)
				{
					return float.MaxValue;
				}
				return Owner.IsRetired ? 0.0f : 4.0f;
			}
		}

		/// <summary>
		/// Puts the timer below the threshold by a random amount, so the next pick comes that many
		/// seconds later. For example, threshold 4 and a roll of 5 give -1, which reaches 4 after 5
		/// s.
		/// </summary>
		public void RollIdleTimer(float min, float max)
		{
			_idleTimer = -UnityEngine.Random.Range(min, max) + NextIdleThreshold;
		}

		public void Update()
		{
			if (!_sceneChangeComplete)
			{
				return;
			}

			if (Owner == null)
			{
				return;
			}

			if (IsIdleUnfocused())
			{
				_idleTimer += Time.deltaTime;

				// When None is picked, or LookAtCamera finds no camera, the timer is not re-armed,
				// so a new pick follows on the next frame.
				if (_idleTimer > NextIdleThreshold)
				{
					ClearFocus();
					IdleBehavior nextIdleBehavior = ChoseIdleBeavior();
					ExecuteIdleBehavior(nextIdleBehavior);
				}
			}
			else
			{
				// When not idle, the idle sequence restarts from the default weights next time.
				_idleTimer = 0.0f;
				_currentIdleBehavior = IdleBehavior.None;
				
				if (IsWalkingUnfocused())
				{
					LookAtPath();
				}
				else
				{
					ClearFocus();
				}
			}
		}

		private void ExecuteIdleBehavior(IdleBehavior idleBehavior)
		{
			switch (idleBehavior)
			{
				case IdleBehavior.LookAtItems:
					// On consecutive item looks, only items needing no turn beyond TurnThreshold
					// are considered.
					bool avoidTurning = _currentIdleBehavior == IdleBehavior.LookAtItems;
					LookAtRandomItem(avoidTurning);
					break;
				case IdleBehavior.PlayIdleVariation:
					PlayRandomIdle();
					break;
				case IdleBehavior.LookAtCamera:
					LookAtCamera();
					break;
				case IdleBehavior.LookAtAvatar:
					LookAtAvatar();
					break;
			}

			_currentIdleBehavior = idleBehavior;
		}

		/// <summary>
		/// Weights depend on the previous behaviour. After LookAtItems the odds are 30% items
		/// again, 20% camera (or avatar if retired), 30% idle variation and 20% nothing. An idle
		/// variation is never followed directly by another.
		/// </summary>
		private IdleBehavior ChoseIdleBeavior()
		{
			int rand = UnityEngine.Random.Range(0, 100);

			switch (_currentIdleBehavior)
			{
				case IdleBehavior.LookAtItems:
					if (rand < 30) return IdleBehavior.LookAtItems;
					if (rand < 50) return Owner.IsRetired ? IdleBehavior.LookAtAvatar : IdleBehavior.LookAtCamera;
					if (rand < 80) return IdleBehavior.PlayIdleVariation;
					return IdleBehavior.None;
					
				case IdleBehavior.PlayIdleVariation:
					if (rand < 40) return IdleBehavior.LookAtItems;
					if (rand < 60) return Owner.IsRetired ? IdleBehavior.LookAtAvatar : IdleBehavior.LookAtCamera;
					return IdleBehavior.None;

				case IdleBehavior.LookAtCamera:
				case IdleBehavior.LookAtAvatar:
					if (rand < 50) return Owner.IsRetired ? IdleBehavior.LookAtAvatar : IdleBehavior.LookAtCamera;
					if (rand < 70) return IdleBehavior.PlayIdleVariation;
					return IdleBehavior.None;
					
				default:
					if (rand < 25) return IdleBehavior.LookAtItems;
					if (rand < 50) return Owner.IsRetired ? IdleBehavior.LookAtAvatar : IdleBehavior.LookAtCamera;
					if (rand < 75) return IdleBehavior.PlayIdleVariation;
					return IdleBehavior.None;
			}
		}


		private void LookAtAvatar()
		{
			SceneCharacter avatar = _sceneMgr.GetAvatarCharacter();
			if (avatar != null)
			{
				_focusCtrl.Focus(avatar);

				_walkCtrl.SetTargetOrientation(avatar.GetFocusPosition(), _walkCtrl.TurnThreshold);
				_isFocusSetByThis = true;
			}
			RollIdleTimer(4, 7);
		}

		private void LookAtCamera()
		{
			if (_camMgr == null || _camMgr.CurrentCamera == null)
			{
				return;
			}
			UnityEngine.Camera c = _camMgr.CurrentCamera.Camera;
			Vector3 target = c.transform.position;

			_focusCtrl.Focus(target);
			
			_walkCtrl.SetTargetOrientation(target, _walkCtrl.TurnThreshold);
			_isFocusSetByThis = true;
			
			RollIdleTimer(4, 7);
		}

		private void PlayRandomIdle()
		{
			// Drops the variation played last so none repeats back to back; if it was the only
			// one, nothing plays.
			List<string> idleVariations = _animationProvider.GetAnimations().Where(name => name.StartsWith("idlevar_")).ToList ();
			idleVariations.Remove(_lastRandomIdle);
			if (idleVariations.Count > 0)
			{
				int index = UnityEngine.Random.Range(0, idleVariations.Count);
				_lastRandomIdle = idleVariations[index];
				_animationProvider.PlayAnimation (_lastRandomIdle, false, null);
			}
			RollIdleTimer(5, 6);
		}

		private void ClearFocus()
		{
			if (_isFocusSetByThis)
			{
				_focusCtrl.ClearFocus();
				_isFocusSetByThis = false;
			}
		}

		private bool IsWalkingUnfocused()
		{
			if (!_walkCtrl.IsWalking)
			{
				return false;
			}
			if (!_focusCtrl.IsFocusEnabled())
			{
				return true;
			}
			if (_isFocusSetByThis)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only while interaction is allowed, the motion state is Idle, and focus is either
		/// off or owned here.
		/// </summary>
		private bool IsIdleUnfocused()
		{
			if (_sceneMgr == null || _sceneMgr.Control == null || !_sceneMgr.Control.MayInteract())
			{
				return false;
			}
			if (_walkCtrl.GetMotionState() != MotionState.Idle)
			{
				return false;
			}
			if (!_focusCtrl.IsFocusEnabled())
			{
				return true;
			}
			if (_isFocusSetByThis)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Absolute yaw in degrees, 0 to 180, between the forward direction and the object's focus
		/// point, measured on the horizontal plane.
		/// </summary>
		private float TargetDeltaRotation(SceneObjectBase obj)
		{
			Vector3 forward = _walkCtrl.GetForwardDir();
			Vector3 targetDir = obj.GetFocusPosition() - _walkCtrl.GetPosition();
			targetDir.y = 0.0f;

			Quaternion deltaRotation = Quaternion.FromToRotation(forward, targetDir);
			return Math.Abs(Mathf.DeltaAngle(0.0f, deltaRotation.eulerAngles.y));
		}

		private void LookAtRandomItem(bool avoidTurning)
		{
			if (_sceneMgr != null) {
				List<LogicSceneObjectBase> interactables = _sceneMgr.GetInteractableObjects ().ToList ();
		
				if(avoidTurning)
				{
					interactables.RemoveAll (obj => TargetDeltaRotation(obj) > _walkCtrl.TurnThreshold);
				}

				if (interactables.Count > 0) {
					int index = UnityEngine.Random.Range (0, interactables.Count);
					SceneObjectBase target = interactables.ElementAt (index);
					_focusCtrl.Focus (target);
					_isFocusSetByThis = true;

					_walkCtrl.SetTargetOrientation (target.GetFocusPosition (), _walkCtrl.TurnThreshold);
				}
			}
			RollIdleTimer (4, 6);
		}

		private void LookAtPath()
		{
			// Closer than 2 m to the walk target, focus is dropped instead.
			if (_walkCtrl.GetDistanceToTarget() > 2.0f)
			{
				// Walking always happens on the ground plane
				// So adding a fixed reference height should
				// yield a good result of focus distance beeing
				// wittin 1-3m
				Vector3 focuspoint = _walkCtrl.GetAheadPosition (2.0f);
				focuspoint.y += 1.0f;
				_focusCtrl.Focus(focuspoint);
				_isFocusSetByThis = true;
			}
			else
			{
				// Reached only when focus is off or owned here; the event it raises also clears
				// _isFocusSetByThis.
				_focusCtrl.ClearFocus();
			}
		}

		private void OnFocusChanged(bool enabled)
		{
			_isFocusSetByThis = false;
		}

		private void OnSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions)
		{
			_sceneChangeComplete = true;
		}
		private void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions)
		{
			_sceneChangeComplete = false;
		}

		/// <summary>
		/// Both subscriptions are removed in OnDestroy.
		/// </summary>
		public void SetComponent(SceneManager component)
		{
			_sceneMgr = component;
			_sceneMgr.SceneChangeComplete += OnSceneChangeComplete;
			_sceneMgr.SceneChangeRequested += OnSceneChangeRequested;
		}
		public void SetComponent(CameraManager camMgr)
		{
			_camMgr = camMgr;
		}

		public void OnDestroy()
		{
			if(_sceneMgr != null)
			{
				_sceneMgr.SceneChangeComplete -= OnSceneChangeComplete;
				_sceneMgr.SceneChangeRequested -= OnSceneChangeRequested;
			}
		}
	}
}
