using System;
using System.Reflection;

using GalsaNia.UnityPlugins.Game.GUI;

namespace GalsaNia.UnityPlugins.Game.GUI.Effects
{
    /// <summary>
    /// Abstract effect. This is a base class for effects. A specific
    /// effect can be applied to any object, with any property. The class
    /// is primarily used to create animation effects for user interface
    /// elements.
    /// </summary>
    public abstract class AbstractEffect
    {
        /// <summary>
        /// The target object. Note only one target is allowed per effect
        /// instance.
        /// </summary>
        private object _target;
        /// <summary>
        /// The target property to modify.
        /// </summary>
        private string _propertyName;

        /// <summary>
        /// Replaceable after construction. EaseEffect always passes null to the base, so this must
        /// be set before Start or Update.
        /// </summary>
        public object Target
        {
            get { return _target; }
            set { _target = value; }
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="GalsaNia.UnityPlugins.Game.GUI.Effects.AbstractEffect"/> class.
        /// </summary>
        /// <param name="target">Target object.</param>
        /// <param name="property">Target property name.</param>
        public AbstractEffect(object target, string property)
        {
            _target = target;
            _propertyName = property;
        }

        /// <summary>
        /// Update operation for effect, which means it should increment
        /// time, set new properties, etc.
        /// </summary>
        /// <param name="deltaTime">Change in Time.</param>
        public abstract void Update(float deltaTime);

        /// <summary>
        /// Start effect manually. This is needed because effect instances
        /// are not started by default.
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Cancel the effect.
        /// </summary>
        public abstract void Cancel();

        /// <summary>
        /// Determines whether this instance is active.
        /// </summary>
        /// <returns><c>true</c> if this instance is active; otherwise, <c>false</c>.</returns>
        public abstract bool IsActive();

        /// <summary>
        /// Determines whether this instance is blocking. This means if there
        /// is still an effect running and blocking, no second transition state
        /// can be applied.
        /// </summary>
        /// <returns><c>true</c> if this instance is blocking; otherwise, <c>false</c>.</returns>
        public abstract bool IsBlocking();

        /// <summary>
        /// Gets or sets a value indicating whether the effect should be
        /// applied to children elements as well. Set it to true to animate
        /// an element including all its children.
        /// </summary>
        /// <value><c>true</c> if update children; otherwise, <c>false</c>.</value>
        public bool UpdateChildren
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the value of object properties (used for simple
        /// effects only).
        /// </summary>
        /// <returns>The value.</returns>
        protected virtual object GetValue()
        {
            // Looked up by name on every call. A missing or write-only property yields null rather
            // than an error.
            PropertyInfo property = _target.GetType().GetProperty(_propertyName);
            if (property != null)
            {
                if (property.CanRead)
                {
                    return property.GetValue(_target, null);
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the new value for the target property (used
        /// in simple effects to animate properties).
        /// </summary>
        /// <param name="value">New Value.</param>
        protected void SetValue(object value)
        {
            SetValue(_target, value);
        }

        /// <summary>
        /// Sets the value. If UpdateChildren is set, the value is
        /// applied to the children as well.
        /// </summary>
        /// <param name="target">The new target.</param>
        /// <param name="value">The value for target object.</param>
        protected virtual void SetValue(object target, object value)
        {
            // The property is looked up on each child's own type, so children without it are
            // silently skipped.
            PropertyInfo property = target.GetType().GetProperty(_propertyName);
            if (property != null)
            {
                if (property.CanWrite)
                {
                    // Cast value to property type
                    if (!property.PropertyType.GetType().Equals(value.GetType()))
                    {
                        object newValue = Convert.ChangeType(value, property.PropertyType);
                        property.SetValue(target, newValue, null);
                    }
                    else
                    {
                        property.SetValue(target, value, null);
                    }
                }
            }

            // Tests the root target, but recursion passes each child as target. The
            // AbstractGuiElement cast then works on the child and can be null for a non-element
            // child.
            if (UpdateChildren && _target is AbstractGuiElement)
            {
                // Apply update to children as well.
                AbstractGuiElement element = target as AbstractGuiElement;
                foreach (object child in element.Children)
                {
                    SetValue(child, value);
                }
            }
        }
    }
}
