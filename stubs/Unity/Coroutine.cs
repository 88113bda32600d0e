// Stand-in for the Unity engine: a running coroutine, stepped once a frame by the frame runner.
// It resumes after yield null on the next frame, after WaitForSeconds once the game time has
// passed, runs a yielded IEnumerator as a nested routine and waits for a yielded Coroutine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal bool m_done;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private object m_wait;
        private double m_waitUntil;
        private int m_frame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_root = routine;
            m_stack.Push(routine);
        }

        // Called by Frames once a frame.
        internal void Tick()
        {
            if (m_done)
            {
                return;
            }
            if (m_owner.m_destroyed || !m_owner.gameObject.activeInHierarchy)
            {
                Stop();
                return;
            }
            if (m_frame == Time.frameCount)
            {
                return;
            }
            if (m_wait is WaitForSeconds && Time.s_time < m_waitUntil - 1e-6)
            {
                return;
            }
            Coroutine inner = m_wait as Coroutine;
            if (inner != null && !inner.m_done)
            {
                return;
            }
            Advance();
        }

        private void Stop()
        {
            m_done = true;
            m_owner.m_coroutines.Remove(this);
        }

        // Runs the routine up to its next yield.
        internal void Advance()
        {
            m_wait = null;
            m_frame = Time.frameCount;
            while (m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (m_done)
                {
                    return;
                }
                if (!more)
                {
                    m_stack.Pop();
                    continue;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    m_stack.Push(nested);
                    continue;
                }
                Coroutine inner = y as Coroutine;
                if (inner != null && inner.m_done)
                {
                    continue;
                }
                WaitForSeconds wait = y as WaitForSeconds;
                if (wait != null)
                {
                    m_waitUntil = Time.s_time + wait.m_seconds;
                }
                m_wait = y;
                return;
            }
            Stop();
        }
    }
}
