// Stand-in for the Unity engine: MonoBehaviour, a scripted component. The frame runner (Frames)
// calls its Start/Update/LateUpdate and runs its Invoke calls and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized]
        internal List<Invocation> m_invokes = new List<Invocation>();
        [NonSerialized]
        internal List<Coroutine> m_coroutines = new List<Coroutine>();

        internal sealed class Invocation
        {
            public string Method;
            public double Due;
            public float Repeat;
        }

        public void Invoke(string methodName, float time)
        {
            m_invokes.Add(new Invocation { Method = methodName, Due = Time.s_time + Math.Max(0f, time), Repeat = -1f });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_invokes.Add(new Invocation { Method = methodName, Due = Time.s_time + Math.Max(0f, time), Repeat = repeatRate });
        }

        public void CancelInvoke()
        {
            m_invokes.Clear();
        }

        /// Runs the routine up to its first yield now, then on the frames that follow.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            Coroutine c = new Coroutine(this, routine);
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                c.m_done = true;
                return c;
            }
            m_coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_coroutines)
            {
                c.m_done = true;
            }
            m_coroutines.Clear();
        }
    }
}
