// Stand-in for the Unity engine: finds and sends script messages (Awake, Update …) by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ScriptMessages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>The most derived script method of that name and parameter count, private and inherited ones included.</summary>
        internal static MethodInfo Find(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (s_Cache.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            s_Cache[key] = found;
            return found;
        }

        /// <summary>
        /// Sends a message if the script has it. An exception is logged through
        /// Debug.LogException and does not reach the caller, as in Unity. A message written as a
        /// coroutine (IEnumerator Start) is started as one.
        /// </summary>
        internal static void Send(Object target, string name, params object[] args)
        {
            if ((object)target == null)
            {
                return;
            }
            MethodInfo method = Find(target.GetType(), name, args.Length);
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(target, args.Length == 0 ? null : args);
                if (result is IEnumerator && target is MonoBehaviour)
                {
                    ((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
