/*
 * Plays the shared auto-animation logic through the legacy Animation component, creating its
 * provider before base Awake hands it to the config items.
 */
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation {
    [RequireComponent(typeof(Animation))]
    [AddComponentMenu("GalsaNia/Animation/Legacy AutoAnimation Player")]
    public class LegacyAutoAnimationController : AbstractAutoAnimationController {
        private LegacyPlaybackProvider _player;

        public override void Awake() {
            _player = new LegacyPlaybackProvider(gameObject.animation);
            base.Awake();
        }

        public override IAnimationPlaybackProvider GetAnimationPlayer() {
            return _player;
        }

        /// <summary>
        /// Sets the time of the running item's clip state. This happens only when the named
        /// animation is the one playing and the Animation component has a state for that clip.
        /// </summary>
        public override void ForceTime(string name, float t) {
            if (IsPlaying(name) && animation[_currentAnimation.Clip.name] != null) {
                animation[_currentAnimation.Clip.name].time = t;
            }
        }
    }
}
