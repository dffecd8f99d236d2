/*
 * An attribute a component class can carry once for each other application component type it
 * needs.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireApplicationComponent : Attribute
    {
        public Type RequiredComponent { get; private set; }

        public RequireApplicationComponent(Type componentType)
        {
            RequiredComponent = componentType;
        }
    }
}
