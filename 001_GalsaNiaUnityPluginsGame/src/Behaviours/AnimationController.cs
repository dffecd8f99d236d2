/*
 * Blends walk, idle-look and turn-in-place clips on a legacy Animation component, and can move the
 * object by the motion of a named bone. Start builds AnimationMultiTweener blends keyed by
 * direction, speed or turn angle. It registers them as the Move, Idle and Special states of an
 * AnimationQueue and links those states with transition sets. Each Update copies the public blend
 * inputs into the tweeners and queues TargetState when it differs from the current state. Weight
 * is added only while Play is set. Outside Idle, LateUpdate measures the bone's motion over the
 * last frame and applies it to the transform.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.SceneObjects.Animation;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[RequireComponent (typeof(Animation))]
	public class AnimationController : MonoBehaviour
	{
		public AnimationClip WalkLeft;
		public  AnimationClip WalkSlow;
		public  AnimationClip WalkFast;
		public AnimationClip WalkRight;
		public  AnimationClip Idle;
		public  AnimationClip LookLeft;
		public AnimationClip LookRight;
		public  AnimationClip TranstionWalkToIdleLeft;
		public  AnimationClip TranstionWalkToIdleRight;
		
		public  AnimationClip TransitionIdleToWalk;
		
		public AnimationClip TransitionIdleToWalkTurnRight0;
		public AnimationClip TransitionIdleToWalkTurnRight90A;
		public AnimationClip TransitionIdleToWalkTurnRight90B;
		public AnimationClip TransitionIdleToWalkTurnRight180;
		
		public AnimationClip TransitionIdleToWalkTurnLeft0;
		public AnimationClip TransitionIdleToWalkTurnLeft90;
		public AnimationClip TransitionIdleToWalkTurnLeft180;
		
		public AnimationClip StandTurn180Degree;
		
		/// <summary>
		/// Queued once in Start. Update queues it again whenever the queue's current state differs
		/// from it.
		/// </summary>
		public AnimationQueue.MotionState TargetState = AnimationQueue.MotionState.Idle;
		
		// walking. in [0,1]
		public float WalkSpeed;
		
		// walking left and right. in [-1,1]
		public float WalkDirection;
		/// <summary>
		/// Turn angle in degrees for the start-walk blend, keyed from -180 to 180.
		/// </summary>
		public float StartWalkDirection;
		
		// looking left and right. in [-1,1]
		public float LookDirection;
		
		// special movement
 		public float TimeScale = 1f;
		public bool Play;
		public bool ApplySceneMovement;
		public string SceneMovementBone = "Dummy01";
		
		// cached properties
		private float _slowSpeed = 0.64f;
		private float _fastSpeed = 1.7919999f;
		private float _slowDistance = 0.5f;
		private float _fastDistance = 1.4f;
		private float _stopDistance= 0.42f;
		private Animation _anim;	
		private bool _playing;
		
		private AnimationQueue _rootSequence;
		private AnimationTransitionSet _stopWalkTransition;
		private AnimationTransitionSet _startWalkTransition;
		private AnimationTransitionSet _idleToSpecialTransition;
		private AnimationTransitionSet _specialToIdleTransition;
		
		private AnimationMultiTweener _lookDirTweener;
		private AnimationMultiTweener _walkDirTweener;
		private AnimationMultiTweener _walkSpeedTweener;
		private AnimationMultiTweener _startWalkTweener;
		
		private float _lastAnimationTime;

		public AnimationQueue.MotionState CurrentState
		{
			get { return _rootSequence.CurrentState; }
		}
		
		public float CurrentSpeed
		{
			// Interpolates linearly between the slow and fast walk speeds. WalkSpeed 0.5 gives
			// 0.32 + 0.896 = 1.216.
			get{return _slowSpeed*(1-this.WalkSpeed)+_fastSpeed*this.WalkSpeed;}
		}
		
		public float EstimatedStopDistance
		{
			get
			{
				var fastAnim = this._anim[this.WalkFast.name];
				// The fast walk's phase within its cycle is folded into [0, 0.5]. A normalized
				// time of 2.7 gives 0.7, then 0.2, and with WalkSpeed 0 the result is 0.2 × 0.5 +
				// 0.42 = 0.52.
				var t = fastAnim.normalizedTime % 1f;
				if (t>0.5)
					t -= 0.5f;
				return t*(this._slowDistance*(1-this.WalkSpeed)+this._fastDistance*this.WalkSpeed)+this._stopDistance;
			}
		}
		
		public float MaxStopDistance
		{
			get
			{
				// Upper bound of EstimatedStopDistance, using the folded phase at its maximum of
				// 0.5. WalkSpeed 1 gives 0.5 × 1.4 + 0.42 = 1.12.
				return 0.5f*(this._slowDistance*(1-this.WalkSpeed)+this._fastDistance*this.WalkSpeed)+this._stopDistance;
			}
		}
		
		public void Start()
		{
			// Start reads every clip field, and the clip names select the Animation states, so all
			// clips must be assigned before it runs.
			this._anim = this.GetComponent<Animation>();
			
			// playback structure is as follows:
			/*
			 * rootsequence
			 *   -Motion
			 *     -walk_left - <turn||walk> - walk_right
			 *   -Idle
			 *     -look_left - looking - look_right
			 *   -Special
			 *     -special_turn_180
			 */ 
			
			this._lookDirTweener = new AnimationMultiTweener(this._anim);
			this._lookDirTweener.Add(new AnimationTreeLeaf(this.LookLeft.name,this._anim),-1f);
			this._lookDirTweener.Add(new AnimationTreeLeaf(this.Idle.name,this._anim),0f);
			this._lookDirTweener.Add(new AnimationTreeLeaf(this.LookRight.name,this._anim),1f);
			
			
			this._walkSpeedTweener = new AnimationMultiTweener(this._anim);
			this._walkSpeedTweener.Add(new AnimationTreeLeaf(this.WalkSlow.name,this._anim),0f);
			this._walkSpeedTweener.Add(new AnimationTreeLeaf(this.WalkFast.name,this._anim),1f);
			
			this._walkDirTweener = new AnimationMultiTweener(this._anim);
			this._walkDirTweener.Add(new AnimationTreeLeaf(this.WalkLeft.name,this._anim),-1f);
			// The slow/fast blend sits at the centre key of the direction blend, so straight
			// walking mixes slow and fast by WalkSpeed.
			this._walkDirTweener.Add(this._walkSpeedTweener,0f);
			this._walkDirTweener.Add(new AnimationTreeLeaf(this.WalkRight.name,this._anim),1f);
			
			this._startWalkTweener = new AnimationMultiTweener(this._anim);
			this._startWalkTweener.Add(new AnimationTreeLeaf(this.TransitionIdleToWalkTurnRight0.name,this._anim),0f);
			// Keys 0.001 apart place two clips at almost the same angle. This applies to the two
			// 90-degree right turns and to the zero-angle right and left turns at 0 and -0.001.
			this._startWalkTweener.Add(new AnimationTreeLeaf(this.TransitionIdleToWalkTurnRight90A.name,this._anim),90f-0.001f);
			this._startWalkTweener.Add(new AnimationTreeLeaf(this.TransitionIdleToWalkTurnRight90B.name,this._anim),90f);
			this._startWalkTweener.Add(new AnimationTreeLeaf(this.TransitionIdleToWalkTurnRight180.name,this._anim),180-0.001f);
			this._startWalkTweener.Add(new AnimationTreeLeaf(this.TransitionIdleToWalkTurnLeft0.name,this._anim),-0.001f);
			this._startWalkTweener.Add(new AnimationTreeLeaf(this.TransitionIdleToWalkTurnLeft90.name,this._anim),-90f);
			this._startWalkTweener.Add(new AnimationTreeLeaf(this.TransitionIdleToWalkTurnLeft180.name,this._anim),-180.0f);
			
			// Assigned here because the Special state registered below uses it.
			this._specialAnimation = new AnimationTreeLeaf(this.StandTurn180Degree.name,this._anim);
			
			// setup transition
			this._rootSequence = new AnimationQueue(this._anim);
			this._rootSequence.Add(AnimationQueue.MotionState.Move,this._walkDirTweener);
			this._rootSequence.Add(AnimationQueue.MotionState.Idle,this._lookDirTweener);
			this._rootSequence.Add(AnimationQueue.MotionState.Special,this._specialAnimation);
			this._rootSequence.Queue(this.TargetState);
			
			this._idleToSpecialTransition = new AnimationTransitionSet(this._anim);
			this._idleToSpecialTransition.AddTransition(null,0,float.MaxValue);
			this._rootSequence.AddTransition(AnimationQueue.MotionState.Idle,AnimationQueue.MotionState.Special,this._idleToSpecialTransition);
			
			
			this._specialToIdleTransition = new AnimationTransitionSet(this._anim);
			this._specialToIdleTransition.AddTransition(null, this.StandTurn180Degree.length);
			this._rootSequence.AddTransition(AnimationQueue.MotionState.Special,AnimationQueue.MotionState.Idle,this._specialToIdleTransition);
			
			this._stopWalkTransition = new AnimationTransitionSet(this._anim);
			this._stopWalkTransition.AddTransition(new AnimationTreeLeaf(this.TranstionWalkToIdleLeft.name,this._anim),0.5f*this.TranstionWalkToIdleLeft.length);
			this._stopWalkTransition.AddTransition(new AnimationTreeLeaf(this.TranstionWalkToIdleRight.name,this._anim),0);
			this._rootSequence.AddTransition(AnimationQueue.MotionState.Move,AnimationQueue.MotionState.Idle,this._stopWalkTransition);
			
			this._startWalkTransition = new AnimationTransitionSet(this._anim);
			this._startWalkTransition.AddTransition(this._startWalkTweener,0,float.MaxValue);
			this._rootSequence.AddTransition(AnimationQueue.MotionState.Idle,AnimationQueue.MotionState.Move,this._startWalkTransition);
			
		}
		
		public void SetMoveCycleTime(float t)
		{
			// All four walk clips get the same time so the blended cycles stay in step.
			this._anim[this.WalkLeft.name].time = t;
			this._anim[this.WalkRight.name].time = t;
			this._anim[this.WalkSlow.name].time = t;
			this._anim[this.WalkFast.name].time = t;
		}
		
		private void EnableAnimations()
		{
		}

		
		// Update is called once per frame
		public void Update ()
		{
			// transition check
			if (this.TargetState!=this._rootSequence.CurrentState)
			    this._rootSequence.Queue(this.TargetState);
			
			// determine if we are playing or not
			if (this.Play && !this._playing)
			{
				// When Play switches on, the animation clock and the walk cycle restart.
				// LateUpdate's first step is then measured from this moment.
				Debug.Log("Start playing!");
				// we just started, reset all animations of interest
				this._lastAnimationTime = Time.time;
				this.SetMoveCycleTime(0);
				this.EnableAnimations();
				
				this._playing = true;				
			}
			else if (!this.Play && this._playing)
			{
				Debug.Log("Stop playing!");
				this._playing = false;
			}
			
			// update property values
			this._lookDirTweener.TweenValue = this.LookDirection;
			this._walkSpeedTweener.TweenValue = this.WalkSpeed;
			this._walkDirTweener.TweenValue = this.WalkDirection;
			this._startWalkTweener.TweenValue = this.StartWalkDirection;
			// Weights are cleared every frame and 1 is added back only while playing.
			this._rootSequence.ClearWeight();
			
			if (this._playing)
			{
				// apply sequence
				this._rootSequence.AddWeight(1f);
			}
		}
		
		private void PrintClampedAnimationTime(AnimationState animState, float dt)
		{
			var t = animState.time % animState.length;
			Debug.Log("ANIMATION: "+animState.name+" @"+t+" subbing "+dt);
		}
		
		public void LateUpdate()
		{
			// apply dummy changes if playing standard motion animation
			
			var time = Time.time;
			// Game time since the previous LateUpdate, or since playback last started.
			var dt = time-this._lastAnimationTime;
			this._lastAnimationTime = time;
			
			// Motion is taken only while the queue does not report IsDirty and the state is not
			// Idle.
			if (!this._rootSequence.IsDirty && this._rootSequence.CurrentState != AnimationQueue.MotionState.Idle)
				this.ApplyDummyChanges(dt);
		}
		
		private void ApplyDummyChanges(float dt)
		{
			// Looked up by name on every call. It is used only when ApplySceneMovement is set.
			var bone = this.transform.Find(this.SceneMovementBone);
			if (this.ApplySceneMovement)
			{
				// don't apply scene movement if there is any animation hitting the cycle endpoint
				foreach (AnimationState animState in this._anim)
				{
					if (animState.enabled && animState.weight>0)
					{
						// When t ≤ dt, stepping this state back by dt would land in the previous
						// cycle. The frame is skipped so it does not measure a jump across the
						// loop point.
						var t = animState.time%animState.length;
						if (t<=dt)
							return;
					}
				}
			
				// Each active state is stepped back by dt and sampled, then stepped forward again
				// and sampled. This gives the bone's pose one frame apart.
				foreach (AnimationState animState in this._anim)
				{
					if (animState.enabled && animState.weight>0)
						animState.time -= dt;
				}
				
				this._anim.Sample();
				var fromPos = bone.position;
				var fromRot = bone.localRotation;
				
				foreach (AnimationState animState in this._anim)
				{
					if (animState.enabled && animState.weight>0)
						animState.time += dt;
				}
				
				this._anim.Sample();
				var toPos = bone.position;
				var toRot = bone.localRotation;
				var rotation = toRot*Quaternion.Inverse(fromRot);
				
				// do rotation (do it now, not in inverse-order, DUH!)
				this.transform.localRotation *= rotation;
				
				// do position
				var distance = (toPos-fromPos).magnitude;
				// Only the length of the bone's displacement is used. Translate works in local
				// space by default, so the object moves that far along its own forward axis, after
				// the rotation above.
				this.transform.Translate(0,0,distance);
			}
		}
		
		/// <summary>
		/// Turn-in-place leaf built in Start and registered as the Special state.
		/// </summary>
		public AnimationTreeLeaf _specialAnimation { get; set; }
		
		internal void TurnAround()
		{
			// Queues the turn and then a return to Idle. Update still queues TargetState whenever
			// it differs from the current state.
			this._rootSequence.Queue(AnimationQueue.MotionState.Special);
			this._rootSequence.Queue(AnimationQueue.MotionState.Idle);
		}
        
    }
}
