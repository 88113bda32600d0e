// Stand-in for the Unity engine: Behaviour, a component that can be enabled and disabled.
using System;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool m_enabled = true;

        // Lifecycle state (not copied by Instantiate).
        [NonSerialized]
        internal bool m_awoken;
        [NonSerialized]
        internal bool m_on;
        [NonSerialized]
        internal bool m_started;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                Lifecycle.Refresh(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_on; }
        }
    }
}
