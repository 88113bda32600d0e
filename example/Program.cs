/*
 * The start: builds the example world, loads the plug-in into it and runs a few seconds of frames,
 * while the plug-in's log goes to the console.
 */
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            World world = World.Build();
            Frames.Run(50);
            System.Console.WriteLine($"Ran {Time.frameCount} frames with {world.Chests.Count} chests at the workbench.");
        }
    }
}
