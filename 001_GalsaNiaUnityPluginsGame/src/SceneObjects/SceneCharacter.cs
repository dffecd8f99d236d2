/*
 * Wraps a character's scene GameObject and routes movement, posture, focus, animation and speech
 * audio through its avatar controller, focus controller and animation provider, any of which may
 * be missing. Most commands check for a missing controller and report Failed through the
 * completion callback instead. Posture, emotion and placement are written to the persistence store
 * as text and read back by InitState and RestorePlacement. Paths come from the scene manager's
 * FindPath. RetireFor, SpawnRetired and Activate use the manager's off positions, toggle their
 * obstacles and set the retired flag.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.SceneObjects.Pathing;
using System;
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    public class SceneCharacter : LogicSceneObjectBase, ISpeachProvider
    {
        /// <summary>
        /// This is the range passed to GetOffPosition in Activate, so only off positions within it
        /// are considered.
        /// </summary>
        private const float ACTIVATE_MAX_OP_RANGE = 1.0f;

        #region Fields;
        private IAvatarController _avatarCtrl = null;
        private FocusController _focusController = null;

        protected AudioSource _speechSource;
        /// <summary>
        /// This buffer is reused between GetCurrentAudioLevel calls and is reallocated only when
        /// the required sample count changes.
        /// </summary>
        private float[] _sampleBuffer;
        /// <summary>
        /// Set by RetireFor and SpawnRetired, and cleared by Activate.
        /// </summary>
        private bool _retired;
        #endregion

        #region Constructors & init
        public SceneCharacter(SceneManager manager, Character asset, SceneObjectIdentifier identifier)
            : base(manager, asset, identifier)
        {
            // The controller is looked up by interface type and cast with as, so it is null when
            // no component implements IAvatarController.
            this._avatarCtrl = this.GameObject.GetComponent(typeof(IAvatarController)) as IAvatarController;
            this._focusController = this.GameObject.GetComponent<FocusController>();

            // Each CharacterBehaviour on the object gets this character as its Owner; Destroy sets
            // the owners back to null.
            var behaviours = this.GameObject.GetComponents<CharacterBehaviour>();
            foreach (var behaviour in behaviours)
                behaviour.Owner = this;
        }

        /// <summary>
        /// Restores posture and emotion only when the persistence store has an entry for them, so a
        /// fresh state keeps the controller defaults.
        /// </summary>
        internal override void InitState(string currentSceneId, PersistenceState persistence)
        {
            base.InitState(currentSceneId, persistence);

            if (persistence.HasData("posture"))
                this.SetPosture(persistence.GetData("posture", "value", (String)null));
            #pragma warning disable 0612
            if (persistence.HasData("emotion"))
                this.SetEmotion(persistence.GetData("emotion", "value", (String)null));
            #pragma warning restore 0612
        }
        #endregion

        public Character Character { get { return this._asset as Character; } }
        /// <summary>
        /// This is false outside the "default" visual state, and also when there is no avatar
        /// controller, regardless of the controller's own mobility flag.
        /// </summary>
        public bool IsMobile
        {
            get
            {
                if (this.Character.GetVisualState() != "default")
                    return false;
                return this._avatarCtrl == null ? false : this._avatarCtrl.IsMobile;
            }
        }

        /// <summary>
        /// Position is saved in the "default" visual state and while a local animation is playing,
        /// but not in any other visual state.
        /// </summary>
        public bool SerializePosition { get { 
            string state = this.Character.GetVisualState();
            if (state == "default")
                return true;

            // one shot ?
            if (_animationProvider != null && _animationProvider.IsPlayingLocalAnimation())
                return true;

            return false;
        } }
        public bool IsMoving { get { return this._avatarCtrl == null ? false : this._avatarCtrl.IsWalking; } }
        public bool IsIdle { get { return this._avatarCtrl == null ? false : this._avatarCtrl.IsIdle; } }
        /// <summary>
        /// With no avatar controller this reports true. Otherwise it is true only in the
        /// PlayAnimation motion state.
        /// </summary>
        public bool IsPlayingSpecialAnimation
        {
            get
            {
                if (this._avatarCtrl == null)
                    return true;

                MotionState motionState = this._avatarCtrl.GetMotionState();

                switch (motionState)
                {
                    case MotionState.PlayAnimation:
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// This calls GetSpeechSource, so reading it can create the speech audio source as a side
        /// effect.
        /// </summary>
        public bool IsTalking
        { 
            get
            {
                AudioSource audioSource = this.GetSpeechSource();
                return audioSource != null && audioSource.clip != null && audioSource.isPlaying;
            }
        }
        public bool IsRetired { get { return this._retired; } }

        /// <summary>
        /// Lazily creates the speech source on first use and returns null while the GameObject is
        /// gone.
        /// </summary>
        public AudioSource GetSpeechSource()
        {
            if (this.GameObject == null)
                return null;

            if (this._speechSource == null)
            {
                // The prefab instance is created before the FocusTarget lookup and is destroyed
                // again in the else branch if no target is found.
                var speechSourceObject = UnityEngine.Object.Instantiate(Resources.Load("prefabs/audio/DefaultAudioSource")) as GameObject;
                // The source is attached to the first object tagged FocusTarget, so the speech
                // plays from that point.
                var targetSpeechObject = this.GetFirstObjectWithTag("FocusTarget");

                if (targetSpeechObject != null)
                {
                    speechSourceObject.transform.parent = targetSpeechObject.transform;
                    speechSourceObject.transform.localPosition = Vector3.zero;
                    speechSourceObject.transform.localRotation = Quaternion.identity;

                    this._speechSource = speechSourceObject.GetComponent<AudioSource>();
                    // In Unity a lower priority number means more important, on a range of 0 to
                    // 256.
                    this._speechSource.priority = 10;      

                    // Speech behaviours are bound to this provider only when a source is actually
                    // created.
                    if (this.GameObject != null)
                        foreach (ISpeachBehaviour module in this.GameObject.GetComponents<MonoBehaviour>().OfType<ISpeachBehaviour>())
                            module.SetSpeechProvider(this);
                }
                else
                {
                    // _speechSource stays null here, so the next call tries to create the source
                    // again.
                    UnityEngine.Object.Destroy(speechSourceObject);
                    Debug.LogWarning("unable create speech source for character '" + this.Identifier.AssetId + "'. Is the 'FocusTarget' missing?");
                }
            }

            return this._speechSource;
        }

        /// <summary>
        /// Returns the RMS level of roughly the last tenth of a second of speech output, capped at
        /// 1, or 0 when there is no GameObject, source or clip.
        /// </summary>
        public float GetCurrentAudioLevel()
        {
            if (this.GameObject == null)
                return 0;

            var source = GetSpeechSource();
            if (source != null && source.clip != null )
            {
                // The window length is a tenth of the clip's sample rate; for example, a 44100 Hz
                // clip gives 4410 samples.
                int sampleCount = ((Component)source).audio.clip.frequency / 10;
                if (this._sampleBuffer == null || this._sampleBuffer.Length != sampleCount)
                {
                    this._sampleBuffer = new float[sampleCount];
                }

                source.GetOutputData(this._sampleBuffer, 0);
                double sum = 0;
                foreach (float num in this._sampleBuffer)
                {
                    float a = (float)num;
                    sum += a * a;
                }
                // The RMS is the square root of the mean squared sample; for example, samples of
                // 0.5 and -0.5 give sqrt(0.25) = 0.5.
                float rmsValue = (float)Math.Sqrt(sum / sampleCount);
                return Math.Min(rmsValue, 1.0f);
            }
            return 0.0f;
        }


        /// <summary>
        /// Without an animation provider, both out values are null and the result is false.
        /// </summary>
        public bool GetAnimation(string name, out AnimationClip clip, out AnimationReference refenrece)
        {
            if (this._animationProvider == null)
            {
                clip = null;
                refenrece = null;
                return false;
            }

            return _animationProvider.GetAnimation(name, out clip, out refenrece);
        }
        
        /// <summary>
        /// Adds to the base check that the controller is idle or already playing an animation, so
        /// walking characters are refused; no controller imposes no extra limit.
        /// </summary>
        public override bool CanPlayAnimation(string animationName)
        {
            return base.CanPlayAnimation(animationName) && (this._avatarCtrl == null || (this._avatarCtrl.GetMotionState() == MotionState.Idle || this._avatarCtrl.GetMotionState() == MotionState.PlayAnimation));
        }

        /// <summary>
        /// The avatar controller is reset before the base starts the animation.
        /// </summary>
        public override void PlayAnimation(string animationName, bool force, ApplicationActionCompleteCallback onComplete)
        {
            if (this._avatarCtrl != null)
                this._avatarCtrl.Reset();

            base.PlayAnimation(animationName, force, onComplete);
        }

        /// <summary>
        /// The character is within tolerance when it is no more than 0.1 units from the animation
        /// origin and no more than 5 degrees away from its rotation. It also counts as within
        /// tolerance when no origin is known.
        /// </summary>
        private bool IsWithinAnimationTolerance(string animationName)
        {
            Vector3 originPos;
            Quaternion originRot;
            if (this._animationProvider != null && this._animationProvider.GetAnimationOrigin(animationName, out originPos, out originRot))
            {
                if (Vector3.Distance(originPos, this.GameObject.transform.position) > 0.1f)
                    return false;

                if (Quaternion.Angle(originRot, this.GameObject.transform.rotation) > 5.0f)
                    return false;

                return true;
            }
            return true;
        }

        public override void SetVisualState(string state, bool force = false, ApplicationActionCompleteCallback onComplete = null)
        {
            base.SetVisualState(state, force, onComplete);
        }
       
        /// <summary>
        /// Focus goes to the focus controller; turning is optional and uses the controller's own
        /// turn threshold.
        /// </summary>
        public void Focus(SceneObjectBase pos, bool turn = true)
        {
            if (this._focusController != null)
                this._focusController.Focus(pos);

            if (turn && this._avatarCtrl != null)
                this._avatarCtrl.SetTargetOrientation(pos.GetFocusPosition(), this._avatarCtrl.GetTurnThreshold());
        }

        public void Unfocus()
        {
            if (this._focusController != null)
                this._focusController.ClearFocus();
        }

        /// <summary>
        /// Movement is reset and any stored placement is cleared before the character is placed, so
        /// a later RestorePlacement does not undo the spawn.
        /// </summary>
        public void SpawnAt(ISpawnPoint spawnPoint, ApplicationActionCompleteCallback onComplete = null)
        {
            ResetMove();
            ClearPlacement();

            if (!this.PlaceAt(spawnPoint.Position, spawnPoint.Rotation))
            {
                if (onComplete != null) onComplete(ApplicationActionResult.Failed);
                return;
            }
            // With a target, the character walks to it with zero position tolerance and onComplete
            // is forwarded. Without a target, success is reported immediately.
            if (spawnPoint.Target != null)
                this.MoveCloseTo(spawnPoint.Target.Value, 0.0f, onComplete);
            else if (onComplete != null)
                onComplete(ApplicationActionResult.Success);
        }

        public bool PlaceAt(Transform pos)
        {
            return this.PlaceAt(pos.position, pos.rotation);
        }

        /// <summary>
        /// The controller is reset before the transform is set, and the result is true even when
        /// the GameObject is gone.
        /// </summary>
        public bool PlaceAt(Vector3 pos, Quaternion rot)
        {
            if (this._avatarCtrl != null)
                this._avatarCtrl.Reset();

            if (this.GameObject != null)
            {
                this.GameObject.transform.position = pos;
                this.GameObject.transform.rotation = rot;
            }
            return true;
        }

        public void PlaceAtAnimation(string animationName)
        {
            Vector3 pos;
            Quaternion rot;
            if (this._animationProvider != null && _animationProvider.GetAnimationOrigin(animationName, out pos, out rot))
                this.PlaceAt(pos, rot);
        }

        public bool MoveToAnimationOrigin(string animationName, ApplicationActionCompleteCallback onComplete = null)
        {
            Vector3 pos;
            Quaternion rot;
            if (this._animationProvider != null && _animationProvider.GetAnimationOrigin(animationName, out pos, out rot))
            {
                this.MovePreciseTo(pos, rot, onComplete);
                return true;
            }
            else
            {
                if (onComplete != null) onComplete(ApplicationActionResult.Failed);
                return false;
            }
        }

        /// <summary>
        /// Walks along a path to the animation origin, then forces the animation; onComplete
        /// reports the animation's end, not the arrival.
        /// </summary>
        public bool MoveToAndPlayAnimation(string animationName, ApplicationActionCompleteCallback onComplete = null,  AnimationStartedEventHanlder onStarted = null)
        {
            Vector3 pos;
            Quaternion rot;

            ApplicationActionCompleteCallback movedToAnim = null;
            if (this._avatarCtrl != null && this._animationProvider != null && _animationProvider.GetAnimationOrigin(animationName, out pos, out rot))
            {
                IAvatarController avatarCtrl = this._avatarCtrl;

                // The path is not constrained to the navmesh, so the exact origin can be reached.
                var path = this.CalculatePath(pos, false);
                float threshold = 0.0f;
                if (movedToAnim == null)
                    movedToAnim = delegate(ApplicationActionResult ar)
                    {
                        this.PlayAnimation(animationName, true, onComplete);
                        if (onStarted != null)
                            _animationProvider.RegisterAnimationStartedEvent(onStarted);
                    };


                // Target rotation and position are set after the path is assigned, with zero
                // rotation tolerance.
                avatarCtrl.MoveOnPath(path, threshold, movedToAnim);
                this._avatarCtrl.SetTargetRotation(rot, 0.0f);
                this._avatarCtrl.SetTargetPosition(pos);
                return true;
            }
            else
            {
                if (onComplete != null) onComplete(ApplicationActionResult.Failed);
                return false;
            }
        }

        /// <summary>
        /// The pending animation is cancelled by name and movement is stopped, so the arrival
        /// callback of MoveToAndPlayAnimation will not normally fire.
        /// </summary>
        public void AbortMoveToAndPlayAnimation(string AnimationName)
        {
            if(_animationProvider != null)
                _animationProvider.CancelAnimation(AnimationName);
            this.StopMove();
        }

        /// <summary>
        /// Moves along a path that is not limited to the navmesh and requires both the exact
        /// position and the exact rotation.
        /// </summary>
        public void MovePreciseTo(Vector3 targetPos, Quaternion targetRotation, ApplicationActionCompleteCallback onComplete = null)
        {
            if (!IsMobile)
            {
                if (onComplete != null) onComplete(ApplicationActionResult.Failed);
            }
            else
            {
                this._avatarCtrl.MoveOnPath(this.CalculatePath(targetPos, false), 0.0f, onComplete);
                this._avatarCtrl.SetTargetRotation(targetRotation, 0.0f);
                this._avatarCtrl.SetTargetPosition(targetPos);
            }
        }

        /// <summary>
        /// Uses a navmesh-constrained path and only needs to end within posTolerance of the target;
        /// rotation is left unchanged.
        /// </summary>
        public void MoveCloseTo(Vector3 targetPos, float posTolerance, ApplicationActionCompleteCallback onComplete = null)
        {
            if (!IsMobile)
            {
                if (onComplete != null) onComplete(ApplicationActionResult.Failed);
            }
            else
            {
                this._avatarCtrl.MoveOnPath(this.CalculatePath(targetPos, true), posTolerance, onComplete);
            }
        }

        /// <summary>
        /// Zero position tolerance, but the rotation only has to fall within rotationTolerance; the
        /// caller chooses navmesh constraint, which defaults to true.
        /// </summary>
        public void MoveCloseTo(UnityEngine.Vector3 targetPos, Quaternion targetRotation, float rotationTolerance, ApplicationActionCompleteCallback onComplete = null, bool constrainToNavmesh = true)
        {
            if (!IsMobile)
            {
                if (onComplete != null) onComplete(ApplicationActionResult.Failed);
            }
            else
            {
                this._avatarCtrl.MoveOnPath(this.CalculatePath(targetPos, constrainToNavmesh), 0.0f, onComplete);
                this._avatarCtrl.SetTargetRotation(targetRotation, rotationTolerance);
            }
        }

        public void MoveDirectly(IControllerAxisProvider axis, ApplicationActionCompleteCallback onComplete = null)
        {
            if (this._avatarCtrl != null)
            {
                this._avatarCtrl.MovePlayerDriven(axis, onComplete);
            }
            else
            {
                if (onComplete != null) onComplete(ApplicationActionResult.Failed);
            }
        }

        public void StopMove()
        {
            if (this._avatarCtrl != null)
            {
                this._avatarCtrl.StopMove();
            }
        }

        private void ResetMove()
        {
            if (this._avatarCtrl != null)
            {
                this._avatarCtrl.Reset();
            }
        }

        /// <summary>
        /// The posture is persisted even when no controller exists to apply it.
        /// </summary>
        public void SetPosture(String posture)
        {
            if (this._persistence != null)
                this._persistence.SetData("posture", "value", posture);

            if (this._avatarCtrl != null)
                this._avatarCtrl.SetPosture(posture);
        }

        /// <summary>
        /// Only stores the emotion in persistence; nothing is applied to the avatar.
        /// </summary>
        internal void SetEmotion(String emotion)
        {
            if (this._persistence != null)
            {
                this._persistence.SetData("emotion", "value", emotion);
                Debug.LogWarning("Emotion not yet implememted!");
            }
        }

        /// <summary>
        /// Stores position and forward direction as space-separated "x y z" text; for example,
        /// (1.5, 0, -2) becomes "1.5 0 -2".
        /// </summary>
        internal void StorePlacement()
        {
            Vector3 pos = this.Position;
            Vector3 forward = this.ForwardDir;

            if (this._persistence != null)
            {
                this._persistence.SetData("placement", "position", pos.x + " " + pos.y + " " + pos.z);
                this._persistence.SetData("placement", "forward", forward.x + " " + forward.y + " " + forward.z);
            }
        }

        internal void RestorePlacement()
        {
            if (this.HasPlacement())
            {
                Vector3 pos = new Vector3();
                int i = 0;
                // Each token fills the next vector component, in x, y, z order, by index.
                foreach (string s in this._persistence.GetData("placement", "position", (String)null).Split(' '))
                    pos[i++] = float.Parse(s);

                Vector3 forward = new Vector3();
                i = 0;
                foreach (string s in this._persistence.GetData("placement", "forward", (String)null).Split(' '))
                    forward[i++] = float.Parse(s);

                // The rotation is rebuilt from the stored forward vector alone, as the turn from
                // world forward to that vector.
                this.PlaceAt(pos, Quaternion.FromToRotation(Vector3.forward, forward));
            }
        }

        internal bool HasPlacement()
        {
            return this._persistence != null && this._persistence.HasData("placement");
        }

        internal void ClearPlacement()
        {
            if (this._persistence != null)
                this._persistence.ClearData("placement");
        }

        /// <summary>
        /// Uses the currently loaded level name as the scene id.
        /// </summary>
        public int GetNavLayerMask()
        {
            return GetNavLayerMask(Application.loadedLevelName);
        }
        public int GetNavLayerMask(string sceneId)
        {
            // With no Character asset the mask is 1, so only the first navigation layer bit is
            // set.
            if (null == this.Character)
                return 1;

            return (this.Character.CurrentState as CharacterState).GetNavigationFlags(sceneId);
        }

        /// <summary>
        /// Returns -1 when there is no controller to measure the distance to the target.
        /// </summary>
        public float DistanceToTarget { get { return this._avatarCtrl == null ? -1 : this._avatarCtrl.GetDistanceToTarget(); } }
        public Vector3 ForwardDir { get { return this._avatarCtrl == null ? Vector3.forward : this._avatarCtrl.GetForwardDir(); } }

        /// <summary>
        /// Sums the horizontal segment lengths and ignores height; for example, (0,0,0) to (3,5,4)
        /// counts as 5.
        /// </summary>
        private float EstimatePathLength(Vector3[] path)
        {
            float length = 0.0f;
            for (int i = 1; i < path.Length; ++i)
            {
                Vector3 diff = path[i] - path[i - 1];
                diff.y = 0;
                length += diff.magnitude;

            }

            return length;
        }

        /// <summary>
        /// Without a manager this returns an empty Path instead of searching.
        /// </summary>
        private Path CalculatePath(Vector3 target, bool constrainToNavmesh)
        {
            return this._manager == null ? new Path() : this._manager.FindPath(this, target, constrainToNavmesh);
        }

        /// <summary>
        /// Stops the animation and movement and detaches the behaviours before clearing references,
        /// so nothing drives this object once base.Destroy runs.
        /// </summary>
        internal override void Destroy()
        {
            if (this.GameObject != null && this.GameObject.GetComponent<Animator>() != null)
                this.GameObject.GetComponent<Animator>().enabled = false;

            if (this._avatarCtrl != null)
                this._avatarCtrl.SetEnabled(false);

            if (this.GameObject != null)
            {
                var behaviours = this.GameObject.GetComponents<CharacterBehaviour>();
                foreach (var behaviour in behaviours)
                {
                    if (behaviour != null)
                        behaviour.Owner = null;
                }
            }

            this._avatarCtrl = null;
            this._focusController = null;
            this._sampleBuffer = null;
            this._speechSource = null;

            base.Destroy();
        }

        /// <summary>
        /// Sends the character to the off position chosen for the new avatar and blocks that spot
        /// with an obstacle right away. It is flagged as retired even when no off position exists.
        /// </summary>
        public void RetireFor(SceneCharacter newAvatar)
        {
            if (this._manager != null)
            {
                var offPos = this._manager.GetOffPosition(this, newAvatar);
                if (offPos != null)
                {
                    //if we arrived at the target, our variables below _will_ be valid
                    //the only special handling needed would be if we already played a 
                    //retire animation...however, we do not store that information at all
                    this.MoveCloseTo(offPos.Position, offPos.Rotation, 30.0f, null, false);

                    // The obstacle is enabled when the walk starts, not when it ends.
                    this._manager.EnableObstacle(offPos);
                }
            }
            this._retired = true;
        }

        /// <summary>
        /// Teleports to the nearest off position, clearing movement and stored placement first, and
        /// enables its obstacle.
        /// </summary>
        public void SpawnRetired()
        {
            if (this._manager != null)
            {
                // warning: do not filter with range here
                // we are spawning not moving. if we have an OP 
                // in our scene then we must use it!
                var offPos = this._manager.GetOffPosition(this, Single.MaxValue);

                // The off position is tested for truth directly here, unlike the null checks in
                // RetireFor and Activate.
                if (offPos)
                {
                    this.ResetMove();
                    this.ClearPlacement();

                    this.PlaceAt(offPos.Position, offPos.Rotation);
                    this._manager.EnableObstacle(offPos);
                }
                else
                    Debug.LogWarning("[Party] ... no OP to spawn at found!");
            }
            this._retired = true;
        }

        /// <summary>
        /// Leaves the retired state by walking to the nearby off position's target with forced
        /// motion when the character is mobile.
        /// </summary>
        public void Activate()
        {
            if (this._manager != null)
            {
                var offPos = this._manager.GetOffPosition(this, ACTIVATE_MAX_OP_RANGE);
                if (offPos != null)
                {
                    // The walk uses a navmesh-constrained path and no completion callback.
                    if (offPos.Target != null && this.IsMobile)
                        this._avatarCtrl.MoveOnPathForceMotion(this.CalculatePath(offPos.Target.Value, true));

                    //we disable the obstacle no matter what.
                    this._manager.DisableObstacle(offPos);
                }
                else
                    Debug.LogWarning("[Party] ... no OP-Target found!");
            }

            // The retired flag is cleared even when no manager or off position is available.
            this._retired = false;
        }
    }
}
