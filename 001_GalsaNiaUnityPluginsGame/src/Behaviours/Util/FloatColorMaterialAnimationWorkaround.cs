/*
 * Copies a float and a colour from its public fields to two properties of the renderer's material,
 * but only when either has changed since the last copy. With makePersistent, SetPersistence loads
 * both from the given state. Each later change is written back to the state before being applied.
 */
using UnityEngine;

using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util {
    public class FloatColorMaterialAnimationWorkaround : MonoBehaviour, IPersistenceBehaviour
    {
		public bool makePersistent;
        /// <summary>
        /// True edits the shared material, which every renderer using it sees; false uses
        /// renderer.material, which Unity gives this renderer as its own copy.
        /// </summary>
        public bool useSharedMaterial = true;
        public string propertyName1;
        private float? oldValue = null;
        public float value;
        public string propertyName2;
        private Color? oldColor = null;
        public Color color;

        private PersistenceState _state;

        public void Update()
        {
            Material _targetMaterial;

            // The first Update always applies because both old values start as null.
            if(this.oldValue.HasValue && value == this.oldValue.Value
               && this.oldColor.HasValue && color == this.oldColor.Value)
            {
                return;
            }

            if(useSharedMaterial)
            {
                _targetMaterial = this.renderer.sharedMaterial;
            }
            else
            {
                _targetMaterial = this.renderer.material;
            }

            // The old values stay unchanged here, so the next Update tries again.
            if(_targetMaterial == null)
            {
                Debug.LogWarning("Can't find material on "+this.name+", can't set property.");
                return;
            }

			if (makePersistent && _state != null) {
				_state.SetData(propertyName1, "value", value);
				_state.SetData(propertyName2, "color_r", color.r);
				_state.SetData(propertyName2, "color_g", color.g);
				_state.SetData(propertyName2, "color_b", color.b);
				_state.SetData(propertyName2, "color_a", color.a);
			}

			_targetMaterial.SetFloat(propertyName1, value);
            _targetMaterial.SetColor(propertyName2, color);
            oldValue = value;
            oldColor = color;
        }

        public void SetPersistence(PersistenceState state) {
            _state = state;

            if(makePersistent) {
                value = _state.GetData(propertyName1, "value", value);
                color.r = _state.GetData(propertyName2, "color_r", color.r);
                color.g = _state.GetData(propertyName2, "color_g", color.g);
                color.b = _state.GetData(propertyName2, "color_b", color.b);
                color.a = _state.GetData(propertyName2, "color_a", color.a);
            }
        }
    }
}
