using System;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using GalsaNia.UnityPlugins.Game;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character {

	/// <summary>
	/// Drives the avatar from the left stick. Every intent query reads the one-second stick history
	/// recorded in Update.
	/// </summary>
	public class ManualSteering : IMecaDriver
	{
		private const Single WALK_THRESHOLD = 0.3f;
		
		[Flags]
		enum Modifier
		{
			Walk = 1,
			Step = 2,
			Turn = 4
		}

		// --- Constants ---
		private const float MOVE_ANGLE_MIN_MULTIPLIER = 0.85f;
		// --- attributes ---
		private IAvatarController _reference; // cached object for faster access

		// --- Runtime Member ---
		private IControllerAxisProvider _axisProvider;		// Query interface for system axis input
		// Private members :
		AxisHistory _moveAxis = new AxisHistory(1f); // keep moving history of last 1 second
		private ApplicationActionCompleteCallback _callback;

		/// <summary>
		/// Creates a new ManualSteering object
		/// </summary>
		/// <param name="avatar">IAvatarController object</param>
		public ManualSteering( IAvatarController avatar )
		{
			_reference = avatar;
			_axisProvider = null;
		}

		/// <summary>
		/// Forces the driver to start normally and schedules the passed action complete callback
		/// </summary>
		/// <param name="axisProvider">the interface for axis input queries</param>
		/// <param name="callback">The callback to be invoked when the driver is done.
		/// <see cref="ApplicationActionResult"/> for possible results.</param>
		public void Start(IControllerAxisProvider axisProvider, ApplicationActionCompleteCallback callback)
		{
			// Aborting first hands the previous caller Canceled before the new callback is stored.
			Abort();
			this._axisProvider=axisProvider;
			this._callback = callback;
		}

		/// <summary>
		/// Forces the driver to finish immediately 
		/// </summary>
		public void Abort()
		{
			InvokeCallback(ApplicationActionResult.Canceled);
			this._axisProvider = null;
		}

		private void InvokeCallback(ApplicationActionResult result)
		{
			if(_callback != null)
			{
				// Cleared before invoking, so each callback fires at most once, even if it
				// re-enters Start or Abort.
				ApplicationActionCompleteCallback callback = _callback;
				_callback = null;
				callback(result);
			}
		}

        public void Update()
        {
			if (_axisProvider == null)
			{
				return;
			}

			// As this driver uses a bit of history we have to be careful about wanting to do
			// recording while the game is paused.
			if (Time.timeScale == 0) return;

			if (_axisProvider.Enabled() == false)
			{
				// The game suggests to abort this driver
				Abort();
				return;
			}

			// Collect some history info for use with intent detection algorithms
			float time = Now();
			// Recording happens only while a provider is set and the game runs, so history can
			// have gaps.
			_moveAxis.Record(_axisProvider.QueryLeftStick().ToUnityVector(), time);

			// Check for stop intention
			if (_axisProvider.QueryLeftStick().Length < 0.2f)
			{
				if (_moveAxis.GetDir(0.5f).magnitude < 0.2f) 
				{
					// We only terminate when we havent' recorded motion for a while
					InvokeCallback(ApplicationActionResult.Success);
					_axisProvider = null;
				}
			}
		}

		/// <summary>Scales the given root displacement and rotation (delta world) 
		/// to possibly fit the Rigging animation to current mecanim speed</summary>
		public float MatchScale
		{
			// Always 1, so root motion is never scaled.
			get { return 1.0f; }
		}

		public bool IsRequested
		{
			get { return (_axisProvider != null); }
		}
		
		private float Now()
		{
			// Time.time at scale 0.5 and time 10 gives 20. A timeScale of 0 would divide by zero,
			// which is why Update returns early then.
			return Time.time / Time.timeScale;
		}
		
		/// <summary>
		/// JoystickButton4 gives turn only, JoystickButton5 step only, otherwise walk and turn
		/// together.
		/// </summary>
		private Modifier GetModifier()
		{
			// Kind of a HACK, but used to distinguish steering modes
			if (Input.GetKey (KeyCode.JoystickButton4)) {
				return Modifier.Turn;
			} else if (Input.GetKey (KeyCode.JoystickButton5)) {
				return Modifier.Step;
			} else {
				return Modifier.Walk | Modifier.Turn;
			}
		}

		private float WorldRadianToLocalDegree(float angleRadian)
		{
			// Get the current body angle (local axis) and scale by world angle
			float delta_rot = _reference.GetAvatarAngleViewSpace(); // in radians
			// Compute the movement angle in degree, relative to current body
			return Mathf.DeltaAngle(delta_rot * Mathf.Rad2Deg, angleRadian * Mathf.Rad2Deg);
		}
		
		public bool IsStandTurnRequested()
		{
			if ((GetModifier () & Modifier.Turn) != Modifier.Turn) {
				return false;
			}

			const float NUDGE_INTERVAL = 0.4f;
			float now = Now();
			float nudge = _moveAxis.GetNudge(now-NUDGE_INTERVAL, now);
			if (nudge >= 0) {
				Vector2 before = _moveAxis.GetDir(nudge);
				float beforeLength = before.magnitude;
				Vector2 after = _moveAxis.GetDir(nudge, now);
				float afterLength = after.magnitude;
				Vector2 onNudge = _moveAxis.GetDir(now-NUDGE_INTERVAL, nudge);
				float onNudgeLength = onNudge.magnitude;

				// A nudge needs the average before the nudge time under half, and the average
				// after under 95%, of the stick magnitude at the nudge.
				bool hasNudge = (0.5 * beforeLength > onNudgeLength && 0.95 * beforeLength > afterLength);
				float angle = WorldRadianToLocalDegree( _moveAxis.GetAngle( now - 0.1f, now ) ); // compute the moving direction compare to now
				// The movement over the last 0.1 s must also point more than 30 degrees off the
				// body facing.
				return hasNudge && Math.Abs(angle) > 30;
			} else {
				return false;
			}
		}
		
		public bool IsWalkRequested()
		{
			if ((GetModifier () & Modifier.Walk) != Modifier.Walk) {
				return false;
			}

			float now = Now();
			// to stop walk after stopped  - this is still walking direction, sorry about naming...
			float direction = WorldRadianToLocalDegree( _moveAxis.GetAngle( now-0.1f, now ) );
			float directionPrev = WorldRadianToLocalDegree( _moveAxis.GetAngle( now-0.2f, now-0.1f ) );

			Vector2 vNow = _moveAxis.GetDir(now-0.1f, now);
			float mNow = vNow.magnitude;

			Vector2 vPrev = _moveAxis.GetDir(now-0.3f, now-0.1f);
			float mPrev = vPrev.magnitude;
			
			// Directions of the two 0.1 s windows must agree within 15 degrees. The earlier 0.2 s
			// average must exceed 0.3, and the stick must be strengthening.
			return Math.Abs( Mathf.DeltaAngle( direction, directionPrev ) ) < 15 && mPrev > WALK_THRESHOLD && mNow>mPrev;
		}
		
		public bool IsTurnAroundRequested()
		{
			if ((GetModifier () & Modifier.Walk) != Modifier.Walk) {
				return false;
			}

			var now = Now();
			// Takes last 100ms movement for considering current dir
			var dirNow = WorldRadianToLocalDegree(_moveAxis.GetAngle(now - 0.1f, now));
			// Takes past 300ms movement that was motion for considering past dir (for mapping 180 turn correctly - otherwise can be 240)
			var dirPrev = WorldRadianToLocalDegree(_moveAxis.GetAngle(now - 0.4f, now - 0.3f));

			var mNow = _moveAxis.GetDir(now-0.1f, now).magnitude;

			// Needs more than 120 degrees between the last 0.1 s and the window 0.3–0.4 s ago,
			// with the stick held above 0.5.
			return Math.Abs (Mathf.DeltaAngle (dirNow, dirPrev)) > 120 && mNow> 0.5;
		}

		public bool IsStepRequested()
		{
			if ((GetModifier () & Modifier.Step) != Modifier.Step) {
				return false;
			}

			float now = Now();
			Vector2 vNow = _moveAxis.GetDir(now-0.1f, now);
			float mNow = vNow.magnitude;

			Vector2 vPrev = _moveAxis.GetDir(now-0.2f, now);
			float mPrev = vPrev.magnitude;
			// Step is requested when the stick is easing off: the 0.2 s average exceeds the last
			// 0.1 s.
			return mPrev > mNow;
		}

		public bool IsStopRequested()
		{
			float now = Now();
			// WALK_THRESHOLD doubles here as a 0.3 s window.
			return _moveAxis.GetDir(now-WALK_THRESHOLD, now).magnitude < 0.1f;
		}

		public bool IsAnimationRequested()
		{
			return false;
		}

		public bool NextClip()
		{
			return false;
		}

		public bool IsMatchRequired(out Vector3? pos, out Quaternion? rot)
		{
			pos = null;
			rot = null;
			return false;
		}

		public float Step
		{
			get
			{
				float now = Now();
				// Degrees to radians. Angle 0 is body forward, so sine gives the sideways part. A
				// 90° direction at magnitude 0.8 gives 0.8.
				float dir = (float)( 2*Math.PI/360 * WorldRadianToLocalDegree(_moveAxis.GetAngle( now-0.2f, now-0.1f )));
				float prev = _moveAxis.GetDir(now-0.2f, now-0.1f).magnitude;

				return Mathf.Sin(dir) * prev; 
			}
		}

		public float Strafe
		{
			get
			{
				float now = Now();
				float t = (float)(2 * Math.PI / 360 *WorldRadianToLocalDegree(_moveAxis.GetAngle(now - 0.2f, now - 0.1f)));
				float prev = _moveAxis.GetDir(now - 0.2f, now - 0.1f).magnitude;
				// Cosine gives the forward part of the same 0.2–0.1 s window, about 0 at 90
				// degrees.
				return Mathf.Cos(t) * prev ;
			}
		}

		public float MoveSpeed
		{
			get
			{
				float now = Now();
				return _moveAxis.GetDir( now-0.5f, now ).magnitude;
			}
		}
		
		public float MoveAngle 
		{
			get
			{
				float now = Now();
				float mag = _moveAxis.GetDir(now - 0.2f, now).magnitude;
				// Magnitude is clamped to 0.85..1, so a light stick trims the angle by at most
				// 15%: 40° at magnitude 0.5 gives 34°.
				return WorldRadianToLocalDegree( _moveAxis.GetAngle(now - 0.2f, now) ) * Mathf.Clamp(mag, MOVE_ANGLE_MIN_MULTIPLIER, 1.0f);
			}
		}
		
		public Vector3 MotionVector {
			get
			{
				// Speed averages 0.5 s and angle 0.2 s. The forward direction is turned about the
				// up axis.
				return MoveSpeed * (Quaternion.AngleAxis(MoveAngle, Vector3.up) * _reference.GetForwardDir()); 
			}
		}
		
		public AnimationClip CurrentClip {
			get
			{
				return null;
			}
		}
		
		public float CurrentClipFadeTime {
			get
			{
				return 0;
			}
		}
		
		public bool IsTalkGestureRequested()
		{
			return false;
		}
	}
}
