// Stand-in for the Unity engine: MonoBehaviour, the base of game scripts (messages by reflection, coroutines).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of the game scripts. The frame loop finds the messages (Awake, OnEnable, Start,
    /// Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit, OnLevelWasLoaded) by
    /// reflection, private and inherited ones included.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;
        internal bool m_StartQueued;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Start(routine, null);
        }

        /// <summary>Started by name, a coroutine can be stopped with StopCoroutine(name).</summary>
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo method = ScriptMessages.Find(GetType(), methodName, value == null ? 0 : 1)
                ?? ScriptMessages.Find(GetType(), methodName, 1);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = method.GetParameters().Length == 1 ? new object[] { value } : null;
            IEnumerator routine = method.Invoke(this, args) as IEnumerator;
            return Start(routine, methodName);
        }

        private Coroutine Start(IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine, methodName);
            coroutine.Step();
            return coroutine;
        }

        /// <summary>As in Unity 4, stops only the coroutines started with StartCoroutine(methodName).</summary>
        public void StopCoroutine(string methodName)
        {
            Coroutine.StopAll(this, methodName ?? "");
        }

        public void StopAllCoroutines()
        {
            Coroutine.StopAll(this, null);
        }
    }
}
