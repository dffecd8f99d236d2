/*
 * Copies a colour to one property of an explicitly assigned material, not the renderer's, whenever
 * the colour differs from the last one applied. With makePersistent, SetPersistence loads the
 * colour from the state. Each change is stored back as four channels.
 */
using UnityEngine;

using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util {
    public class MaterialAnimationColorWorkaround : MonoBehaviour, IPersistenceBehaviour
    {
		public bool makePersistent;
        public string propertyName;
        private Color? oldValue = null;
        public Color value;
        public Material targetMaterial;

        private PersistenceState _state;

        public void Update()
        {
            Material _targetMaterial;

            _targetMaterial = this.targetMaterial;

            // The first Update always applies since oldValue starts null; a missing material
            // leaves oldValue unset, so the next Update retries.
            if(this.oldValue.HasValue && value == this.oldValue.Value)
            {
                return;
            }

            if(_targetMaterial == null)
            {
                Debug.LogWarning("Can't find material on "+this.name+", can't set property "+this.propertyName);
                return;
            }

			if (makePersistent && _state != null) {
				// Channels are stored under propertyName plus a suffix, for example _Color_r for a
				// propertyName of _Color.
				_state.SetData(propertyName + "_r", "value", value.r);
				_state.SetData(propertyName + "_g", "value", value.g);
				_state.SetData(propertyName + "_b", "value", value.b);
				_state.SetData(propertyName + "_a", "value", value.a);
			}
		
			_targetMaterial.SetColor(propertyName, value);
            oldValue = value;
        }

        public void SetPersistence(PersistenceState state) {
            _state = state;

            if(makePersistent) {
                // The Vector4 converts implicitly to Color, component for component.
                value = new Vector4(
                    _state.GetData(propertyName + "_r", "value", value.r),
                    _state.GetData(propertyName + "_g", "value", value.g),
                    _state.GetData(propertyName + "_b", "value", value.b),
                    _state.GetData(propertyName + "_a", "value", value.a)
                );
            }
        }
    }
}
