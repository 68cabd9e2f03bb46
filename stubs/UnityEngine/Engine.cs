// Stand-in for the Unity engine: the player loop (frames of a fixed step), messages, coroutines,
// destroys, time, input and the debug log. Engine is this stand-in's own entry for the example and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Networking;

namespace UnityEngine
{
    public static class Engine
    {
        public const float step = 0.02f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int frame;
        internal static double now;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
            public double at;
        }

        // A new, empty scene at time 0.
        public static void Reset()
        {
            objects.Clear();
            destroys.Clear();
            routines.Clear();
            frame = 0;
            now = 0;
            Input.Reset();
            Physics2D.contacts.Clear();
            Random.rng = new System.Random(1);
            NetworkServer.Reset();
            NetworkManager.Reset();
        }

        // A prefab: kept outside the scene (no messages, not found, no physics) until instantiated.
        public static GameObject Asset(string name)
        {
            return new GameObject(name) { isAsset = true };
        }

        // The active objects of the scene, in the order they were made.
        public static IEnumerable<GameObject> Scene { get { return objects.Where(o => o.Live); } }

        public static void RunSeconds(float seconds)
        {
            Run((int)Math.Round(seconds / step));
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        static void Frame()
        {
            frame++;
            now = frame * (double)step;
            List<MonoBehaviour> fresh;
            while ((fresh = Behaviours().Where(b => !b.started && b.enabled).ToList()).Count > 0)
            {
                foreach (MonoBehaviour behaviour in fresh)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            // Each frame here runs exactly one FixedUpdate and lasts exactly step seconds, where
            // Unity runs zero or more FixedUpdates per rendered frame.
            SendToEnabled("FixedUpdate");
            Physics2D.Step(step);
            SendToEnabled("Update");
            foreach (Routine routine in routines.ToArray())
            {
                if (!routine.owner.gameObject.Live || routine.owner.destroyed)
                {
                    routines.Remove(routine);
                }
                else if (routine.frame < frame && now >= routine.at - 1e-6 && !Advance(routine))
                {
                    routines.Remove(routine);
                }
            }
            foreach (var due in destroys.Where(d => d.at <= now + 1e-6).ToList())
            {
                destroys.Remove(due);
                DestroyNow(due.obj);
            }
            NetworkServer.ReplicateSyncVars();
            Input.EndFrame();
        }

        static List<MonoBehaviour> Behaviours()
        {
            return objects.Where(o => o.Live).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        static void SendToEnabled(string message)
        {
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    Send(behaviour, message);
                }
            }
        }

        internal static void SendToObject(GameObject target, string message, object argument)
        {
            foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().ToArray())
            {
                if (target.Live)
                {
                    Send(behaviour, message, argument);
                }
            }
        }

        // Calls a message method found by name, private and inherited ones included; an exception is logged, as Unity does.
        internal static void Send(MonoBehaviour behaviour, string message, params object[] arguments)
        {
            MethodInfo method = Method(behaviour.GetType(), message, arguments.Length);
            if (method == null || behaviour.destroyed)
            {
                return;
            }
            try
            {
                method.Invoke(behaviour, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static MethodInfo Method(Type type, string name, int parameters)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo found))
            {
                for (Type t = type; found == null && t != null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
                }
                methods[(type, name)] = found;
            }
            return found;
        }

        // Runs the routine up to its first yield now, then each frame after the Updates once its wait is over.
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { owner = owner, body = body };
            if (Advance(routine))
            {
                routines.Add(routine);
            }
            return new Coroutine();
        }

        static bool Advance(Routine routine)
        {
            try
            {
                if (!routine.body.MoveNext())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
            routine.frame = frame;
            routine.at = routine.body.Current is WaitForSeconds wait ? now + wait.seconds : now;
            return true;
        }

        static void DestroyNow(Object obj)
        {
            var go = (GameObject)obj;
            go.transform.parentTransform?.children.Remove(go.transform);
            DestroyTree(go);
        }

        static void DestroyTree(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            go.components.ForEach(c => c.destroyed = true);
            go.transform.children.ForEach(child => DestroyTree(child.gameObject));
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal override void ResetEngineState()
        {
            awoken = false;
            started = false;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }
    }

    public sealed class Coroutine { }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float time { get { return (float)Engine.now; } }
        /// <summary>
        /// Always the fixed step here, whereas in Unity deltaTime outside FixedUpdate is the length
        /// of the last frame.
        /// </summary>
        public static float deltaTime { get { return Engine.step; } }
        /// <summary>
        /// Game time here, where Unity gives real seconds since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)Engine.now; } }
    }

    public static class Network
    {
        public static double time { get { return Engine.now; } }
    }

    // The keyboard and mouse: the example sets them; a key press lasts one frame, the rest holds until changed.
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<int> buttons = new HashSet<int>();
        static readonly HashSet<string> keys = new HashSet<string>();

        /// <summary>
        /// Settable here so the example can aim, whereas Unity's mousePosition is read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>
        /// An axis never set reads 0 here, where Unity throws an ArgumentException for an axis that
        /// is not set up.
        /// </summary>
        public static float GetAxisRaw(string axis) { return axes.TryGetValue(axis, out float value) ? value : 0f; }
        public static bool GetMouseButton(int button) { return buttons.Contains(button); }
        /// <summary>
        /// An unknown key name just gives false here, where Unity throws an ArgumentException.
        /// </summary>
        public static bool GetKeyDown(string key) { return keys.Contains(key); }

        public static void SetAxis(string axis, float value) { axes[axis] = value; }
        public static void SetMouseButton(int button, bool down) { if (down) buttons.Add(button); else buttons.Remove(button); }
        public static void PressKey(string key) { keys.Add(key); }

        internal static void EndFrame() { keys.Clear(); }

        internal static void Reset()
        {
            axes.Clear();
            buttons.Clear();
            keys.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        /// <summary>
        /// Draws nothing here, where Unity draws the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }
}
