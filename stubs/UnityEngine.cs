// Stand-in for the Unity engine (namespace UnityEngine): a plain replacement with the members the game's
// scripts and the example call. EngineLoop runs frames as the engine would: Awake, Start, Update,
// coroutines, trigger enter/exit between a rigidbody and trigger circles, and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>Clones the prefab's objects and points their references inside the prefab at the clones.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var root = original as GameObject ?? ((Component)(Object)original).gameObject;
            var clones = new Dictionary<Object, Object>();
            // The clones get Awake and Start only on the next frame EngineLoop runs; Unity calls
            // Awake on active clones during Instantiate itself.
            root.CloneInto(parent, clones);
            foreach (var clone in clones.Values.OfType<Component>())
            {
                for (var type = clone.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(clone) is Object target && clones.TryGetValue(target, out var cloned))
                            field.SetValue(clone, cloned);
                    }
                }
            }
            return (T)clones[original];
        }

        internal Object Copy() => (Object)MemberwiseClone();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        /// <summary>
        /// Position here is a stored value that ignores the parent, so moving a parent leaves its
        /// children in place, unlike Unity, where children follow.
        /// </summary>
        public Vector3 position;
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public void Translate(Vector3 translation) => position += translation;
    }

    public class RectTransform : Transform
    {
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(routine);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when a tag not defined in the project
        /// is assigned.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
            EngineLoop.Objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;
        public bool CompareTag(string tag) => this.tag == tag;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type));

        Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal void CloneInto(Transform parent, Dictionary<Object, Object> clones)
        {
            var copy = new GameObject(name) { tag = tag, layer = layer, activeSelf = activeSelf };
            copy.components.Clear();
            foreach (var component in components)
            {
                var clone = (Component)component.Copy();
                if (clone is MonoBehaviour behaviour)
                    behaviour.awoken = behaviour.started = false;
                copy.Attach(clone);
                clones[component] = clone;
            }
            copy.transform = (Transform)clones[transform];
            copy.transform.children = new List<Transform>();
            copy.transform.SetParent(parent);
            clones[this] = copy;
            foreach (var child in transform.children)
                child.gameObject.CloneInto(copy.transform, clones);
        }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal float resumeAt;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>Stand-in only: runs the frames that the engine would run.</summary>
    public static class EngineLoop
    {
        const float FrameSeconds = 1f / 30f;
        internal static List<GameObject> Objects = new List<GameObject>();
        static List<Coroutine> _Coroutines = new List<Coroutine>();
        static HashSet<(Rigidbody2D, CircleCollider2D)> _Touching = new HashSet<(Rigidbody2D, CircleCollider2D)>();
        static readonly Dictionary<(Type, string), MethodInfo> _Messages = new Dictionary<(Type, string), MethodInfo>();

        static IEnumerable<T> Active<T>() => Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
                RunFrame();
        }

        static void RunFrame()
        {
            SceneManagement.SceneManager.LoadPending();
            Time.frameCount++;
            // Each frame advances game time by a fixed 1/30 s; in Unity, deltaTime follows the
            // real frame time.
            Time.deltaTime = FrameSeconds;
            Time.time += FrameSeconds;
            // Awake waits for a frame here, even for components from new GameObject or
            // AddComponent; Unity calls Awake at once when the object is active.
            foreach (var behaviour in Active<MonoBehaviour>().Where(b => !b.awoken))
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            foreach (var behaviour in Active<MonoBehaviour>().Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in Active<MonoBehaviour>())
                Send(behaviour, "Update");
            foreach (var coroutine in _Coroutines.ToList().Where(c => Time.time >= c.resumeAt))
                Step(coroutine);
            // Trigger messages come last in the frame, after Update and coroutines; Unity sends
            // them in its physics step, before Update.
            UpdateTriggers();
        }

        internal static void Clear()
        {
            Objects = new List<GameObject>();
            _Coroutines = new List<Coroutine>();
            _Touching = new HashSet<(Rigidbody2D, CircleCollider2D)>();
        }

        static void Send(Component target, string message, params object[] args)
        {
            var key = (target.GetType(), message);
            if (!_Messages.TryGetValue(key, out var method))
                _Messages[key] = method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(target, args);
        }

        internal static Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine };
            _Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static void Step(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext())
                _Coroutines.Remove(coroutine);
            else if (coroutine.routine.Current is WaitForSeconds wait)
                coroutine.resumeAt = Time.time + wait.seconds;
            else
                coroutine.resumeAt = 0;
        }

        static void UpdateTriggers()
        {
            var circles = Active<CircleCollider2D>().Where(c => c.isTrigger).ToList();
            foreach (var body in Active<Rigidbody2D>())
            {
                foreach (var circle in circles)
                {
                    // The rigidbody counts as a single point at its position and needs no
                    // collider, and only its own object gets the messages; Unity tests the shapes
                    // of both colliders and sends trigger messages to both objects.
                    bool inside = Vector2.Distance(body.transform.position, circle.transform.position) <= circle.radius;
                    if (inside && _Touching.Add((body, circle)))
                        SendToAll(body.gameObject, "OnTriggerEnter2D", circle);
                    else if (!inside && _Touching.Remove((body, circle)))
                        SendToAll(body.gameObject, "OnTriggerExit2D", circle);
                }
            }
        }

        static void SendToAll(GameObject target, string message, Collider2D other)
        {
            foreach (var behaviour in target.components.OfType<MonoBehaviour>().ToList())
                Send(behaviour, message, other);
        }

        internal static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            direction = direction.normalized;
            // Only circle colliders are tested, and the first match in object order wins rather
            // than the nearest; the hit holds only its collider, where Unity's also carries point,
            // normal and distance.
            foreach (var circle in Active<CircleCollider2D>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                Vector2 toCenter = (Vector2)circle.transform.position - origin;
                float along = toCenter.x * direction.x + toCenter.y * direction.y;
                float centerSquared = toCenter.x * toCenter.x + toCenter.y * toCenter.y;
                float apartSquared = centerSquared - along * along;
                float radiusSquared = circle.radius * circle.radius;
                bool inside = centerSquared <= radiusSquared;
                if (inside || (along > 0 && apartSquared <= radiusSquared && along - (float)Math.Sqrt(radiusSquared - apartSquared) <= distance))
                    return new RaycastHit2D { collider = circle };
            }
            return new RaycastHit2D();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        /// <summary>Stand-in only: whether the game has quit.</summary>
        public static bool HasQuit { get; private set; }
        public static void Quit() => HasQuit = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        public static float Abs(float f) => Math.Abs(f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public Vector2 normalized => x == 0 && y == 0 ? this : new Vector2(x, y) / (float)Math.Sqrt(x * x + y * y);
        public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        /// <summary>
        /// Exact comparison; Unity's == also counts vectors a tiny distance apart as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            EngineLoop.Raycast(origin, direction, distance, layerMask);
    }

    public class Collider2D : Component
    {
        public bool isTrigger;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public class Rigidbody2D : Component
    {
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public bool flipX;
    }

    public class Animator : Component
    {
        readonly Dictionary<string, bool> _Bools = new Dictionary<string, bool>();

        /// <summary>Stand-in only: the last trigger set, which decides the state the animation shows.</summary>
        public string LastTrigger { get; private set; }

        public void SetBool(string name, bool value) => _Bools[name] = value;
        public bool GetBool(string name) => _Bools.TryGetValue(name, out var value) && value;
        public void SetTrigger(string name) => LastTrigger = name;
    }

    public class AudioSource : Component
    {
        /// <summary>Stand-in only: how many times the sound was played.</summary>
        public int PlayCount { get; private set; }
        public void Play() => PlayCount++;
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) => this.text = text;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }
}
