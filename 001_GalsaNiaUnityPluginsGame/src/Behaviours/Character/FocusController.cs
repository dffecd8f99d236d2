/*
 * Drives a character's head, neck, talking nod and eyes procedurally each frame, on top of the
 * animated pose. Callers pick a gaze target with Focus, either a fixed point or a scene object
 * whose position is re-read every frame, or drop it with ClearFocus; each of these raises
 * FocusChangedEvent. Update samples the speech provider's audio level into a short history and a
 * long running average. LateUpdate then turns the head toward the target, adds a nod driven by
 * changes in loudness, and last aims both eyes with small random saccade offsets.
 */
using System;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	[AddComponentMenu("GalsaNia/Character/Focus")]
	public class FocusController : MonoBehaviour, ISpeachBehaviour
	{
		/// <summary>
		/// Set through SetSpeechProvider; while it is null no audio is sampled, _avgTalkLevel stays
		/// 0 and the talk nod never runs.
		/// </summary>
		private ISpeachProvider _speaker;
		public void SetSpeechProvider(ISpeachProvider provider)
		{
			_speaker = provider;
		}

		public bool DEBUG_TargetGizmo = false;
		/// <summary>
		/// Sphere created once in LateUpdate when DEBUG_TargetGizmo is on; it marks the current
		/// target and is hidden while focus is off.
		/// </summary>
		public Transform _targetGizmo;
		
		public bool DoHeadFocus = true;
		public bool DoTalkMotion = true;
		public bool DoEyeFocus = true;
		
		public Transform LeftEyeBone;
		public Transform RightEyeBone;
		public Transform NeckBone;
		public Transform LookDirBone;

		public float FocusDistance = 3f;
		public float IdleFocusZone = 0.5f;
		public float TargetFocusZone = 0.2f;
		public float SaccadesPerSecond = 2f;
		public float MaxEyeFocusAngle = 15;
		public float HeadTurnSpeed = 10f;
		/// <summary>
		/// Share of the head turn given to the first child of NeckBone, with the rest going to
		/// NeckBone itself; at 0.6 the neck takes 40% and the child 60%.
		/// </summary>
		public float HeadNeckRatio = 0.6f;
		public float MaxHorizontalRotation = 70;
		public float MaxVerticalRotation = 25;
		public float TalkNodStrength = 2;

		/// <summary>
		/// Running average of audio levels above 0.01, kept across frames and used to normalise the
		/// talk nod.
		/// </summary>
		private float _sampleSum;
		private float _sampleCount;
		private float _avgTalkLevel;
		/// <summary>
		/// Holds one second of raw levels, so LateUpdate can compare the last 0.15 s against the
		/// 0.25 s before it.
		/// </summary>
		private ValueHistory _talkLevel = new ValueHistory (1.0f);
		private ContinuousFloat _talkNod = new ContinuousFloat(0, 20);
		private ContinuousFloat _focusSpeed = new ContinuousFloat(0, 6 * 30);
		/// <summary>
		/// Saccade state: the length and angle of the current eye offset, and the seconds left
		/// until UpdateRandomFocus picks a new one.
		/// </summary>
		private float _focusZoneOffset;
		private float _focusZoneAngle;
		private float _nextSaccade;

		private SceneObjectBase _focusTarget;
		private Vector3 _focusPosition = Vector3.zero;
		private bool _focusEnabled;
		
		private Quaternion _localHeadRotation = Quaternion.identity;
		
		internal delegate void FocusEventHandler(bool enabled);
		internal event FocusEventHandler FocusChangedEvent;

		public bool IsFocusEnabled()
		{
			return _focusEnabled;
		}
		
		public void ClearFocus()
		{
			_focusTarget = null;
			_focusEnabled = false;
			
			if (FocusChangedEvent != null)
			{
				FocusChangedEvent(true);
			}
		}

		public void Focus(Vector3 targetPosition)
		{
			_focusEnabled = true;
			_focusTarget = null;
			_focusPosition = targetPosition;
			// Set on every new target, scaled with HeadTurnSpeed, so 300 at the default of 10.
			_focusSpeed.ChangePerSecond = 30 * HeadTurnSpeed;
			
			if (FocusChangedEvent != null)
			{
				FocusChangedEvent(true);
			}
		}

		public void Focus(SceneObjectBase focusTarget)
		{
			_focusEnabled = true;
			_focusTarget = focusTarget;
			_focusPosition = _focusTarget.GetFocusPosition();
			_focusSpeed.ChangePerSecond = 30 * HeadTurnSpeed;
			
			if (FocusChangedEvent != null)
			{
				FocusChangedEvent(true);
			}			
		}
		
		public void Destroy()
		{
			_focusTarget = null;
		}


		public void Update()
		{
			// While the time scale is zero, nothing is sampled and no bone is changed.
			if(Mathf.Approximately(Time.timeScale, 0f))
			{
				return;
			}
			
			if(_speaker != null)
			{
				float audioLevel = _speaker.GetCurrentAudioLevel();
				_talkLevel.Record(audioLevel);

				if(audioLevel > 0.01f)
				{
					_sampleSum += audioLevel;
					_sampleCount += 1.0f;
					_avgTalkLevel = _sampleSum / _sampleCount;

					// Once 100 samples are reached the sum is rescaled to 100 times the average,
					// so each later sample weighs about 1/101. For example, with an average of 0.5
					// a new level of 0.6 moves it only to about 0.501.
					if(_sampleCount > 100.0f)
					{
						_sampleCount = 100.0f;
						_sampleSum = 100.0f * _avgTalkLevel;
					}
				}
			}
		}

		
		public void LateUpdate()
		{
			if(Mathf.Approximately(Time.timeScale, 0f))
			{
				return;
			}

			if (DEBUG_TargetGizmo)
			{
				if (_targetGizmo == null)
				{
					GameObject g = GameObject.CreatePrimitive (PrimitiveType.Sphere);
					_targetGizmo = g.transform;
					_targetGizmo.localScale = new Vector3(0.1f, 0.1f, 0.1f);
				}

				if(_focusEnabled)
				{
					Vector3 target = _focusTarget != null ? _focusTarget.GetFocusPosition() : _focusPosition;
					_targetGizmo.renderer.enabled = true;
					_targetGizmo.position = target;
				}
				else
				{
					_targetGizmo.renderer.enabled = false;
				}
			}

			// This child receives the second share of the head turn and the talk nod.
			Transform neckMesh = (NeckBone != null) ? NeckBone.GetChild (0) : null;

			if (DoHeadFocus && NeckBone != null && neckMesh != null)
			{
				if (_focusEnabled)
				{
					Vector3 targetPosition = (_focusTarget != null) ? _focusTarget.GetFocusPosition() : _focusPosition;
					Vector3 axis = LookDirBone.forward;
					Vector3 target = targetPosition - LookDirBone.transform.position;
					// Gives the world-space turn that would bring LookDirBone's forward axis onto
					// the target; it is clamped and then smoothed into _localHeadRotation.
					Quaternion focusRotation = Quaternion.FromToRotation(axis, target);
					focusRotation = ConstrainHeadRotation(focusRotation);
					UpdateHeadRotation(focusRotation);
				}
				else
				{
					// Without focus the head eases back to no extra rotation.
					UpdateHeadRotation(Quaternion.identity);
				}

				// NeckBone is updated first, so neckMesh.rotation read on the next line already
				// holds that share. Adding the remaining share makes the child's total turn equal
				// _localHeadRotation, premultiplied onto the animated pose.
				NeckBone.rotation = Quaternion.Slerp(Quaternion.identity, _localHeadRotation, 1 - HeadNeckRatio) * NeckBone.rotation;
				neckMesh.rotation = Quaternion.Slerp(Quaternion.identity, _localHeadRotation, HeadNeckRatio) * neckMesh.rotation;
			}

			if (DoTalkMotion && _avgTalkLevel > 0.01f && neckMesh != null)
			{
				string debugHelp = "" 
					+ "[Frame: " + Time.frameCount 
						+ " TimeSinveLevelLoad:" + Time.timeSinceLevelLoad
						+ " DeltaTime:" + Time.deltaTime
					+ "]";
				
				float ct = Time.timeSinceLevelLoad;
				if (float.IsNaN(_avgTalkLevel))
				{
					Debug.Log(debugHelp + " _avgTalkLevel is NAN!");
				}
				// Recent loudness minus the loudness before it, divided by the long-term average:
				// a rise from 0.2 to 0.3 with an average of 0.25 gives calc 0.4.
				float avgNow = _talkLevel.GetMean(ct - 0.15f, ct);
				float avgBefore = _talkLevel.GetMean(ct - 0.4f, ct - 0.15f);
				float calc = (avgNow - avgBefore) / _avgTalkLevel;
				if (float.IsNaN(calc))
				{
					Debug.Log(debugHelp + " cal is NAN!");
				}
				float target = 20.0f * calc;
				// Small changes are damped quadratically: calc 0.1 gives 2 × 0.5 = 1 instead of 2,
				// while calc 0.3 keeps its target of 6.
				if(Math.Abs(calc) < 0.2f)
				{
					target *= 5.0f * Math.Abs (calc);
				}

				// Bigger swings move the nod faster: calc 0.5 gives 3 + 3.75 = 6.75, capped at 25.
				float changePerSecond = Math.Min(25.0f, 3.0f + 15.0f * calc * calc);

				if (float.IsNaN(changePerSecond))
				{
					Debug.Log(debugHelp + " changePerSecond is NAN!");
				}
				
				_talkNod.Change(target, Time.deltaTime, changePerSecond);

				if (float.IsNaN(_talkNod.Value))
				{
					Debug.Log(debugHelp + " _talkNod is NAN!");
				}
				
				// The nod axis sweeps around the vertical at about 90 degrees per second, wobbled
				// by the sine term, so successive nods tilt in changing directions.
				float rotation = (Time.timeSinceLevelLoad + Mathf.Sin(Time.timeSinceLevelLoad * 0.3f)) * 90.0f;
				
				if (float.IsNaN(rotation))
				{
					Debug.Log(debugHelp + " rotation is NAN!");
				}
				
			    Vector3 axis = Quaternion.AngleAxis(rotation, Vector3.up) * Vector3.forward;
				
				// Limits the nod to 25 degrees either way; Rotate then applies it about an axis in
				// the mesh's own space.
				float angle = Mathf.Clamp(TalkNodStrength * _talkNod.Value, -25.0f, 25.0f);
				
				if (float.IsNaN(angle))
				{
					Debug.Log(debugHelp + " angle is NAN!");
				}
				
				neckMesh.Rotate(axis, angle);
			}

			// Runs after the head and the nod, so the eyes aim from the final head pose.
			if (DoEyeFocus && LeftEyeBone != null && RightEyeBone != null)
			{
				UpdateRandomFocus();
				Vector3 focusPos = CalculateFocusPos(true);

				// Each eye's -right axis is treated as its look direction, the same axis
				// CalculateFocusPos uses.
				Quaternion leftRot = Quaternion.FromToRotation(-LeftEyeBone.right, focusPos - LeftEyeBone.position);
				LeftEyeBone.rotation = leftRot * LeftEyeBone.rotation;

				Quaternion rightRot = Quaternion.FromToRotation(-RightEyeBone.right, focusPos - RightEyeBone.position);
				RightEyeBone.rotation = rightRot * RightEyeBone.rotation;
			}	
		}


		/// <summary>
		/// Converts the turn to signed Euler angles in (-180, 180]. Yaw is scaled down to
		/// MaxHorizontalRotation, and pitch and roll are scaled together so that their absolute sum
		/// stays within MaxVerticalRotation. For example, x 20 and z 10 sum to 30 &gt; 25, so both
		/// shrink by 25/30 to about 16.7 and 8.3.
		/// </summary>
		private Quaternion ConstrainHeadRotation(Quaternion dr)
		{
			float angle;
			Vector3 axis;
			dr.ToAngleAxis(out angle, out axis);
			Vector3 euler = dr.eulerAngles;
			
			euler.x = Mathf.DeltaAngle(0.0f, euler.x);
			euler.y = Mathf.DeltaAngle(0.0f, euler.y);
			euler.z = Mathf.DeltaAngle(0.0f, euler.z);
			
			float horizontal = Math.Abs(euler.y);
			float vertical = Math.Abs(euler.x) + Math.Abs(euler.z);
			
			if(horizontal > MaxHorizontalRotation)
			{
				euler.y = euler.y * (MaxHorizontalRotation / horizontal);	
			}

			if(vertical > MaxVerticalRotation)
			{
				euler.z = euler.z * (MaxVerticalRotation / vertical);
				euler.x = euler.x * (MaxVerticalRotation / vertical);
			}				
			return Quaternion.Euler(euler);
		}

		/// <summary>
		/// The turn rate is proportional to the remaining angle: speed 10 with 30 degrees left
		/// gives 300 degrees per second, capped at 900, so the head slows as it arrives. The rate
		/// is further limited by _focusSpeed, and RotateTowards advances at most rate times
		/// deltaTime.
		/// </summary>
		private void UpdateHeadRotation(Quaternion targetRotation)
		{
			float deltaTime = Time.deltaTime;
			float changePerSecond = Math.Min(HeadTurnSpeed * Quaternion.Angle(targetRotation, _localHeadRotation), 90 * HeadTurnSpeed);
			_focusSpeed.Change(changePerSecond, deltaTime);
			float speed = Math.Min(changePerSecond, _focusSpeed.Value);
			_localHeadRotation = Quaternion.RotateTowards(_localHeadRotation, targetRotation, speed * deltaTime);
		}

		/// <summary>
		/// The eyes follow the target only when it lies within MaxEyeFocusAngle of the current look
		/// axis; otherwise they look straight along that axis. The point is always placed
		/// FocusDistance from the midpoint between the eyes, whatever the target's real distance.
		/// </summary>
		private Vector3 CalculateFocusPos(bool applyFocusZone)
		{
			Vector3 upDir = -LeftEyeBone.right;
			Vector3 eyeCenter = 0.5f * (LeftEyeBone.position + RightEyeBone.position);

			Vector3 focusPos = Vector3.zero;
			Vector3 focusDir = upDir;
			
			if (_focusEnabled)
			{
				Vector3 targetPosition = (_focusTarget != null) ? _focusTarget.GetFocusPosition() : _focusPosition;
				if(Vector3.Angle(upDir, targetPosition - eyeCenter) < MaxEyeFocusAngle)
				{
					Vector3 dir = (targetPosition - eyeCenter);
					focusDir = dir.normalized;
				}
			}
			
			focusPos = eyeCenter + FocusDistance * focusDir;
			Vector3 axis = Vector3.Cross(Vector3.right, focusDir).normalized;
			if(applyFocusZone)
			{
				// Adds a vector of length _focusZoneOffset, made by turning focusDir by
				// _focusZoneAngle about an axis perpendicular to it.
				focusPos += Quaternion.AngleAxis(_focusZoneAngle, axis) * (_focusZoneOffset * focusDir);
			}
			return focusPos;
		}

		/// <summary>
		/// Each saccade picks an offset of up to TargetFocusZone while focused, or up to
		/// IdleFocusZone while idle. It then waits 0.5 to 1.5 mean intervals, which at 2 per second
		/// is 0.25 to 0.75 s.
		/// </summary>
		private void UpdateRandomFocus()
		{
			_nextSaccade -= Time.deltaTime;
			if(_nextSaccade < 0)
			{
				_focusZoneOffset = UnityEngine.Random.Range(0, _focusEnabled ? TargetFocusZone : IdleFocusZone);
				_focusZoneAngle = UnityEngine.Random.Range(0.0f, 360.0f);

				float secondsPerSaccade = 1.0f / SaccadesPerSecond;
				_nextSaccade = UnityEngine.Random.Range(0.5f * secondsPerSaccade, 1.5f * secondsPerSaccade);
			}
		}
	}
}
