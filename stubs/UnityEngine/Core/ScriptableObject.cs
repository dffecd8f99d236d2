// Stand-in for the Unity engine: ScriptableObject, a data object that lives outside the scene.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject()
        {
        }

        /// <summary>Creates the instance and sends it Awake and OnEnable, as Unity does.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = Create(type);
            if (so != null)
            {
                ScriptMessages.Send(so, "Awake");
                ScriptMessages.Send(so, "OnEnable");
            }
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        // Without messages: the loader and Instantiate fill the fields first.
        internal static ScriptableObject Create(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created because it is not a ScriptableObject type.");
                return null;
            }
            try
            {
                return (ScriptableObject)Activator.CreateInstance(type, true);
            }
            catch (Exception e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
