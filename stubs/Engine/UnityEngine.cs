// Stand-in for the Unity engine API (UnityEngine): not Unity's code, only the members that src/ calls,
// written from those calls, plus EngineLoop, through which the start and the tests run the frames.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (IsNull(a) && IsNull(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Returns only the name here; Unity's Object.ToString also appends the type in
        /// parentheses.
        /// </summary>
        public override string ToString() => name;

        /// <summary>
        /// Clones the whole hierarchy as "NAME(Clone)" under parent, copying each component's public fields;
        /// a field that points into the original's hierarchy is pointed at the clone's counterpart.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(original, map);
            clone.name = original.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            clone.transform.parent = parent;
            if (clone.activeInHierarchy)
            {
                clone.Activate();
            }
            return clone;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { activeSelf = source.activeSelf };
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localScale = source.transform.localScale;
            foreach (var component in source.components.Skip(1))
            {
                map[component] = clone.Attach((Component)Activator.CreateInstance(component.GetType()));
            }
            foreach (Transform child in source.transform)
            {
                CloneTree(child.gameObject, map).transform.parent = clone.transform;
            }
            return clone;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Copies public fields by reference and arrays shallowly; Unity copies serialized
            // fields, private ones marked SerializeField included, and gives the clone its own
            // copies of serializable class values.
            foreach (var field in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                object value = field.GetValue(from);
                if (value is Array array)
                {
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                    {
                        if (copy.GetValue(i) is Object item && map.TryGetValue(item, out var mapped))
                        {
                            copy.SetValue(mapped, i);
                        }
                    }
                    value = copy;
                }
                else if (value is Object reference && map.TryGetValue(reference, out var mapped))
                {
                    value = mapped;
                }
                field.SetValue(to, value);
            }
        }

        /// <summary>Destroys the object at the end of the frame, as Unity does.</summary>
        public static void Destroy(Object obj)
        {
            // Only a GameObject is accepted here, so passing a component throws
            // InvalidCastException; Unity's Destroy removes just that component.
            EngineLoop.pendingDestroy.Add((GameObject)obj);
        }

        /// <summary>No scene is ever unloaded here, so every object already survives.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            // Every object gets a RectTransform here; Unity's new GameObject gets a plain
            // Transform.
            Attach(new RectTransform());
            all.Add(this);
        }

        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform => (Transform)components[0];

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = (T)Attach(new T());
            if (activeInHierarchy && component is MonoBehaviour behaviour)
            {
                behaviour.Enable();
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>This object first, then its active children depth first.</summary>
        public T GetComponentInChildren<T>()
        {
            var own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    var found = child.gameObject.GetComponentInChildren<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        /// <summary>Activating sends Awake (once) and OnEnable to the scripts that become active in the hierarchy.</summary>
        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            // Deactivating sends nothing here; Unity sends OnDisable to the scripts that leave the
            // active hierarchy.
            activeSelf = value;
            if (!wasActive && activeInHierarchy)
            {
                Activate();
            }
        }

        internal void Activate()
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Enable();
            }
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.Activate();
                }
            }
        }

        internal void DestroyNow()
        {
            foreach (Transform child in transform)
            {
                child.gameObject.DestroyNow();
            }
            // Only OnDestroy is sent, and only to awoken scripts; Unity sends OnDisable first to
            // scripts that were enabled and active.
            foreach (var behaviour in components.OfType<MonoBehaviour>())
            {
                if (behaviour.awoken)
                {
                    EngineLoop.Send(behaviour, "OnDestroy");
                }
                behaviour.destroyed = true;
            }
            destroyed = true;
            transform.parent = null;
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// Sums local positions only; Unity's world position also applies each parent's rotation
        /// and scale.
        /// </summary>
        public Vector3 position => parentTransform == null ? localPosition : parentTransform.position + localPosition;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Matches a direct child's name only; Unity's Transform.Find also takes a path such as
        /// "a/b".
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            var siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }

        /// <summary>Enumerates a copy, so a loop may destroy or move the children it visits.</summary>
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            // Read and written as the local x and y here; in Unity it is the pivot's offset from
            // the anchors' reference point, which can differ from the local position.
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        internal void Enable()
        {
            if (!awoken)
            {
                awoken = true;
                EngineLoop.Send(this, "Awake");
            }
            EngineLoop.Send(this, "OnEnable");
        }

        /// <summary>Runs the routine at once up to its first yield, then once a frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            if (coroutine.Advance())
            {
                EngineLoop.coroutines.Add(coroutine);
            }
            return coroutine;
        }

        public void Invoke(string methodName, float time)
        {
            EngineLoop.invokes.Add((this, methodName, Time.time + time));
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation
    {
        volatile bool done;

        public bool isDone
        {
            get => done;
            internal set => done = value;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        /// <summary>Steps the routine to its next yield; false once it has ended or thrown.</summary>
        internal bool Advance()
        {
            if (!EngineLoop.Run(() => routine.MoveNext(), out bool more) || !more)
            {
                return false;
            }
            if (routine.Current is WaitForSeconds wait)
            {
                resumeTime = Time.time + wait.seconds;
            }
            return true;
        }

        /// <summary>
        /// A yielded Coroutine or IEnumerator counts as ready at once here, so the outer routine
        /// resumes the next frame; Unity waits until the nested routine has finished.
        /// </summary>
        internal bool Ready => routine.Current switch
        {
            WaitForSeconds _ => Time.time >= resumeTime,
            AsyncOperation operation => operation.isDone,
            _ => true
        };
    }

    /// <summary>
    /// Not Unity's: the frame loop of this stand-in. Each Step runs the queued async continuations, Start for the
    /// scripts that have not started, Update, the coroutines, the Invoke calls that are due and the destroys of
    /// the frame. Async continuations are posted to the thread that steps the frames, as on Unity's main thread.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<GameObject> pendingDestroy = new List<GameObject>();
        static FrameContext context = new FrameContext();

        /// <summary>Destroys every object and forgets all pending work, as quitting the player does.</summary>
        public static void Reset()
        {
            foreach (var gameObject in GameObject.all.Where(g => g.transform.parent == null).ToList())
            {
                gameObject.DestroyNow();
            }
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            context = new FrameContext();
            SynchronizationContext.SetSynchronizationContext(context);
            Time.time = 0f;
        }

        public static void Step(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            // The delta is used uncapped; Unity limits deltaTime to Time.maximumDeltaTime, a third
            // of a second by default.
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            context.RunPending();
            foreach (var behaviour in ActiveBehaviours())
            {
                if (!behaviour.started && !behaviour.destroyed)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (var behaviour in ActiveBehaviours())
            {
                if (behaviour.started && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    Send(behaviour, "Update");
                }
            }
            foreach (var coroutine in coroutines.ToList())
            {
                if (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(coroutine);
                }
                else if (coroutine.Ready && !coroutine.Advance())
                {
                    coroutines.Remove(coroutine);
                }
            }
            foreach (var due in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(due);
                if (!due.owner.destroyed)
                {
                    Send(due.owner, due.method);
                }
            }
            foreach (var gameObject in pendingDestroy.ToList())
            {
                if (!gameObject.destroyed)
                {
                    gameObject.DestroyNow();
                }
            }
            pendingDestroy.Clear();
        }

        static List<MonoBehaviour> ActiveBehaviours()
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
        }

        /// <summary>Calls a script's message by name, public or not, as Unity does; an exception is logged.</summary>
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            var method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null)
            {
                Run(() => method.Invoke(behaviour, null), out object _);
            }
        }

        internal static bool Run<T>(Func<T> work, out T result)
        {
            try
            {
                result = work();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException ? e.InnerException : e);
                result = default;
                return false;
            }
        }

        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback callback, object state) => queue.Enqueue((callback, state));

            /// <summary>Runs what was queued before this frame; what they queue waits for the next.</summary>
            public void RunPending()
            {
                for (int count = queue.Count; count > 0 && queue.TryDequeue(out var work); count--)
                {
                    Run(() => { work.callback(work.state); return true; }, out bool _);
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Mathf
    {
        public static float MoveTowards(float current, float target, float maxDelta)
        {
            return Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
        }

        /// <summary>Halves round to the even number, as in Unity.</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude => MathF.Sqrt(x * x + y * y);

        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta)
        {
            var toTarget = target - current;
            float distance = toTarget.magnitude;
            return distance <= maxDistanceDelta ? target : current + toTarget * (maxDistanceDelta / distance);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    /// <summary>An image asset; here only its name, since nothing is drawn.</summary>
    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = new Color(1f, 1f, 1f);
    }

    /// <summary>Plays no animation: a trigger is only logged.</summary>
    public class Animator : Behaviour
    {
        public void SetTrigger(string triggerName)
        {
            Debug.Log($"Animator {gameObject.name}: {triggerName}");
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    /// <summary>Kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static void SetString(string key, string value) => values[key] = value;
        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out var value) ? value : defaultValue;
        public static void DeleteAll() => values.Clear();
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft also handles public properties, dictionaries and top-level arrays, which
        /// Unity's JsonUtility skips or rejects.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
    }
}

namespace UnityEngine.UIElements
{
    /// <summary>BlitzBarPlayerLayout imports this namespace and uses none of it; this type only makes it exist.</summary>
    internal static class NamespaceMarker
    {
    }
}
