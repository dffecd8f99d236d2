/*
 * Writes MistStrength and three sign values to fixed properties of the renderer's material every
 * frame, without checking for change. With makePersistent and a state set, each frame also stores
 * them. SetPersistence reads them back from the state whether or not makePersistent is set.
 */
using GalsaNia.Game.Core.Game;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util {
    class GhostMirrorAnimationController : MonoBehaviour, IPersistenceBehaviour
    {
        public bool useSharedMaterial = true;
        
        public float SignR;
        public float SignG;
        public float SignB;

        public float MistStrength;

        public bool makePersistent;

        private PersistenceState _state;

        public void Update() {
            Material _targetMaterial;

            // Shared material changes reach every renderer using it; renderer.material is this
            // renderer's own copy.
            if (useSharedMaterial) {
                _targetMaterial = this.renderer.sharedMaterial;
            } else {
                _targetMaterial = this.renderer.material;
            }

            if (_targetMaterial == null) {
                Debug.LogWarning("Can't find material on " + this.name + ", can't set property.");
                return;
            }

            _targetMaterial.SetFloat("_MistStrength", MistStrength);
            _targetMaterial.SetFloat("_SignR", SignR);
            _targetMaterial.SetFloat("_SignG", SignG);
            _targetMaterial.SetFloat("_SignB", SignB);

            // Saved after the material is set, keyed by the shader property name under "value".
            if (makePersistent && _state != null) {
                _state.SetData("_MistStrength", "value", MistStrength);
                _state.SetData("_SignR", "value", SignR);
                _state.SetData("_SignG", "value", SignG);
                _state.SetData("_SignB", "value", SignB);
            }
        }

        public void SetPersistence(PersistenceState state) {
            _state = state;

            MistStrength = _state.GetData("_MistStrength", "value", MistStrength);
            SignR = _state.GetData("_SignR", "value", SignR);
            SignG = _state.GetData("_SignG", "value", SignG);
            SignB = _state.GetData("_SignB", "value", SignB);
        }
    }
}
