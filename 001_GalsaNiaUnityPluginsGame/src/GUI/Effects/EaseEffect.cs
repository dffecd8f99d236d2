using System.Linq;

using GalsaNia.UnityPlugins.Game.GUI;
using static GalsaNia.UnityPlugins.Game.Util.EaseUtil;

namespace GalsaNia.UnityPlugins.Game.GUI.Effects
{
    /// <summary>
    /// Ease effect. Eases a numeric value and sets it on the target
    /// property.
    /// </summary>
    public class EaseEffect : AbstractEffect
    {
        /// <summary>
        /// The Continues Eased object.
        /// </summary>
        protected ContinuesEaser _easer;

        /// <summary>
        /// Start value.
        /// </summary>
        private float _from;

        /// <summary>
        /// End Value.
        /// </summary>
        private float _to = 1f;

        /// <summary>
        /// Duration.
        /// </summary>
        private float _duration = 1f;

        /// <summary>
        /// Should this effects block following transition state operations.
        /// </summary>
        private bool _blocking = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalsaNia.UnityPlugins.Game.GUI.Effects.EaseEffect"/> class.
        /// </summary>
        /// <param name="property">Target property.</param>
        /// <param name="from">From value.</param>
        /// <param name="to">To value.</param>
        /// <param name="duration">Duration.</param>
        /// <param name="blocking">Is blocking.</param>
        /// <param name="target">Target object. Not used; the target is assigned via the Target property.</param>
        public EaseEffect(string property, float from = 0f, float to = 1f, float duration = 1f, bool blocking = true, object target = null)
            : base(null, property)
        {
            // The target argument is ignored. The effect has no target until Target is assigned.
            _from = from;
            _to = to;
            _duration = duration;
            _blocking = blocking;
            // The easer reports each step through OnEaseUpdate, which writes the value to the
            // target property.
            _easer = new ContinuesEaser(OnEaseUpdate);
        }

        /// <summary>
        /// Start ease operation.
        /// </summary>
        public override void Start()
        {
            // Effects are inert until started. Calling Start again restarts from _from.
            _easer.Ease(_from, _to, _duration);
        }

        /// <summary>
        /// Cancel the ease.
        /// </summary>
        public override void Cancel()
        {
            _easer.Cancel();
        }

        /// <summary>
        /// Update the specified deltaTime.
        /// </summary>
        /// <param name="deltaTime">Change in Time.</param>
        public override void Update(float deltaTime)
        {
            _easer.Update(deltaTime);
        }

        /// <summary>
        /// Raised when easing.
        /// </summary>
        /// <param name="easer">Continous Easer.</param>
        private void OnEaseUpdate(ContinuesEaser easer)
        {
            // Property writes happen only while Update drives the easer. With no Update calls,
            // nothing changes.
            SetValue(easer.Current);
        }

        /// <summary>
        /// Returns if the target property is still animated.
        /// </summary>
        /// <returns><c>true</c>, if active was checked, <c>false</c> otherwise.</returns>
        public override bool IsActive()
        {
            return _easer.IsEasing();
        }

        /// <summary>
        /// Returns if the animation is blocking the next effect to be played.
        /// </summary>
        /// <returns><c>true</c>, if blocking was ised, <c>false</c> otherwise.</returns>
        public override bool IsBlocking()
        {
            return _blocking;
        }

        /// <summary>
        /// Continues from the current eased value, so redirecting mid-animation does not jump.
        /// </summary>
        public virtual void ChangeTarget(float to = 1f, float duration = 1f)
        {
            _easer.Ease(_easer.Current, to, duration);
        }
    }

    /// <summary>
    /// An ease effect which, when started, restarts the easing with a
    /// second set of values.
    /// </summary>
    internal class EaseEaseEffect : EaseEffect
    {
        /// <summary>
        /// Restart From value.
        /// </summary>
        float _from = 0;
        /// <summary>
        /// Restart To value.
        /// </summary>
        float _to = 1;
        /// <summary>
        /// The restart duration.
        /// </summary>
        float _duration = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalsaNia.UnityPlugins.Game.GUI.Effects.EaseEaseEffect"/>
        /// class.
        /// </summary>
        /// <param name="property">Target eased Property.</param>
        /// <param name="from">From value.</param>
        /// <param name="to">To value.</param>
        /// <param name="duration">Duration.</param>
        /// <param name="from2">Restart from.</param>
        /// <param name="to2">Restart To.</param>
        /// <param name="duration2">Restart Duration.</param>
        /// <param name="blocking">Is blocking.</param>
        public EaseEaseEffect(string property, float from = 0f, float to = 1f, float duration = 1f, float from2 = 0f, float to2 = 1f, float duration2 = 1f, bool blocking = true) : base(property, from, to, duration, blocking)
        {
            _from = from2;
            _to = to2;
            _duration = duration2;
        }

        /// <summary>
        /// Start effect.
        /// </summary>
        public override void Start()
        {
            // The first ease is replaced at once by the second, so only the second values take
            // effect.
            base.Start();
            // Cancel last ease and start again with second values
            _easer.Ease(_from, _to, _duration);
        }
    }
}
