/*
 * Copies two floats to two properties of the renderer's material, but only when either differs
 * from the last values applied. With makePersistent, SetPersistence loads both from the state, and
 * each change is stored back before being applied.
 */
using UnityEngine;

using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util {
    public class TwoFloatsMaterialAnimationWorkaround : MonoBehaviour, IPersistenceBehaviour
    {
		public bool makePersistent;
        public bool useSharedMaterial = true;
        public string propertyName1;
        private float? oldValue1 = null;
        public float value1;
        public string propertyName2;
        private float? oldValue2 = null;
        public float value2;

        private PersistenceState _state;

        public void Update()
        {
            Material _targetMaterial;

            // Both old values start null, so the first Update always applies; a missing material
            // leaves them null and the next Update retries.
            if(this.oldValue1 != null && value1 == this.oldValue1.Value
               && this.oldValue2 != null && value2 == this.oldValue2.Value)
            {
                return;
            }

            // The shared material is seen by every renderer using it; renderer.material is this
            // renderer's own copy.
            if(useSharedMaterial)
            {
                _targetMaterial = this.renderer.sharedMaterial;
            }
            else
            {
                _targetMaterial = this.renderer.material;
            }

            if(_targetMaterial == null)
            {
                Debug.LogWarning("Can't find material on "+this.name+", can't set property.");
                return;
            }

			if (makePersistent && _state != null) {
				// Each value is keyed by its own property name, under value1 or value2.
				_state.SetData(propertyName1, "value1", value1);
				_state.SetData(propertyName2, "value2", value2);
			}

			_targetMaterial.SetFloat(propertyName1, value1);
            _targetMaterial.SetFloat(propertyName2, value2);
            oldValue1 = value1;
            oldValue2 = value2;
        }

        public void SetPersistence(PersistenceState state) {
            _state = state;

            if(makePersistent) {
                value1 = _state.GetData(propertyName1, "value1", value1);
                value2 = _state.GetData(propertyName2, "value2", value2);
            }
        }
    }
}
