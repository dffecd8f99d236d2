/*
 * Binds the shared auto-animation controller to a required AvatarController. Awake builds an
 * AvatarPlaybackProvider around it before base Awake initializes the config items with that
 * provider, so the order of those two lines matters. Time forcing is left to Mecanim.
 */
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.PlaybackProvider;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation {
    [AddComponentMenu("GalsaNia/Animation/Avatar AutoAnimation Controller")]
    [RequireComponent(typeof(AvatarController))]
    public class AvatarAutoAnimationController : AbstractAutoAnimationController {
        private AvatarPlaybackProvider _player;

        public override void Awake() {
            _player = new AvatarPlaybackProvider(GetComponent<AvatarController>());
            base.Awake();
        }

        public override IAnimationPlaybackProvider GetAnimationPlayer() {
            return _player;
        }

        public override void ForceTime(string name, float t) {
            // Mecanim plays the avatar's states on its own clock, as in SimpleMecanimAnimationController.
        }

        /// <summary>
        /// Unlike the base class, an idle controller counts as playing a local animation.
        /// </summary>
        internal override bool IsPlayingLocalAnimation() {
            return _currentAnimation == null || _currentAnimation.isLocal;
        }

        /// <summary>
        /// Editor gizmos: a red sphere at the object. For a running non-local item with a
        /// reference, they also draw a line to the reference position at the item's normalized time
        /// and a green marker there.
        /// </summary>
        public void OnDrawGizmos() {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(gameObject.transform.position, 0.01f);

            if (_currentAnimation != null && !_currentAnimation.isLocal && _currentAnimation.reference != null) {
                Vector3 rpos = _currentAnimation.reference.GetNormalizedReferencePosition(_currentAnimation.GetNormalizedTime());
                Gizmos.DrawLine(gameObject.transform.position, rpos);
                Gizmos.color = Color.green;
                Gizmos.DrawSphere(rpos, 0.011f);
            }
        }
    }
}
