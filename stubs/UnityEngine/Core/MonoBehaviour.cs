// Stand-in for UnityEngine core: MonoBehaviour (coroutines, Invoke), Coroutine and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_onEnabled, m_started;

        public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            object result = EngineLoop.Invoke(this, methodName, value, false, out bool found);
            if (!found)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", this);
                return null;
            }
            return result is IEnumerator e ? StartCoroutine(e, methodName) : null;
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!", this);
                return null;
            }
            var c = new Coroutine(this, routine, methodName);
            EngineLoop.s_coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in EngineLoop.s_coroutines)
                if (ReferenceEquals(c.m_owner, this) && c.m_root == routine)
                    c.m_done = true;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.m_owner, this))
                routine.m_done = true;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in EngineLoop.s_coroutines)
                if (ReferenceEquals(c.m_owner, this) && c.m_method == methodName)
                    c.m_done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.s_coroutines)
                if (ReferenceEquals(c.m_owner, this))
                    c.m_done = true;
        }

        public void Invoke(string methodName, float time) { EngineLoop.s_invokes.Add(new EngineLoop.PendingInvoke { owner = this, method = methodName, at = Time.time + time, repeat = -1f }); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineLoop.s_invokes.Add(new EngineLoop.PendingInvoke { owner = this, method = methodName, at = Time.time + time, repeat = repeatRate });
        }

        public void CancelInvoke() { EngineLoop.s_invokes.RemoveAll(i => ReferenceEquals(i.owner, this)); }

        public void CancelInvoke(string methodName) { EngineLoop.s_invokes.RemoveAll(i => ReferenceEquals(i.owner, this) && i.method == methodName); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal readonly string m_method;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal object m_wait;        // what the coroutine waits for
        internal float m_resumeAt;     // WaitForSeconds / WaitForSecondsRealtime
        internal int m_waitFrame;      // frame in which the wait began
        internal int m_waitPhase;      // loop phase in which the wait began

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string method)
        {
            m_owner = owner;
            m_root = root;
            m_method = method;
            m_stack.Push(root);
        }

        // Whether the wait is over in the given loop phase.
        internal bool Ready(int phase)
        {
            object w = m_wait;
            bool later = m_waitFrame < Time.frameCount;
            if (w is WaitForEndOfFrame)
                return phase == EngineLoop.PhaseEndOfFrame && (later || m_waitPhase < phase);
            if (w is WaitForFixedUpdate)
                return phase == EngineLoop.PhaseFixed && (later || m_waitPhase < phase);
            if (phase != EngineLoop.PhaseCoroutines || !later)
                return false;
            if (w is WaitForSeconds)
                return Time.time >= m_resumeAt;
            if (w is WaitForSecondsRealtime)
                return Time.realtimeSinceStartup >= m_resumeAt;
            if (w is CustomYieldInstruction cy)
                return !cy.keepWaiting;
            if (w is AsyncOperation op)
                return op.isDone;
            if (w is Coroutine co)
                return co.m_done;
            return true;
        }

        // Runs the coroutine up to its next yield.
        internal void Step()
        {
            while (!m_done)
            {
                IEnumerator top = m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, m_owner);
                    m_done = true;
                    return;
                }
                if (m_done)
                    return;
                if (!more)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0)
                    {
                        m_done = true;
                        return;
                    }
                    continue;
                }
                object y;
                try
                {
                    y = top.Current;
                    if (y is CustomYieldInstruction cy && !cy.keepWaiting)
                        continue;
                }
                catch (Exception e)
                {
                    Debug.LogException(e, m_owner);
                    m_done = true;
                    return;
                }
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    m_stack.Push(nested);
                    continue;
                }
                m_wait = y;
                m_waitFrame = Time.frameCount;
                m_waitPhase = EngineLoop.s_phase;
                if (y is WaitForSeconds ws)
                    m_resumeAt = Time.time + ws.m_seconds;
                else if (y is WaitForSecondsRealtime wr)
                    m_resumeAt = Time.realtimeSinceStartup + wr.waitTime;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    /// <summary>
    /// WaitForSecondsRealtime derives from YieldInstruction in this stub, unlike Unity, where it is
    /// a CustomYieldInstruction. Coroutine.Ready therefore times it against
    /// Time.realtimeSinceStartup itself, and code that tests for CustomYieldInstruction or
    /// enumerates it as an IEnumerator will not treat it as one.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        internal float m_progress;

        public virtual bool isDone { get { return m_isDone; } }
        public virtual float progress { get { return m_progress; } }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed;

        // Marks the operation finished (stand-ins that own an operation call this).
        internal void Complete()
        {
            m_progress = 1f;
            m_isDone = true;
            completed?.Invoke(this);
        }
    }
}
