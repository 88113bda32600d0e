// Stand-in for the Unity engine: the frame runner (not a Unity type). Each Step advances Time,
// calls Start once and then Update on every live, active and enabled MonoBehaviour, runs due
// Invoke/InvokeRepeating calls and coroutines, calls LateUpdate, then carries out the frame's
// Destroy calls and clears the keys that went down or up during the frame.
namespace UnityEngine
{
    public static class Frames
    {
        public static void Run(int count, float dt = 0.1f)
        {
            for (int i = 0; i < count; i++)
            {
                Step(dt);
            }
        }

        public static void Step(float dt = 0.1f)
        {
            Time.Advance(dt);
            foreach (MonoBehaviour b in World.Behaviours())
            {
                if (b.m_on && !b.m_started)
                {
                    b.m_started = true;
                    Lifecycle.Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in World.Behaviours())
            {
                if (b.m_on && b.m_started)
                {
                    Lifecycle.Call(b, "Update");
                }
            }
            foreach (MonoBehaviour b in World.Behaviours())
            {
                RunInvokes(b);
            }
            foreach (MonoBehaviour b in World.Behaviours())
            {
                foreach (Coroutine c in b.m_coroutines.ToArray())
                {
                    if (!b.m_destroyed)
                    {
                        c.Tick();
                    }
                }
            }
            foreach (MonoBehaviour b in World.Behaviours())
            {
                if (b.m_on && b.m_started)
                {
                    Lifecycle.Call(b, "LateUpdate");
                }
            }
            World.FlushDestroy();
            Input.EndFrame();
        }

        private static void RunInvokes(MonoBehaviour b)
        {
            foreach (MonoBehaviour.Invocation call in b.m_invokes.ToArray())
            {
                if (b.m_destroyed || !b.gameObject.activeInHierarchy || call.Due > Time.s_time + 1e-6 || !b.m_invokes.Contains(call))
                {
                    continue;
                }
                if (call.Repeat > 0f)
                {
                    call.Due += call.Repeat;
                }
                else
                {
                    b.m_invokes.Remove(call);
                }
                System.Reflection.MethodInfo m = Lifecycle.Find(b.GetType(), call.Method);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + call.Method + " couldn't be called.");
                    continue;
                }
                try
                {
                    m.Invoke(b, null);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        /// Destroys every object so a test can start from an empty world; keys are released.
        public static void Reset()
        {
            World.Reset();
            Input.ReleaseAll();
        }
    }
}
