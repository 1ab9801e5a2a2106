// A plain stand-in for Unity's input, time, screen, application, random and log: no device, no
// window. The example sets the mouse position; there are never any touches.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }

        public Vector2 position { get; set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }

        public static Touch[] touches
        {
            get { return new Touch[0]; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }
    }

    public static class Time
    {
        /// <summary>
        /// Every frame lasts a sixtieth of a second.
        /// </summary>
        public static float deltaTime
        {
            get { return 1f / 60f; }
        }
    }

    public static class Screen
    {
        public static int height
        {
            get { return 1080; }
        }
    }

    public static class Application
    {
        /// <summary>
        /// True, so the mouse stands in for a touch as in the editor.
        /// </summary>
        public static bool isEditor
        {
            get { return true; }
        }

        /// <summary>
        /// Assets/StreamingAssets under the working folder unless set.
        /// </summary>
        public static string streamingAssetsPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Assets", "StreamingAssets");
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        /// <summary>
        /// From min up to but not including max; min when the two are equal.
        /// </summary>
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}
