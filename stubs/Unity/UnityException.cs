// Stand-in for the Unity engine: UnityException, thrown on engine misuse.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
