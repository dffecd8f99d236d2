// Stand-in for the Unity engine: the Mecanim Animator (parameters, per-layer current/next state advanced over frames, sending their clips' events, target matching, a small locomotion rule table with root motion).
//
// Locomotion rules (layer 0, checked every frame step after the state times advance, only while
// the layer is not in a cross-fade and its current state is none or one of the states below; the
// names are those the game's Mecanim wrapper sets and waits for):
//
//   from                    when                         to
//   (none) / Idle           bool StartWalk               Move
//   Move                    bool TurnAround              TurnAround
//   Move                    bool StopWalk                Stop Left Foot
//   TurnAround              played once, StopWalk        Stop Left Foot
//   TurnAround              played once, else            Move
//   Stop Left Foot          bool StartWalk               Move
//   Stop Left Foot          bool TurnAround              TurnAround
//   Stop Left Foot          played once                  Idle
//   (none) / Idle           bool StandTurn               StandTurn
//   (none) / Idle           bool SmallStep               SmallStepLeft (Strafe < 0), else SmallStepRight
//   StandTurn, SmallStep*   played once                  Idle
//
// "Played once" is normalized time >= 1 (the state's clip length, else 1 s). A state entered by a
// rule starts at time 0. The gesture/posture states have no rule.
//
// Root motion (the one motion rule), per frame step of dt seconds (times Animator.speed):
//   Move, Stop Left Foot:  deltaPosition = forward * Speed * WalkMetresPerSecond * dt,
//                          yaw = Dir * TurnDegreesPerSecond * dt (Move),
//                          yaw = TurnDir * 180 * dt / length (Stop Left Foot: the stop turns by
//                          TurnDir half-turns over the clip);
//   TurnAround:            no translation, yaw = 180 * dt / length, to the side of Dir's sign
//                          (right when Dir >= 0);
//   StandTurn:             no translation, yaw = TurnDir * 180 * dt / length (TurnDir half-turns
//                          over the clip);
//   SmallStepLeft/Right:   deltaPosition = (right * Strafe + forward * Step) * SmallStepMetres
//                          * dt / length, no yaw;
//   any other state:       zero.
// Positive yaw turns clockwise seen from above (to the right). With applyRootMotion (true by
// default, as on a new Animator) the delta is added to the transform in the same step; the game's
// scripts have no OnAnimatorMove, so nothing else consumes it.

