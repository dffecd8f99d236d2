/*
 * Applies a Vector4 to one property of every material on the renderer whenever it differs from the
 * last value applied. type chooses how it is used: Float sets only x, while Color sets x, y, z and
 * w as red, green, blue and alpha. With makePersistent, SetPersistence loads the four components
 * from the state, and each change is stored back.
 */
using GalsaNia.Game.Core.Game;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util {
    public class MaterialAnimationWorkaround : MonoBehaviour, IPersistenceBehaviour {
        public bool useSharedMaterial = true;
        public bool makePersistent;
        public string propertyName;
        private Vector4? oldValue = null;
        public Vector4 value;
        public MaterialAnimationType type;

        private PersistenceState _state;

        public void Update() {
            Material[] _targetMaterial;

            if (this.oldValue.HasValue && value == this.oldValue.Value) {
                return;
            }

            // Changes to sharedMaterials reach every renderer using those materials;
            // renderer.materials gives this renderer its own copies.
            if (useSharedMaterial) {
                _targetMaterial = this.renderer.sharedMaterials;
            } else {
                _targetMaterial = this.renderer.materials;
            }

            // oldValue is left unset here, so the next Update retries.
            if (_targetMaterial == null || _targetMaterial.Length == 0) {
                Debug.LogWarning("Can't find material on " + this.name + ", can't set property " + this.propertyName);
                return;
            }

            if (makePersistent && _state != null) {
                // Keys are propertyName plus _x, _y, _z or _w; a Float type still stores all four.
                _state.SetData(propertyName + "_x", "value", value.x);
                _state.SetData(propertyName + "_y", "value", value.y);
                _state.SetData(propertyName + "_z", "value", value.z);
                _state.SetData(propertyName + "_w", "value", value.w);
            }

            switch (type) {
                case MaterialAnimationType.Float:
                    foreach (Material m in _targetMaterial) {
                        m.SetFloat(propertyName, value.x);
                    }
                    break;
                case MaterialAnimationType.Color:
                    foreach (Material m in _targetMaterial) {
                        m.SetColor(propertyName, new Color(value.x, value.y, value.z, value.w));
                    }
                    break;
            }
            // Recorded even when type matches neither case, so nothing is retried until value
            // changes again.
            oldValue = value;
        }

        public void SetPersistence(PersistenceState state) {
            _state = state;

            if (makePersistent) {
                value = new Vector4(
                    _state.GetData(propertyName + "_x", "value", value.x),
                    _state.GetData(propertyName + "_y", "value", value.y),
                    _state.GetData(propertyName + "_z", "value", value.z),
                    _state.GetData(propertyName + "_w", "value", value.w)
                );
            }
        }
    }
}
