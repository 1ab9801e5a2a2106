// A plain stand-in for Unity's player loop: the host's part, not Unity's API. The example (and
// the tests through it) call Clear to start a new scene and Frame to run one frame.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static List<MonoBehaviour> notStarted = new List<MonoBehaviour>();
        private static List<IEnumerator> waiting = new List<IEnumerator>();

        /// <summary>
        /// Drops every behaviour and waiting coroutine of the last scene.
        /// </summary>
        public static void Clear()
        {
            behaviours.Clear();
            notStarted.Clear();
            waiting.Clear();
        }

        /// <summary>
        /// Runs Start once on each new behaviour, then Update on the enabled ones of active
        /// objects, then resumes the coroutines that waited. Says whether any coroutine still
        /// waits.
        /// </summary>
        public static bool Frame()
        {
            List<MonoBehaviour> starting = notStarted;
            notStarted = new List<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in starting)
            {
                Call(behaviour, "Start");
            }

            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.enabled && behaviour.gameObject.activeSelf)
                {
                    Call(behaviour, "Update");
                }
            }

            List<IEnumerator> resuming = waiting;
            waiting = new List<IEnumerator>();
            foreach (IEnumerator routine in resuming)
            {
                if (routine.MoveNext())
                {
                    waiting.Add(routine);
                }
            }
            return waiting.Count > 0;
        }

        internal static void Add(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            notStarted.Add(behaviour);
        }

        internal static void Wait(IEnumerator routine)
        {
            waiting.Add(routine);
        }

        internal static void Call(MonoBehaviour behaviour, string methodName)
        {
            MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
            {
                method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }
    }
}
