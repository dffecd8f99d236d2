// Stand-in for the Unity engine: Coroutine and the yield instructions, run by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>
    /// A running coroutine. Its first step runs inside StartCoroutine. What it yields decides
    /// when it resumes: null or anything unknown, the next frame after Update; WaitForSeconds,
    /// once scaled time has passed; WaitForFixedUpdate, the next frame before Update;
    /// WaitForEndOfFrame, after OnGUI; a nested IEnumerator or a Coroutine, when that one ends;
    /// an AsyncOperation, once it is done.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase
        {
            Idle,
            Fixed,
            Update,
            EndOfFrame,
        }

        private static readonly List<Coroutine> s_Running = new List<Coroutine>();
        internal static Phase s_Phase = Phase.Idle;

        internal readonly MonoBehaviour m_Owner;
        internal readonly string m_MethodName;
        private readonly IEnumerator m_Routine;
        private readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        private object m_Wait;
        private int m_WaitFrame;
        private int m_EndOfFrame;
        private double m_ResumeTime;
        private bool m_Stepping;
        internal bool m_Finished;
        internal bool m_Dead;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_MethodName = methodName;
            s_Running.Add(this);
        }

        internal void Stop()
        {
            m_Dead = true;
            s_Running.Remove(this);
        }

        internal static void StopAll(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (ReferenceEquals(c.m_Owner, owner) && (methodName == null || c.m_MethodName == methodName))
                {
                    c.Stop();
                }
            }
        }

        internal static void Clear()
        {
            s_Running.Clear();
            s_Phase = Phase.Idle;
        }

        /// <summary>Resumes every coroutine whose wait is over in the given phase of the frame.</summary>
        internal static void RunPhase(Phase phase)
        {
            s_Phase = phase;
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (c.m_Dead || c.m_Stepping)
                {
                    continue;
                }
                if (c.m_Owner == null || !c.m_Owner.gameObject.activeInHierarchy)
                {
                    c.Stop();
                    continue;
                }
                if (c.IsReady(phase))
                {
                    c.Step();
                }
            }
        }

        private bool IsReady(Phase phase)
        {
            int frame = Time.frameCount;
            if (m_Wait is WaitForEndOfFrame)
            {
                return phase == Phase.EndOfFrame && frame >= m_EndOfFrame;
            }
            if (frame <= m_WaitFrame)
            {
                return false;
            }
            // Resumes at most once per frame, in the frame's fixed phase, unlike Unity, where the
            // fixed step may run zero or several times in one frame and a coroutine resumes after
            // one of those steps.
            if (m_Wait is WaitForFixedUpdate)
            {
                return phase == Phase.Fixed;
            }
            if (phase != Phase.Update)
            {
                return false;
            }
            if (m_Wait is WaitForSeconds)
            {
                return Time.s_Time >= m_ResumeTime - 1e-6;
            }
            if (m_Wait is Coroutine)
            {
                return ((Coroutine)m_Wait).m_Finished;
            }
            if (m_Wait is AsyncOperation)
            {
                return ((AsyncOperation)m_Wait).isDone;
            }
            return true;
        }

        /// <summary>Runs the routine up to its next yield; a nested routine that ends at once lets it go on.</summary>
        internal void Step()
        {
            m_Stepping = true;
            try
            {
                while (!m_Dead)
                {
                    bool more;
                    try
                    {
                        more = m_Routine.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Stop();
                        return;
                    }
                    if (m_Dead)
                    {
                        return;
                    }
                    if (!more)
                    {
                        Finish();
                        return;
                    }
                    if (!Wait(m_Routine.Current))
                    {
                        return;
                    }
                }
            }
            finally
            {
                m_Stepping = false;
            }
        }

        // Returns true when the routine can go on at once.
        private bool Wait(object yielded)
        {
            m_Wait = yielded;
            m_WaitFrame = Time.frameCount;
            m_EndOfFrame = s_Phase == Phase.EndOfFrame || s_Phase == Phase.Idle ? Time.frameCount + 1 : Time.frameCount;
            if (yielded is WaitForSeconds)
            {
                m_ResumeTime = Time.s_Time + ((WaitForSeconds)yielded).m_Seconds;
            }
            if (yielded is IEnumerator)
            {
                var child = new Coroutine(m_Owner, (IEnumerator)yielded, null);
                child.Step();
                if (child.m_Finished)
                {
                    return true;
                }
                m_Wait = child;
                child.m_Waiters.Add(this);
            }
            else if (yielded is Coroutine && !((Coroutine)yielded).m_Finished)
            {
                ((Coroutine)yielded).m_Waiters.Add(this);
            }
            return false;
        }

        private void Finish()
        {
            m_Finished = true;
            Stop();
            foreach (Coroutine waiter in m_Waiters)
            {
                if (!waiter.m_Dead && !waiter.m_Stepping && ReferenceEquals(waiter.m_Wait, this))
                {
                    waiter.Step();
                }
            }
            m_Waiters.Clear();
        }
    }

    /// <summary>
    /// A background operation (level load, bundle load, unloading assets). It completes at the
    /// start of a later frame, never in the frame that made it; a level load waits there at
    /// progress 0.9 while allowSceneActivation is false.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();

        private readonly Action m_Complete;
        private readonly int m_CreatedFrame;
        private bool m_IsDone;
        private float m_Progress;

        internal AsyncOperation(Action complete)
        {
            m_Complete = complete;
            m_CreatedFrame = Time.frameCount;
            allowSceneActivation = true;
            s_Pending.Add(this);
        }

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public float progress
        {
            get { return m_Progress; }
        }

        /// <summary>
        /// Stored but never read in this stub, so pending operations finish in the order they were
        /// made, unlike Unity, which uses priority to order background operations.
        /// </summary>
        public int priority { get; set; }

        public bool allowSceneActivation { get; set; }

        internal static void TickAll()
        {
            foreach (AsyncOperation op in s_Pending.ToArray())
            {
                if (op.m_CreatedFrame >= Time.frameCount)
                {
                    continue;
                }
                // Progress stays 0 until the first later frame and then jumps straight to 0.9 or
                // 1, and every operation completes after one frame whatever its size, unlike
                // Unity, where progress rises while the work runs.
                if (!op.allowSceneActivation)
                {
                    op.m_Progress = 0.9f;
                    continue;
                }
                s_Pending.Remove(op);
                op.m_Progress = 1f;
                try
                {
                    if (op.m_Complete != null)
                    {
                        op.m_Complete();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                op.m_IsDone = true;
            }
        }

        internal static void Clear()
        {
            s_Pending.Clear();
        }
    }
}
