// Stand-in for the Unity engine: Debug, logging to the console.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Every level writes to standard output, marked only by a text prefix.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            System.Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            System.Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            System.Console.WriteLine("Exception: " + exception);
        }
    }
}
