// Stand-in for the Unity engine (not Unity's code): the player loop that a host drives one frame at a time,
// coroutines, destroying, cloning, and loading scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator body;
        internal object wait;
        internal double until;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitWhile
    {
        internal readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
    }

    // The host's side of the engine: it registers scenes, sets the input and runs the frames.
    public static class Engine
    {
        // Game seconds in one frame at a time scale of 1
        public const float frameTime = 0.02f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<(Object target, double at)> doomed = new List<(Object, double)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static string activeScene = "", pendingScene;
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), nextKeys = new HashSet<KeyCode>();
        internal static string typed = "", nextTyped = "", guiClick, nextGuiClick;

        // What OnGUI drew in the last frame: labels, and buttons as [label]
        public static readonly List<string> gui = new List<string>();
        public static bool quitRequested;
        public static int frameCount;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        // Input for the next frame
        public static void PressKey(KeyCode key) => nextKeys.Add(key);

        public static void TypeCharacters(string characters)
        {
            nextTyped += characters;
            foreach (char c in characters)
            {
                if (Enum.TryParse(char.ToUpperInvariant(c).ToString(), out KeyCode key)) nextKeys.Add(key);
            }
        }

        public static void ClickGUI(string label) => nextGuiClick = label;

        public static void RunFrame()
        {
            frameCount++;
            Time.Advance();
            Swap(keys, nextKeys);
            typed = nextTyped; nextTyped = "";
            guiClick = nextGuiClick; nextGuiClick = null;

            foreach (MonoBehaviour b in Running())
            {
                if (!b.started && Runs(b)) { b.started = true; b.Send("Start"); }
            }
            // Only Start, Update and OnGUI reach the scripts here, with OnGUI called once a frame;
            // Unity also sends FixedUpdate and LateUpdate, and may call OnGUI several times in one
            // frame.
            foreach (MonoBehaviour b in Running()) if (Runs(b)) b.Send("Update");
            StepRoutines(endOfFrame: false);
            gui.Clear();
            foreach (MonoBehaviour b in Running()) if (Runs(b)) b.Send("OnGUI");

            foreach (var d in doomed.Where(d => d.at <= Time.now).ToList())
            {
                doomed.Remove(d);
                Kill(d.target);
            }
            if (pendingScene != null) LoadPendingScene();
            StepRoutines(endOfFrame: true);
        }

        // A fresh world: nothing alive, time at zero, prefs read again from the data folder
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToList()) Kill(go);
            objects.Clear();
            behaviours.Clear();
            routines.Clear();
            doomed.Clear();
            scenes.Clear();
            activeScene = "";
            pendingScene = null;
            nextKeys.Clear();
            nextTyped = "";
            nextGuiClick = null;
            gui.Clear();
            quitRequested = false;
            Time.timeScale = 1f;
            Time.now = 0;
            PlayerPrefs.Reload();
        }

        static void Swap(HashSet<KeyCode> to, HashSet<KeyCode> from)
        {
            to.Clear();
            to.UnionWith(from);
            from.Clear();
        }

        static MonoBehaviour[] Running() => behaviours.ToArray();
        static bool Runs(MonoBehaviour b) => b && b.awoken && b.isActiveAndEnabled;

        internal static void Safely(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError((e is TargetInvocationException t ? t.InnerException : e).ToString()); }
        }

        internal static MethodInfo MessageMethod(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            return messages[(type, name)] = found;
        }

        // Awake once, then OnEnable, when a behaviour first runs in an active object
        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; b.Send("Awake"); }
            if (b && b.isActiveAndEnabled) b.Send("OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToList())
            {
                if (!(c is MonoBehaviour b) || !b) continue;
                if (nowActive) Wake(b);
                else
                {
                    if (b.awoken && b.enabled) b.Send("OnDisable");
                    StopRoutines(r => r.owner == b);
                }
            }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, nowActive);
            }
        }

        // --- Coroutines ---
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator body)
        {
            var c = new Coroutine { owner = owner, body = body };
            routines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopRoutines(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in routines.Where(which).ToList()) c.done = true;
        }

        static void Step(Coroutine c)
        {
            c.frame = frameCount;
            bool more = false;
            Safely(() => more = c.body.MoveNext());
            if (!more) { c.done = true; return; }
            c.wait = c.body.Current;
            if (c.wait is WaitForSeconds w) c.until = Time.now + w.seconds;
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                // Waits are measured in game time, and deltaTime is a fixed frameTime times
                // timeScale, so a wait of 0.1 s at a time scale of 1 ends after 5 frames here,
                // whatever the real time.
                case WaitForSeconds _: return Time.now >= c.until - 1e-6;
                case WaitWhile w: return !w.predicate();
                case Coroutine inner: return inner.done;
                default: return true;
            }
        }

        static void StepRoutines(bool endOfFrame)
        {
            foreach (Coroutine c in routines.ToList())
            {
                if (c.done || (c.wait is WaitForEndOfFrame) != endOfFrame || (!endOfFrame && c.frame == frameCount)) continue;
                if (!c.owner) { c.done = true; continue; }
                if (Ready(c)) Step(c);
            }
            routines.RemoveAll(c => c.done);
        }

        // --- Destroying ---
        internal static GameObject GameObjectOf(Object o) => o is Component c ? c.gameObject : (GameObject)o;

        internal static void Destroy(Object target, float delay)
        {
            if (target) doomed.Add((target, Time.now + delay));
        }

        static void Kill(Object target)
        {
            if (!target) return;
            if (target is GameObject go)
            {
                foreach (Transform child in go.transform) Kill(child.gameObject);
                foreach (Component c in go.components.ToList()) Kill(c);
                go.transform.Link(null);
                go.destroyed = true;
                objects.Remove(go);
                return;
            }
            var component = (Component)target;
            if (component is MonoBehaviour b)
            {
                // A destroyed script gets OnDisable here but never OnDestroy, unlike Unity, which
                // also sends OnDestroy to a script it destroys.
                if (b.awoken && b.isActiveAndEnabled) b.Send("OnDisable");
                StopRoutines(r => r.owner == b);
                behaviours.Remove(b);
            }
            component.destroyed = true;
            if (!(component is Transform)) component.gameObject.components.Remove(component);
        }

        // --- Scenes ---
        internal static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.dontDestroy).ToList()) Kill(go);
            activeScene = name;
            // A name with no registered builder still clears the current objects here and leaves
            // an empty scene, where Unity logs an error and keeps the scene it has.
            if (scenes.TryGetValue(name, out Action build)) build();
            SceneManager.RaiseLoaded(new Scene(name));
        }

        // --- Cloning, as Instantiate does: the whole hierarchy, its serialized fields, references inside it remapped ---
        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Shell(GameObjectOf(original), map);
            copy.name = GameObjectOf(original).name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, c.GetType(), map);
            }
            copy.transform.Link(parent);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (copy.activeInHierarchy) ActivationChanged(copy, true);
            return (T)map[original];
        }

        static GameObject Shell(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform.GetType(), source.activeSelf);
            Transform t = copy.transform;
            map[source.transform] = t;
            foreach (Component c in source.components.Skip(1)) map[c] = copy.Attach(c.GetType());
            t.localPosition = source.transform.localPosition;
            t.rotation = source.transform.rotation;
            t.localScale = source.transform.localScale;
            map[source] = copy;
            foreach (Transform child in source.transform) Shell(child.gameObject, map).transform.Link(t);
            return copy;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    f.SetValue(to, CloneValue(f.GetValue(from), map));
                }
            }
        }

        static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                case Events.UnityEventBase e: return e.Copy();
                case Array a:
                    Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CloneValue(a.GetValue(i), map), i);
                    return array;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list) newList.Add(CloneValue(item, map));
                    return newList;
            }
            Type type = value.GetType();
            // A value that is not serializable, such as a Dictionary in a public field, is handed
            // back as the same reference, so the original and the clone share it; Unity does not
            // copy such a field, and the clone keeps its own initial value.
            if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false) || type.Namespace?.StartsWith("System") == true) return value;
            object copy = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, type, map);
            return copy;
        }
    }
}
