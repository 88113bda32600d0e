// Stand-in for the Unity engine: UnityEngine.Events.UnityEventBase, the shared part of UnityEvent
// and UnityEvent<T0>: a list of runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners, which Instantiate does not copy.
        [NonSerialized]
        internal readonly List<Delegate> Listeners = new List<Delegate>();

        // Listeners added or removed while the event runs take effect from the next Invoke.
        internal Delegate[] Snapshot()
        {
            return Listeners.ToArray();
        }
    }
}
