// Stand-in for the Unity engine's player loop: the scene's objects, frames (Start, Update,
// coroutines, LateUpdate, trigger messages, due Destroys), Time, coroutines and their yields,
// and Instantiate's cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Coroutine> coroutines = new();
        static readonly List<(Object obj, double at)> destroys = new();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new();
        static HashSet<(Collider, Collider)> contacts = new();
        internal static double time, levelStart;

        internal static List<GameObject> Live() => objects.Where(g => g.InScene && g.activeInHierarchy).ToList();

        static bool Active(Component c) => Object.Alive(c) && c.gameObject.InScene && c.gameObject.activeInHierarchy;

        static bool Runs(Component c) => Active(c) && (c is not Behaviour b || b.enabled);

        internal static void Clear()
        {
            foreach (var g in objects) Destroy(g);
            objects.Clear();
            coroutines.Clear();
            destroys.Clear();
            contacts.Clear();
            levelStart = time;
        }

        /// <summary>Calls the message method of that name on the component's runtime type, private or public.</summary>
        internal static void Send(Component component, string message, params object[] args)
        {
            var type = component.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(component, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static void Frame(float dt)
        {
            Time.deltaTime = dt;
            time += dt;
            foreach (var c in Components().Where(c => !c.started))
            {
                c.started = true;
                Send(c, "Start");
            }
            foreach (var c in Components().Where(c => c.started)) if (Runs(c)) Send(c, "Update");
            foreach (var coroutine in coroutines.ToList()) coroutine.Tick();
            coroutines.RemoveAll(c => c.done);
            foreach (var c in Components().Where(c => c.started)) if (Runs(c)) Send(c, "LateUpdate");
            // Trigger messages go out after LateUpdate here; Unity sends them from its physics
            // step, before Update.
            Triggers();
            foreach (var due in destroys.Where(d => d.at <= time + 1e-6).ToList())
            {
                destroys.Remove(due);
                Destroy(due.obj);
            }
        }

        static List<Component> Components() => Live().SelectMany(g => g.components).Where(Runs).ToList();

        static void Triggers()
        {
            var colliders = Live().SelectMany(g => g.components.OfType<Collider>()).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // A pair needs no Rigidbody here; Unity sends trigger messages only when one
                    // of the two colliders has one.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.Overlaps(b.Center, b.HalfExtents)) now.Add((a, b));
                }
            foreach (var pair in now) Message(pair, contacts.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in contacts.Where(p => !now.Contains(p))) Message(pair, "OnTriggerExit");
            contacts = now;
        }

        static void Message((Collider a, Collider b) pair, string message)
        {
            // Disabled behaviours get no message here, unlike Unity, which sends trigger messages
            // to disabled MonoBehaviours too.
            foreach (var c in pair.a.gameObject.components.ToList()) if (Runs(c)) Send(c, message, pair.b);
            foreach (var c in pair.b.gameObject.components.ToList()) if (Runs(c)) Send(c, message, pair.a);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutine.Advance();
            if (!coroutine.done) coroutines.Add(coroutine);
            return coroutine;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (t > 0) destroys.Add((obj, time + t));
            else destroys.Add((obj, 0));
        }

        static void Destroy(Object obj)
        {
            if (obj is Component component)
            {
                component.destroyed = true;
                component.gameObject.components.Remove(component);
                return;
            }
            if (obj is not GameObject g) return;
            foreach (var child in g.transform.children) Destroy(child.gameObject);
            // No OnDisable or OnDestroy is sent here, as Unity sends when it destroys an object.
            foreach (var c in g.components) c.destroyed = true;
            g.destroyed = true;
        }

        /// <summary>
        /// Clones the object with its children and components: fields are copied, and those that
        /// pointed inside the original point at the matching parts of the clone.
        /// </summary>
        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject Make(GameObject o)
            {
                var copy = new GameObject(o.name) { tag = o.tag, layer = o.layer, activeSelf = o.activeSelf };
                map[o] = copy;
                map[o.transform] = copy.transform;
                foreach (var c in o.components.Skip(1))
                {
                    var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    cc.gameObject = copy;
                    copy.components.Add(cc);
                    map[c] = cc;
                }
                foreach (var child in o.transform.children) Make(child.gameObject);
                return copy;
            }
            var root = Make(original);
            foreach (var pair in map.Where(p => p.Key is Component))
                for (var t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
            root.name = original.name + "(Clone)";
            root.transform.Detach();
            root.transform.parent = parent;
            root.transform.position = position;
            root.transform.rotation = rotation;
            // Awake reaches every cloned component, inactive ones too, and every field, private or
            // not serialized, was copied; Unity copies only serialized fields and wakes only
            // active objects.
            foreach (var c in map.Values.OfType<Component>().ToList()) Send(c, "Awake");
            return root;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var copy) ? copy : o;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Remap(array.GetValue(i), map), i);
                    return newArray;
                case IList list when list.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) newList.Add(Remap(item, map));
                    return newList;
                default:
                    return value;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time => (float)Scene.time;
        public static float timeSinceLevelLoad => (float)(Scene.time - Scene.levelStart);
        /// <summary>
        /// Real time is the simulated frame time here, not the wall-clock time Unity counts.
        /// </summary>
        public static float realtimeSinceStartup => (float)Scene.time;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool stopped, done;
        double resumeAt;

        internal void Advance()
        {
            if (!routine.MoveNext()) done = true;
            else if (routine.Current is WaitForSeconds wait) resumeAt = Scene.time + wait.seconds;
        }

        internal void Tick()
        {
            // As in Unity, a coroutine ends with its object's deactivation or destruction.
            if (stopped || done || !Object.Alive(owner) || !owner.gameObject.InScene || !owner.gameObject.activeInHierarchy)
            {
                done = true;
                return;
            }
            if (routine.Current is WaitForSeconds && Scene.time + 1e-5 < resumeAt) return;
            if (routine.Current is WaitUntil until && !until.predicate()) return;
            // A yielded Coroutine or nested enumerator waits only one frame here; Unity waits for
            // it to finish.
            Advance();
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }
}