using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Animator holder. It keeps parameters and layer weights as told; each layer has the state
    /// last played (Play/CrossFade) whose normalized time advances every frame by
    /// deltaTime * speed / length, the length being that of the clip the controller names for the
    /// state, else 1 s. A CrossFade keeps the layer in transition for its duration (normalized to
    /// the current state's length, as in Unity 4), then the next state becomes current. Layer 0 also
    /// follows the locomotion rule table at the top of this file and gives its states root motion;
    /// there is no skeleton and no blending.
    /// </summary>
    public class Animator : Behaviour
    {
        private const string BaseLayerName = "Base Layer";

        /// <summary>Stand-in: metres per second of the Move state at Speed 1.</summary>
        public const float WalkMetresPerSecond = 1f;

        /// <summary>Stand-in: degrees per second of the Move state's turn at Dir 1.</summary>
        public const float TurnDegreesPerSecond = 180f;

        /// <summary>Stand-in: metres of a small step at Step or Strafe 1 (the Mecanim wrapper's default StepRatio maps 1/8 m to 1).</summary>
        public const float SmallStepMetres = 0.125f;

        private const string IdleState = "Idle";
        private const string MoveState = "Move";
        private const string StopState = "Stop Left Foot";
        private const string TurnAroundState = "TurnAround";
        private const string StandTurnState = "StandTurn";
        private const string StepLeftState = "SmallStepLeft";
        private const string StepRightState = "SmallStepRight";

        // Names seen by the stand-in (Play, IsName, controllers), so Play(hash) can find the
        // state's name again.
        private static readonly Dictionary<int, string> _knownNames = new Dictionary<int, string>();

        private static uint[] _crcTable;

        private sealed class StateRecord
        {
            public int FullHash;
            public int ShortHash;
            public string ShortName;
            public float Length = 1f;
            public float NormalizedTime;
            public AnimationClip Clip;

            public AnimatorStateInfo ToInfo()
            {
                return new AnimatorStateInfo(FullHash, ShortHash, NormalizedTime, Length);
            }
        }

        private sealed class Layer
        {
            public StateRecord Current;
            public StateRecord Next;
            public float TransitionElapsed;
            public float TransitionDuration;
            public float Weight;
        }

        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<int, Layer> _layers = new Dictionary<int, Layer>();
        private RuntimeAnimatorController _controller;
        private float _speed = 1f;
        private bool _applyRootMotion = true;
        private Vector3 _deltaPosition;
        private Quaternion _deltaRotation = Quaternion.identity;

        private bool _matching;
        private Vector3 _matchPosition;
        private Quaternion _matchRotation;
        private AvatarTarget _matchBodyPart;
        private MatchTargetWeightMask _matchMask;
        private float _matchStart;
        private float _matchEnd;
        private int _matchStateHash;

        private Vector3 _lookAtPosition;
        private float _lookAtWeight;
        private float _lookAtBodyWeight;
        private float _lookAtHeadWeight = 1f;
        private float _lookAtEyesWeight;
        private float _lookAtClampWeight = 0.5f;

        public Animator()
        {
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _controller; }
            set
            {
                _controller = value;
                if (value == null)
                {
                    return;
                }

                // A state entered before keeps its time; its length follows the new clips.
                foreach (Layer layer in _layers.Values)
                {
                    RefreshLength(layer.Current);
                    RefreshLength(layer.Next);
                }

                string defaultState = value.DefaultState;
                if (defaultState != null && GetLayer(0).Current == null)
                {
                    Enter(0, defaultState, 0f);
                }
            }
        }

        public float speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        /// <summary>
        /// The controller's layer count (1 without a controller, since the stand-in plays states
        /// on layer 0 even then).
        /// </summary>
        public int layerCount
        {
            get { return _controller != null ? _controller.LayerCount : 1; }
        }

        /// <summary>
        /// Whether the frame step adds the root motion to the transform (true, as on a new
        /// Animator).
        /// </summary>
        public bool applyRootMotion
        {
            get { return _applyRootMotion; }
            set { _applyRootMotion = value; }
        }

        /// <summary>
        /// Root motion of the last frame step (world space), by the rule at the top of this file.
        /// </summary>
        public Vector3 deltaPosition
        {
            get { return _deltaPosition; }
        }

        /// <summary>
        /// Root rotation change of the last frame step (a yaw).
        /// </summary>
        public Quaternion deltaRotation
        {
            get { return _deltaRotation; }
        }

        /// <summary>
        /// The root position: the transform's own position (a finished target match has already
        /// been applied to it).
        /// </summary>
        public Vector3 rootPosition
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rootRotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public bool isMatchingTarget
        {
            get { return _matching; }
        }

        /// <summary>
        /// Hash of a name, as Unity computes it (CRC-32 of the UTF-8 bytes).
        /// </summary>
        public static int StringToHash(string name)
        {
            if (name == null)
            {
                return 0;
            }

            if (_crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                _crcTable = table;
            }

            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return unchecked((int)(crc ^ 0xFFFFFFFFu));
        }

        // ---- parameters -------------------------------------------------------------------

        public void SetBool(string name, bool value)
        {
            if (name != null)
            {
                _bools[name] = value;
            }
        }

        public bool GetBool(string name)
        {
            bool value;
            return name != null && _bools.TryGetValue(name, out value) && value;
        }

        public void SetFloat(string name, float value)
        {
            if (name != null)
            {
                _floats[name] = value;
            }
        }

        /// <summary>
        /// Moves the parameter toward value with time constant dampTime over deltaTime
        /// (exponential approach; dampTime 0 sets it at once).
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            if (name == null)
            {
                return;
            }
            if (dampTime <= 0f)
            {
                _floats[name] = value;
                return;
            }
            float current = GetFloat(name);
            float factor = (float)System.Math.Exp(-deltaTime / dampTime);
            _floats[name] = value + (current - value) * factor;
        }

        public float GetFloat(string name)
        {
            float value;
            return name != null && _floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            GetLayer(layerIndex).Weight = weight;
        }

        public float GetLayerWeight(int layerIndex)
        {
            return GetLayer(layerIndex).Weight;
        }

        // ---- states ---------------------------------------------------------------------

        /// <summary>
        /// Makes the state current on the layer (layer -1: layer 0) and ends any transition.
        /// normalizedTime NegativeInfinity keeps the time of a state that is already current,
        /// else starts at 0. stateName may be bare ("Idle") or a full path ("Base Layer.Idle").
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateName == null)
            {
                return;
            }
            Enter(layer < 0 ? 0 : layer, stateName, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string name;
            if (_knownNames.TryGetValue(stateNameHash, out name))
            {
                Play(name, layer, normalizedTime);
                return;
            }

            // A hash the stand-in never saw as a name: the state is kept by hash only (length 1 s).
            int index = layer < 0 ? 0 : layer;
            Layer l = GetLayer(index);
            float start = StartTime(l.Current, stateNameHash, normalizedTime);
            l.Current = new StateRecord { FullHash = stateNameHash, NormalizedTime = start };
            l.Next = null;
        }

        /// <summary>
        /// Starts a transition to the state lasting transitionDuration (a fraction of the current
        /// state's length, as in Unity 4); the layer is in transition until it ends.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateName == null)
            {
                return;
            }

            int index = layer < 0 ? 0 : layer;
            Layer l = GetLayer(index);
            float seconds = transitionDuration * (l.Current != null ? l.Current.Length : 1f);
            if (l.Current == null || seconds <= 0f)
            {
                Enter(index, stateName, normalizedTime);
                return;
            }

            StateRecord next = MakeRecord(index, stateName);
            next.NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            l.Next = next;
            l.TransitionElapsed = 0f;
            l.TransitionDuration = seconds;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l;
            if (_layers.TryGetValue(layerIndex, out l) && l.Current != null)
            {
                return l.Current.ToInfo();
            }
            return new AnimatorStateInfo();
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            Layer l;
            if (_layers.TryGetValue(layerIndex, out l) && l.Next != null)
            {
                return l.Next.ToInfo();
            }
            return new AnimatorStateInfo();
        }

        public bool IsInTransition(int layerIndex)
        {
            Layer l;
            return _layers.TryGetValue(layerIndex, out l) && l.Next != null;
        }

        // ---- target matching and look-at --------------------------------------------------

        /// <summary>
        /// Starts matching unless a match runs. The match lasts until layer 0's current state
        /// passes targetNormalizedTime (or the state changes); then the transform is moved to the
        /// target by the weight mask.
        /// </summary>
        public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime = 1f)
        {
            if (_matching)
            {
                return;
            }
            _matching = true;
            _matchPosition = matchPosition;
            _matchRotation = matchRotation;
            _matchBodyPart = targetBodyPart;
            _matchMask = weightMask;
            _matchStart = startNormalizedTime;
            _matchEnd = targetNormalizedTime;
            Layer l = GetLayer(0);
            _matchStateHash = l.Current != null ? l.Current.FullHash : 0;
        }

        /// <summary>
        /// Ends a running match; with completeMatch the transform is moved to the target.
        /// </summary>
        public void InterruptMatchTarget(bool completeMatch = true)
        {
            if (!_matching)
            {
                return;
            }
            _matching = false;
            if (completeMatch)
            {
                ApplyMatch();
            }
        }

        public void SetLookAtPosition(Vector3 lookAtPosition)
        {
            _lookAtPosition = lookAtPosition;
        }

        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f)
        {
            _lookAtWeight = weight;
            _lookAtBodyWeight = bodyWeight;
            _lookAtHeadWeight = headWeight;
            _lookAtEyesWeight = eyesWeight;
            _lookAtClampWeight = clampWeight;
        }

        /// <summary>
        /// Advances the animator by deltaTime, like one frame.
        /// </summary>
        public void Update(float deltaTime)
        {
            Advance(deltaTime);
        }

        // ---- stand-in (host side) read-back --------------------------------------------------

        /// <summary>Stand-in (host side): the last look-at position set.</summary>
        public Vector3 LookAtPosition
        {
            get { return _lookAtPosition; }
        }

        /// <summary>Stand-in (host side): the look-at weights set last (weight, body, head, eyes, clamp).</summary>
        public float[] LookAtWeights
        {
            get { return new float[] { _lookAtWeight, _lookAtBodyWeight, _lookAtHeadWeight, _lookAtEyesWeight, _lookAtClampWeight }; }
        }

        /// <summary>Stand-in (host side): target position of the running or last match.</summary>
        public Vector3 MatchPosition
        {
            get { return _matchPosition; }
        }

        /// <summary>Stand-in (host side): target rotation of the running or last match.</summary>
        public Quaternion MatchRotation
        {
            get { return _matchRotation; }
        }

        /// <summary>Stand-in (host side): body part of the running or last match.</summary>
        public AvatarTarget MatchBodyPart
        {
            get { return _matchBodyPart; }
        }

        /// <summary>Stand-in (host side): normalized start time of the running or last match.</summary>
        public float MatchStartTime
        {
            get { return _matchStart; }
        }

        // ---- frame --------------------------------------------------------------------

        internal override void EngineFrame(float deltaTime)
        {
            Advance(deltaTime);
        }

        internal static void RegisterName(string name)
        {
            if (name == null)
            {
                return;
            }
            _knownNames[StringToHash(name)] = name;
            int dot = name.LastIndexOf('.');
            if (dot >= 0 && dot < name.Length - 1)
            {
                string shortName = name.Substring(dot + 1);
                _knownNames[StringToHash(shortName)] = shortName;
            }
            else
            {
                string fullName = BaseLayerName + "." + name;
                _knownNames[StringToHash(fullName)] = fullName;
            }
        }

        private void Advance(float deltaTime)
        {
            float dt = deltaTime * _speed;
            foreach (Layer l in _layers.Values)
            {
                AdvanceState(l.Current, dt);
                if (l.Next != null)
                {
                    AdvanceState(l.Next, dt);
                    l.TransitionElapsed += dt;
                    if (l.TransitionElapsed >= l.TransitionDuration)
                    {
                        l.Current = l.Next;
                        l.Next = null;
                        l.TransitionElapsed = 0f;
                        l.TransitionDuration = 0f;
                    }
                }
            }

            if (_matching)
            {
                Layer baseLayer = GetLayer(0);
                StateRecord current = baseLayer.Current;
                int hash = current != null ? current.FullHash : 0;
                if (hash != _matchStateHash)
                {
                    // The state changed under the match: it is dropped.
                    _matching = false;
                }
                else if (current == null || current.NormalizedTime >= _matchEnd)
                {
                    _matching = false;
                    ApplyMatch();
                }
            }

            FollowRules();
            RootMotion(dt);
        }

        // ---- locomotion rules and root motion (table at the top of the file) ----------------

        private void FollowRules()
        {
            Layer l = GetLayer(0);
            if (l.Next != null)
            {
                return;
            }

            StateRecord current = l.Current;
            string name = current != null ? current.ShortName : null;
            bool played = current != null && current.NormalizedTime >= 1f;
            string to = null;
            if (current == null || name == IdleState)
            {
                // A state kept by hash only (Play with an unknown hash) is no locomotion state.
                if (current == null || current.FullHash == StringToHash(BaseLayerName + "." + IdleState))
                {
                    to = GetBool("StartWalk") ? MoveState : GetBool("StandTurn") ? StandTurnState
                        : GetBool("SmallStep") ? (GetFloat("Strafe") < 0f ? StepLeftState : StepRightState) : null;
                }
            }
            else if (name == StandTurnState || name == StepLeftState || name == StepRightState)
            {
                to = played ? IdleState : null;
            }
            else if (name == MoveState)
            {
                to = GetBool("TurnAround") ? TurnAroundState : GetBool("StopWalk") ? StopState : null;
            }
            else if (name == TurnAroundState)
            {
                to = played ? (GetBool("StopWalk") ? StopState : MoveState) : null;
            }
            else if (name == StopState)
            {
                to = GetBool("StartWalk") ? MoveState : GetBool("TurnAround") ? TurnAroundState : played ? IdleState : null;
            }

            if (to != null)
            {
                Enter(0, to, 0f);
            }
        }

        private void RootMotion(float dt)
        {
            _deltaPosition = Vector3.zero;
            _deltaRotation = Quaternion.identity;
            Layer l = GetLayer(0);
            StateRecord current = l.Current;
            if (current == null || dt <= 0f)
            {
                return;
            }

            float length = current.Length > 0f ? current.Length : 1f;
            float yaw = 0f;
            float metres = 0f;
            Vector3 step = Vector3.zero;
            if (current.ShortName == MoveState)
            {
                metres = GetFloat("Speed") * WalkMetresPerSecond * dt;
                yaw = GetFloat("Dir") * TurnDegreesPerSecond * dt;
            }
            else if (current.ShortName == StopState)
            {
                metres = GetFloat("Speed") * WalkMetresPerSecond * dt;
                yaw = GetFloat("TurnDir") * 180f * dt / length;
            }
            else if (current.ShortName == TurnAroundState)
            {
                yaw = (GetFloat("Dir") < 0f ? -180f : 180f) * dt / length;
            }
            else if (current.ShortName == StandTurnState)
            {
                yaw = GetFloat("TurnDir") * 180f * dt / length;
            }
            else if (current.ShortName == StepLeftState || current.ShortName == StepRightState)
            {
                step = new Vector3(GetFloat("Strafe"), 0f, GetFloat("Step")) * (SmallStepMetres * dt / length);
            }
            else
            {
                return;
            }

            Transform t = transform;
            _deltaPosition = t.forward * (metres + step.z) + t.right * step.x;
            _deltaRotation = Quaternion.Euler(0f, yaw, 0f);
            if (_applyRootMotion)
            {
                t.position = t.position + _deltaPosition;
                t.rotation = t.rotation * _deltaRotation;
            }
        }

        // Advances the state's time and sends the events of its clip that it passed: on every
        // pass of a looping clip, on the first pass of any other.
        private void AdvanceState(StateRecord state, float dt)
        {
            if (state == null)
            {
                return;
            }
            float length = state.Length > 0f ? state.Length : 1f;
            float before = state.NormalizedTime;
            state.NormalizedTime += dt / length;
            AnimationClip clip = state.Clip;
            if ((object)clip == null || dt <= 0f)
            {
                return;
            }
            float after = state.NormalizedTime;
            if (clip.wrapMode != WrapMode.Loop)
            {
                if (before < 1f)
                {
                    clip.SendEvents(gameObject, before * length, after >= 1f ? float.PositiveInfinity : after * length);
                }
                return;
            }
            for (float pass = Mathf.Floor(before); pass < after; pass++)
            {
                clip.SendEvents(gameObject, (Mathf.Max(before, pass) - pass) * length, (Mathf.Min(after, pass + 1f) - pass) * length);
            }
        }

        private void ApplyMatch()
        {
            Transform t = transform;
            Vector3 position = t.position;
            Vector3 w = _matchMask.positionXYZWeight;
            t.position = new Vector3(
                position.x + (_matchPosition.x - position.x) * w.x,
                position.y + (_matchPosition.y - position.y) * w.y,
                position.z + (_matchPosition.z - position.z) * w.z);
            if (_matchMask.rotationWeight > 0f)
            {
                t.rotation = Quaternion.Slerp(t.rotation, _matchRotation, _matchMask.rotationWeight);
            }
        }

        private Layer GetLayer(int index)
        {
            Layer l;
            if (!_layers.TryGetValue(index, out l))
            {
                l = new Layer();
                l.Weight = index == 0 ? 1f : 0f;
                _layers[index] = l;
            }
            return l;
        }

        private void Enter(int index, string stateName, float normalizedTime)
        {
            Layer l = GetLayer(index);
            StateRecord record = MakeRecord(index, stateName);
            record.NormalizedTime = StartTime(l.Current, record.FullHash, normalizedTime);
            l.Current = record;
            l.Next = null;
            l.TransitionElapsed = 0f;
            l.TransitionDuration = 0f;
        }

        private static float StartTime(StateRecord current, int fullHash, float normalizedTime)
        {
            if (!float.IsNegativeInfinity(normalizedTime))
            {
                return normalizedTime;
            }
            return current != null && current.FullHash == fullHash ? current.NormalizedTime : 0f;
        }

        private StateRecord MakeRecord(int layerIndex, string stateName)
        {
            string shortName;
            string fullName;
            int dot = stateName.LastIndexOf('.');
            if (dot >= 0 && dot < stateName.Length - 1)
            {
                shortName = stateName.Substring(dot + 1);
                fullName = stateName;
            }
            else
            {
                shortName = stateName;
                fullName = LayerName(layerIndex) + "." + stateName;
            }

            RegisterName(fullName);
            RegisterName(shortName);

            StateRecord record = new StateRecord();
            record.ShortName = shortName;
            record.ShortHash = StringToHash(shortName);
            record.FullHash = StringToHash(fullName);
            RefreshLength(record);
            return record;
        }

        private void RefreshLength(StateRecord record)
        {
            if (record == null || record.ShortName == null)
            {
                return;
            }
            AnimationClip clip = _controller != null ? _controller.FindStateClip(record.ShortName) : null;
            record.Clip = clip;
            record.Length = clip != null && clip.length > 0f ? clip.length : 1f;
        }

        private static string LayerName(int layerIndex)
        {
            return layerIndex == 0 ? BaseLayerName : "Layer " + layerIndex;
        }
    }
}
