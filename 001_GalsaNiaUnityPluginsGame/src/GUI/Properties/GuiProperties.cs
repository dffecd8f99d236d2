/*
 * Links a ScriptableObject of settings to one GUI element. Setting Target registers this object as
 * the element's Properties. Push applies settings through the subclass's OnPush, and Pull reads
 * them back through OnPull.
 */
using GalsaNia.UnityPlugins.Game.GUI.Interaction;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    public abstract class GuiProperties : ScriptableObject, IGuiProperties
    {
        AbstractGuiElement _target;

        protected abstract void OnPush();

        protected abstract void OnPull();

        public AbstractGuiElement Target
        {
            get
            {
                return _target;
            }
            set
            {
                // Setting a null target throws here, before anything is stored.
                value.Properties = this;
                _target = value;
            }
        }

        /// <summary>
        /// OnPush runs with the target's UpdatePropertiesOnChange off. The flag is then set to true
        /// rather than restored to its earlier value, and it stays false if OnPush throws.
        /// </summary>
        public void Push()
        {
            _target.UpdatePropertiesOnChange = false;
            OnPush();
            _target.UpdatePropertiesOnChange = true;
        }

        public void Pull()
        {
            OnPull();
        }
    }
}
