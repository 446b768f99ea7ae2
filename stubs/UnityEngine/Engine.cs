// Stand-in for the game engine's frame loop: Awake, Start, Update, coroutines and Time, run one
// frame a call by the host (the example or the tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static List<Coroutine> coroutines = new List<Coroutine>();

        // Runs one frame of the given length: Start and Update of every enabled script on an
        // active object, then the coroutines that are due.
        public static void RunFrame(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            var scripts = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            // Every Start due this frame runs before any Update, as in the engine.
            foreach (MonoBehaviour m in scripts.Where(m => !m.started && m.enabled))
            {
                m.started = true;
                call(m, "Start");
            }
            foreach (MonoBehaviour m in scripts.Where(m => m.started))
                if (!m.destroyed && m.enabled && m.gameObject.activeInHierarchy)
                    call(m, "Update");
            foreach (Coroutine c in coroutines.ToList())
                if (c.due())
                    step(c);
        }

        // The objects at the top of the scene, for the host to look at in place of a renderer.
        public static IEnumerable<GameObject> roots { get { return GameObject.all.Where(g => g.transform.parent == null); } }

        // Clears the scene, the coroutines, the time and the saved settings, for a new scene.
        public static void Reset()
        {
            foreach (GameObject g in roots.ToList())
                g.destroy();
            coroutines.Clear();
            Time.time = 0;
            Time.timeScale = 1;
            PlayerPrefs.values.Clear();
        }

        internal static void call(Component c, string method)
        {
            MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (m == null)
                return;
            try
            {
                if (m.Invoke(c, null) is IEnumerator routine)
                    start((MonoBehaviour)c, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static Coroutine start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            step(c);
            return c;
        }

        // Runs a coroutine to its next yield; one whose object is gone or inactive ends, and an
        // exception ends it with an error, as in the engine.
        static void step(Coroutine c)
        {
            bool more = false;
            if (!c.owner.destroyed && c.owner.gameObject.activeInHierarchy)
            {
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            if (!more)
            {
                c.finished = true;
                coroutines.Remove(c);
                return;
            }
            c.waitingFor = c.routine.Current;
            if (c.waitingFor is WaitForSeconds w)
                w.until = Time.time + w.seconds;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitingFor;
        internal bool finished;

        internal bool due()
        {
            if (waitingFor is WaitForSeconds w)
                return Time.time >= w.until;
            if (waitingFor is Coroutine other)
                return other.finished;
            return true;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds, until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float timeScale = 1;
    }
}
