/*
 * Steers an avatar along a Path by working out a move speed and a turn angle each frame, which the
 * avatar's animation side reads back through the IMecaDriver queries. Update snaps the avatar's
 * position onto the path polyline and looks at the node it is heading to. That node goes either to
 * the animation-node state machine, to teleport handling, or to plain walking, which speeds up
 * from the start and slows down toward the goal. Start only takes a new path when Abort succeeds,
 * and Abort fails while an animation node is in progress. The stored callback is cleared before it
 * runs, so each one fires at most once: Success when the speed falls to about zero, Canceled on
 * abort, Failed when Start is refused. All distances are measured on the floor plane, ignoring
 * height.
 */
using System;
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.SceneObjects.Pathing;
using GalsaNia.UnityPlugins.Game.SceneObjects;


namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	public class PathSteering : IMecaDriver
	{
		private const float AHEAD_DISTANCE = 0.5f;					// distance ahead in the path from which the angle is calculated
		private const float DEFAULT_STOP_DISTANCE = 0.4f;
		private const float TURN_AROUND_THRESHOLD = 110.0f;			// the angle at which the turn arround animation will be used
		private const float RAMP_UP_DISTANCE = 0.6f;
		/// <summary>
		/// Used both as the extra margin in IsPathWithinSkipTolerance and as the value returned by
		/// CurrentClipFadeTime.
		/// </summary>
		private const float SKIP_EXTRA_TOLERANCE = 0.2f;

		private const float DEFAULT_MIN_SPEED = 0.5f;
		/// <summary>
		/// Also the lower clamp of rampUpScale in CalculateWalkSpeed, so short paths still get at
		/// least half of the ramp range.
		/// </summary>
		private const float OFF_PATH_MIN_SPEED = 0.5f;

		/// <summary>
		/// Floor distance from a teleport node's FromPosition within which the avatar is snapped to
		/// the target instead of walking on.
		/// </summary>
		private const float TELEPORT_THRESHOLD = 0.25f;

		//------------------------------------------------------------
		private IAvatarController _avatar;

		private Path						_path;			// current path we want to follow
		private ApplicationActionCompleteCallback _callback;
		/// <summary>
		/// When set, Update does not report completion until the avatar's motion state has left
		/// Idle.
		/// </summary>
		private bool						_forceMotion;
		private float						_speed;
		private float						_angle;
		/// <summary>
		/// Reset to zero by Start and added to StopDistance wherever an arrival radius is computed.
		/// </summary>
		private float						_positionTolerance;
		/// <summary>
		/// Taken in Start and only raised afterwards; the distance covered so far, initial minus
		/// current, drives the acceleration ramp.
		/// </summary>
		private float						_initialDistanceToGoal;

		//------------------------------------------------------------
		private float _stopDistance = DEFAULT_STOP_DISTANCE;
		public float StopDistance
		{
			get { return _stopDistance; }
			set { _stopDistance = value; }
		}

		private float _minSpeed = DEFAULT_MIN_SPEED;
		public float MinSpeed
		{
			get { return _minSpeed; }
			set { _minSpeed = value; }
		}

		public bool ReduceSpeedWhenOffPath = true;

		private float _rampUpDistance = RAMP_UP_DISTANCE;
		public float RampUpDistance
		{
			get { return _rampUpDistance; }
			set { _rampUpDistance = value; }
		}

		//------------------------------------------------------------
		Vector3? _targetForward = null;

		//------------------------------------------------------------
		private Vector3?	_matchPosition;
		/// <summary>
		/// Filled only by HandleTeleportNode and cleared at the top of every Update, so a teleport
		/// match lasts a single frame.
		/// </summary>
		private Quaternion? _matchRotation;

		public Path Path
		{
			get { return _path; }
		}

		//------------------------------------------------------------

		public PathSteering(IAvatarController avatar)
		{
			_path				= null; 
			_avatar				= avatar;
		}

		//------------------------------------------------------------

		public void Start(Path path, ApplicationActionCompleteCallback callback)
		{
			// Abort also cancels any previous path's callback; it refuses while an animation node
			// is running, and then the new request fails at once.
			if (Abort())
			{
				_path					= path;
				_callback				= callback;
				_positionTolerance		= 0.0f;
				_targetForward			= null;
				// Must come after _path is assigned, since GetDistanceToGoal returns 0 without a
				// path.
				_initialDistanceToGoal	= GetDistanceToGoal();
			}
			else if (callback != null)
				callback(ApplicationActionResult.Failed);
		}

		//------------------------------------------------------------

		public bool Abort()
		{
			if (_animNodeState == AnimationNodeState.None)
			{
				// Runs before _path is cleared, so the old request's callback sees Canceled even
				// if Start then installs a new one.
				InvokeCallback(ApplicationActionResult.Canceled);
				_path = null;
				return true;
			}
			else
				return false;
		}

		//------------------------------------------------------------

		private void InvokeCallback(ApplicationActionResult result)
		{
			if (_callback != null)
			{
				// Clearing the field before calling stops a callback that calls Start or Abort
				// from being invoked a second time.
				var callback = _callback;
				_callback = null;
				callback(result);
			}
		}
		
		//------------------------------------------------------------

		public void SetStopDistance(float posTolerance, bool forceMotion = false)
		{
			_positionTolerance = posTolerance;
			_forceMotion = forceMotion;
		}
		
		//------------------------------------------------------------

		public void SetTargetRotation(Quaternion targetRotation)
		{
			this._targetForward = targetRotation * Vector3.forward;
		}
		
		//------------------------------------------------------------

		public bool IsRequested { get { return _path != null; } }

		//------------------------------------------------------------

		private float SmoothStep(float min, float max, float value)
		{
			float s = Mathf.Clamp01((value - min) / (max - min));
			// Quintic curve that is flat at both ends; for example s = 0.5 gives 0.5 and s = 0.25
			// gives about 0.10.
			return s*s*s*(s*(s*6.0f - 15.0f) + 10.0f);
		}

		//------------------------------------------------------------

		private float LinearStep(float min, float max, float value)
		{
			return Mathf.Clamp01((value - min) / (max - min));
		}

		//------------------------------------------------------------

		public void Update()
		{
			if (_path == null)
			{
				_angle = 0;
				_speed = 0;
				return;
			}

			//---- check super simple previsions
			_matchRotation = null;
			_matchPosition = null;

			var node = GetPathNode();

			if (HandleAnimationNode(node as AnimationNode))
				return;
			
			if (HandleTeleportNode(node as TeleportNode))
				return;

			// Without forceMotion this is always true, so completion can happen on the first frame
			// if the goal is already within the stop radius.
			var wasMoving = _forceMotion ? _avatar.GetMotionState() != MotionState.Idle : true;

			_speed  = CalculateWalkSpeed();
			// The angle is measured to a point 0.5 further along the path, not to the next node,
			// which smooths turns at corners.
			_angle  = GetPositionAngleDegree(GetPathPosition(AHEAD_DISTANCE));

			// The deceleration ramp reaches zero at the stop radius, which drives the speed under
			// this threshold and ends the path.
			if (wasMoving && _speed <= 0.05f)
			{
				InvokeCallback(ApplicationActionResult.Success);
			
				_path	= null;
				_speed	= 0.0f;
				_angle  = 0.0f;
			}
        }

		//------------------------------------------------------------

		public bool IsStandTurnRequested()
		{
			return false;
		}

		//------------------------------------------------------------

		public bool IsStopRequested()
		{
			return _path == null || _animNodeState == AnimationNodeState.Stop;
		}

		//------------------------------------------------------------

		public bool IsWalkRequested()
		{
			// Walking covers both plain path following (None) and approaching an animation node's
			// start point (Walk).
			return _path != null && (_animNodeState == AnimationNodeState.Walk || _animNodeState == AnimationNodeState.None);
		}

		//------------------------------------------------------------

		public bool IsTurnAroundRequested()
		{
			// For example an angle of 120 or -120 degrees asks for the turn-around animation.
			return Math.Abs(_angle) > TURN_AROUND_THRESHOLD;
		}

		//------------------------------------------------------------

		public bool IsStepRequested()
		{
			return false;
		}

		//------------------------------------------------------------

		// any clip requested? (by NodeAnimation)

		public bool IsAnimationRequested()
		{
			return _animNodeState == AnimationNodeState.Animate;
		}

		//------------------------------------------------------------

		public AnimationClip CurrentClip
		{
			get
			{
				if (_animNodeState != AnimationNodeState.Animate)
					return null;
				return _animNode.Clip;
			}
		}

		//------------------------------------------------------------

		public float CurrentClipFadeTime
		{
			get { return SKIP_EXTRA_TOLERANCE; }
		}

		//------------------------------------------------------------

		public bool NextClip()
		{
			return false;
		}

		//------------------------------------------------------------

		private AnimationNode _animNode;

		private enum AnimationNodeState
		{
			None,
			Walk,
			Stop,
			Animate,
		};

		private AnimationNodeState _animNodeState;

		public float MatchScale
		{
			// A stronger match while the avatar is lined up for, or playing, a node animation.
			get { return (_animNodeState == AnimationNodeState.Animate || _animNodeState == AnimationNodeState.Stop) ? 3.0f : 1.0f; }
		}

		//------------------------------------------------------------

		// return true and the position to match (in world space)

		public bool IsMatchRequired(out Vector3? pos, out Quaternion? rot)
		{
			if (_animNodeState == AnimationNodeState.Animate || _animNodeState == AnimationNodeState.Stop)
			{
				// The match target follows the node's reference track, sampled at the clip's
				// current normalized time.
				var time = _avatar.GetAnimationNormalizedTime(_animNode.Clip);
				pos = this._animNode.Reference.GetNormalizedReferencePosition(time);
				rot = this._animNode.Reference.GetNormalizedReferenceRotation(time);
				return true;
			}
			else
			{
				pos = this._matchPosition;
				rot = this._matchRotation;
				return this._matchPosition != null;
			}
		}

		//------------------------------------------------------------

		public float Step
		{
			get { return 0; }
		}

		//------------------------------------------------------------

		public float Strafe
		{
			get { return 0; }
		}

		//------------------------------------------------------------

		public float MoveSpeed
		{
			get
			{
				return _speed;
			}
		}

		//------------------------------------------------------------

		public float MoveAngle
		{
			get { return _angle; }
		}

		//------------------------------------------------------------

		// distance to node not only arc length to next position
		// certainly not ahead length

		public float GetDistanceToGoal()
		{
			if (_path == null)
				return 0;

			Vector3 p = _avatar.GetPosition();
			Vector3 s = Vector3.zero;
			int i = -1;

			// The sum runs from the snapped point through every node from the next index on; when
			// snapped to the end the index equals the count and only the offset to the path is
			// counted.
			if (SnapToPath(p, ref s, ref i))
			{
				// current node
				float dist = FloorPlaneDistance(s, p);

				// add all ramaining nodes
				for (int n = i; n < _path.Nodes.Count; n++)
				{
					var d = _path.Nodes[n].TargetPosition;

					dist += FloorPlaneDistance(d, s);

					s = d;
				}

				return dist;
			}

			return 0;
		}
		
		//------------------------------------------------------------

		// adds 'aheadDistance' until it reaches the end of the path

		public Vector3 GetPathPosition(float aheadDistance)
		{
			Vector3 p = _avatar.GetPosition();

			if (_path == null)
				return p;

			int i = 0;

			SnapToPath(p, ref p, ref i);

			// Example: with 0.5 ahead, a next node 0.2 away and then a 1.0 segment, the result
			// lies 0.3 into that segment; past the last node the end point is returned.
			while (aheadDistance > 0.0f && i < _path.Nodes.Count)
			{
				var d = _path.Nodes[i++].TargetPosition;
				var f = FloorPlaneDistance(d, p);

				if (f < aheadDistance)
				{
					aheadDistance	-= f; 
					p				= d;
				}
				else
				{
					p				+= (d - p) * (aheadDistance / f);
					aheadDistance	= 0;
				}
			}

			return p;
		}

		//------------------------------------------------------------

		public bool IsPathWithinSkipTolerance(Path path, float posTolerance)
		{
			// Example: posTolerance 0.3 and StopDistance 0.4 count any path shorter than 0.9 as
			// skippable; a tolerance below 0.2 never does.
			if (posTolerance < SKIP_EXTRA_TOLERANCE)
				return false;
			
			return path.Length < SKIP_EXTRA_TOLERANCE + StopDistance + posTolerance;
		}

		//------------------------------------------------------------

		public bool IsTalkGestureRequested()
		{
			return false;
		}

		//------------------------------------------------------------

		private bool HandleTeleportNode(TeleportNode node)
		{
			if (node == null)
				return false;

			var teleportNode	= node;
			var currentPosition	= _avatar.GetPosition();
			var startDistance	= FloorPlaneDistance(currentPosition, teleportNode.FromPosition);
			var endDistance		= FloorPlaneDistance(currentPosition, teleportNode.TargetPosition);

			// Already nearer the target than the source means the jump is done, so the node is
			// passed on to normal walking.
			if (startDistance > endDistance)
				return false;

			if (startDistance < TELEPORT_THRESHOLD)
			{
				_matchPosition		=	teleportNode.TargetPosition;
				var nextNode		=	_path.GetNext(teleportNode);
				if (nextNode != null)
				{
					// Faces the avatar toward the following node; the FromToRotation then levels
					// the result so its up axis matches world up.
					var wantedRot	=	Quaternion.LookRotation(nextNode.TargetPosition - teleportNode.TargetPosition, Vector3.up);
					var zeroRollRot =	Quaternion.FromToRotation(
											wantedRot * Vector3.up,
											Vector3.up);
					_matchRotation = 	zeroRollRot * wantedRot;
				}
			}
			else
			{
				// Still short of the jump point, so walk toward FromPosition, slowed by the turn
				// angle.
				_angle	= GetPositionAngleDegree(teleportNode.FromPosition);
				_speed	= GetSpeedByAngle(_angle);
			}

			return true;
		}

		//------------------------------------------------------------

		private bool HandleAnimationNode(AnimationNode node)
		{
			// State runs None, Walk, Stop, Animate, None. _animNode is kept after finishing, so
			// the same node is not replayed while the avatar still snaps to it.
			if (_animNodeState == AnimationNodeState.None && (node == null || _animNode == node))
				return false;
			
			if (_animNodeState == AnimationNodeState.None)
			{
				_animNode		=	node;
				_animNodeState	=	AnimationNodeState.Walk;
			}
			
			//--------------------
			// move to approximate position

			if (_animNodeState == AnimationNodeState.Walk)
			{
				var distanceToPosition	= FloorPlaneDistance(_avatar.GetPosition(), _animNode.AnimoPosition);

				if (distanceToPosition <= StopDistance + this._positionTolerance)
				{
					_animNodeState			=	AnimationNodeState.Stop;
				}
				else
				{
					_angle					=	GetPositionAngleDegree(_animNode.AnimoPosition);

					var minDist				= StopDistance + this._positionTolerance;
					var speedByAngle		= GetSpeedByAngle(_angle);
					// Example: with minDist 0.4 the speed is 1.0 at 0.8 or farther and eases down
					// to 0.5 at 0.4.
					var awayFromPointSpeed	= 0.5f + 0.5f * SmoothStep(minDist, 2*minDist, distanceToPosition);
					_speed					= Math.Min(awayFromPointSpeed, speedByAngle);

					return true;
				}
			}
			
			//--------------------
			// rotate towards orientation

			if (_animNodeState == AnimationNodeState.Stop)
			{
				var rot	= (_animNode.AnimoRotation * Quaternion.Inverse(_avatar.GetRotation()));
				// Remaining yaw between the node's required rotation and the avatar's current one,
				// wrapped to -180..180.
				_angle	= Mathf.DeltaAngle(0.0f, rot.eulerAngles.y);

				_speed	= 0.0f;

				// The clip starts only once the avatar has come to rest; until then the turn keeps
				// being requested.
				if (_avatar.GetMotionState() == MotionState.Idle)
				{
					_animNodeState	= AnimationNodeState.Animate;
				}
				else
				{
					return true;
				}
			}
			
			//----------------------------------
			// animate until close to the end

			if (_animNodeState == AnimationNodeState.Animate)
			{
				var t = _avatar.GetAnimationNormalizedTime(_animNode.Clip);
		
				// 0.5f: make sure to leave some frames for a smooth blend
				var endTime = 1.0f - 0.5f / _animNode.Reference.Length;

				if (t >= endTime)
				{
					// Falls through to return false, so Update carries on with normal path
					// following in the same frame.
					_animNodeState	= AnimationNodeState.None;
				}
				else
				{
					return true;
				}
			}

			return false;
		}
		
		//------------------------------------------------------------

		private float GetSpeedByAngle(float _angle)
		{
			// Example: 15 degrees gives 0.75; 30 degrees or more gives 0.5.
			return 1.0f - 0.5f * (Math.Min(30.0f, Math.Abs(_angle)) / 30.0f);
		}

		//------------------------------------------------------------

		private float CalculateWalkSpeed()
		{
			var minDist = GetBestStopDistance();
			var distanceToGoal = GetDistanceToGoal();

			_initialDistanceToGoal = Math.Max(_initialDistanceToGoal, distanceToGoal);
			// Example: an initial distance of 1.2 gives 0.6; 2 or more gives 1; below 1 it is
			// clamped to 0.5.
			var rampUpScale = Mathf.Clamp(0.5f * _initialDistanceToGoal, OFF_PATH_MIN_SPEED, 1.0f);

			//---- acceleration ramp
			float accelerationForRampUpDistance = LinearStep(0.0f, RAMP_UP_DISTANCE, _initialDistanceToGoal - distanceToGoal);
			// Example: MinSpeed 0.5, scale 1 and 0.3 of the 0.6 ramp covered give 0.5 + 0.5 * 1 *
			// 0.5 = 0.75.
			float rampUp = MinSpeed + (1.0f - MinSpeed) * rampUpScale * accelerationForRampUpDistance;

			//---- deceleration ramp
			float accelerationForRemainingDistance = SmoothStep(minDist, minDist + rampUpScale * StopDistance, distanceToGoal);
			// Zero at the stop radius and full at stop radius plus rampUpScale times StopDistance;
			// unlike rampUp it can fall below MinSpeed.
			float rampDown = (MinSpeed + (1.0f - MinSpeed) * rampUpScale) * accelerationForRemainingDistance;
			
			//---- off path deceleration
			float reduceSpeedWhenOffPath = 1.0f;
			if (ReduceSpeedWhenOffPath)
			{
				// Example: 0.1 off the path keeps full speed; 0.6 or more drops to 0.5.
				reduceSpeedWhenOffPath = Mathf.Clamp(1.1f - GetDistanceToPath(), OFF_PATH_MIN_SPEED, 1.0f);
			}
			
			return Math.Min(reduceSpeedWhenOffPath, Math.Min(rampUp, rampDown));
		}

		//------------------------------------------------------------

		private float GetBestStopDistance()
		{
			var directionalAccuracyFactor = 1.0f;
			
			if (_targetForward != null)
			{
				var dot				= Vector3.Dot(_targetForward.Value, _avatar.GetForwardDir());
				// Facing the target direction keeps the full StopDistance; facing the opposite way
				// cuts it to 0.7 of it.
				directionalAccuracyFactor = 0.85f + 0.15f * dot;
			}
			
			return directionalAccuracyFactor * StopDistance + this._positionTolerance;
		}
		
		//------------------------------------------------------------

		private IPathNode GetPathNode()
		{
			if (_path == null)
				return null;

			int i = 0;
			var position = _avatar.GetPosition();
			// The node returned is the one at the snapped next index, the node the avatar is
			// heading toward.
			SnapToPath(position, ref position, ref i);

			if (i < _path.Nodes.Count)
				return _path.Nodes[i];

			return null;
		}

		//------------------------------------------------------------

		private float GetDistanceToPath()
		{
			var actorPosition	= _avatar.GetPosition();
			var pathPosition	= GetPathPosition(0.0f);
			return FloorPlaneDistance(actorPosition, pathPosition);
		}

		//------------------------------------------------------------

		private float GetPositionAngleDegree(Vector3 position)
		{
			var dir		= (position - _avatar.GetPosition()).normalized;
			var forward = _avatar.GetForwardDir();

			dir.y = 0;
			forward.y = 0;
			
			// Positive when the target lies clockwise from forward seen from above (to the right);
			// DeltaAngle wraps the difference to -180..180.
			float radian = (float)(Math.Atan2(forward.z, forward.x) - Math.Atan2(dir.z, dir.x));
			
			return Mathf.DeltaAngle(0, radian * Mathf.Rad2Deg);
		}

		//------------------------------------------------------------

		private float FloorPlaneDistance(Vector3 a, Vector3 b)
		{
			var direction = a - b;

			direction.y = 0;

			return direction.magnitude;
		}

		//------------------------------------------------------------
		// snaps a point from outside onto the path

		private bool SnapToPath(Vector3 pos, ref Vector3 result, ref int nextIndex)
		{
			if (_path == null)
			{
				return false;
			}

			int n = _path.Nodes.Count;

			if (n == 0)
			{
				return false;
			}

			// A single node is both start and goal, and next index 0 makes callers treat it as
			// still ahead.
			if (n == 1)
			{
				result		= _path.Nodes[0].TargetPosition;
				nextIndex	= 0;
				return true;
			}

			// snap to start
			result			= _path.Nodes[0].TargetPosition;
			float minDist	= FloorPlaneDistance(result, pos);
			// nextIndex means the first node not yet reached; n means the end has been reached.
			nextIndex		= 1;

			// snap to end
			Vector3 end		= _path.Nodes.Last().TargetPosition;
			var endDist		= FloorPlaneDistance(end, pos);

			if (endDist < minDist)
			{
				result		= end;
				nextIndex	= n;
				minDist		= endDist;
			}

			// snap to any segment, if nearest

			int k = 0;

			for (int p = 1; p < n; p++)
			{
				Vector3 a		= _path.Nodes[k].TargetPosition;
				Vector3 b		= _path.Nodes[p].TargetPosition;

				Vector3 seg		= b -  a;
				Vector3 dir		= pos - a;

				// Projects onto the segment and clamps to its ends; the comparison below uses
				// floor distance.
				float advance	= Mathf.Clamp(Vector3.Dot(dir, seg.normalized), 0, seg.magnitude);

				Vector3 cand	= a + seg.normalized * advance;

				float dist		= FloorPlaneDistance(cand, pos);

				// Strict comparison keeps the earlier candidate on ties, so the start point wins
				// over an equal segment point.
				if  (dist < minDist)
				{
					result		= cand;
					nextIndex	= p;
					minDist		= dist;
				}

				k++;
			}

			return true;
		}

		//------------------------------------------------------------
	}
}
