// Stand-in for Unity's player loop: the frame loop, Time, coroutines, and the serializer's rules for creating and cloning objects (plain, for running the game's scripts without Unity).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050 // the [Serializable] and [NonSerialized] flags are what Unity's serializer reads

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the player (what the example and the tests do in Unity's place):
    /// - Frame(deltaTime) once a frame; Reset() between tests.
    /// - A scene: build the objects under an inactive GameObject (SetActive(false)), AddComponent,
    ///   set the serialized fields, then SetActive(true): Awake and OnEnable run on first
    ///   activation, as in Unity.
    /// - An asset: ScriptableObject.Load&lt;T&gt;(setFields) fills the serializer's defaults, runs
    ///   setFields (the stored data), then Awake and OnEnable; CreateInstance runs them at once.
    /// - Physics and other engine messages: gameObject.SendMessage("OnTriggerEnter2D", collider).
    /// - Debug.isDebugBuild (false) and Application.isPlaying (true) are settable.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly object NoMethod = new object();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// One frame: Time advances, then Start (first frame of a behaviour), Update, coroutines
        /// waiting on null or another coroutine, LeanTween, LateUpdate, and coroutines waiting
        /// for the end of the frame.
        /// </summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            MonoBehaviour[] all = s_behaviours.ToArray();
            foreach (MonoBehaviour b in all)
            {
                if (!b.m_destroyed && !b.m_started && b.isActiveAndEnabled)
                {
                    b.m_started = true;
                    if (Call(b, "Start") is IEnumerator routine)
                    {
                        b.StartCoroutine(routine);
                    }
                }
            }
            Run(all, "Update");
            Resume(false);
            LeanTween.Update(Time.deltaTime);
            Run(all, "LateUpdate");
            Resume(true);
            s_coroutines.RemoveAll(c => c.m_done);
        }

        /// <summary>
        /// Destroys every GameObject (OnDisable, OnDestroy) and clears coroutines, tweens, time and
        /// the host flags.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go && go.transform.parent == null)
                {
                    Object.Destroy(go);
                }
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            LeanTween.Clear();
            Time.Clear();
            Debug.isDebugBuild = false;
            Application.isPlaying = true;
        }

        private static void Run(MonoBehaviour[] all, string message)
        {
            foreach (MonoBehaviour b in all)
            {
                if (!b.m_destroyed && b.m_started && b.isActiveAndEnabled)
                {
                    Call(b, message);
                }
            }
        }

        private static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (!c.m_done && c.Ready(endOfFrame))
                {
                    c.Step();
                }
            }
        }

        /// <summary>
        /// Calls the most derived method of that name, public or not, taking no argument or the
        /// one given. Returns NoMethod if there is none.
        /// </summary>
        internal static object Call(object target, string name, object arg = null, bool withArg = false)
        {
            Type type = target.GetType();
            if (!s_methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                {
                    foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name == name && mi.GetParameters().Length <= 1 && (m == null || mi.GetParameters().Length == 0))
                        {
                            m = mi;
                        }
                    }
                }
                s_methods[(type, name)] = m;
            }
            if (m == null)
            {
                return NoMethod;
            }
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { withArg ? arg : null } : null);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    public static class Time
    {
        private static double s_time;

        public static float time => (float)s_time;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            s_time += deltaTime;
            frameCount++;
        }

        internal static void Clear()
        {
            s_time = 0;
            deltaTime = unscaledDeltaTime = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    /// <summary>
    /// Told before its fields are stored (Instantiate, JsonUtility.ToJson) and after they are
    /// restored (Instantiate, JsonUtility.FromJsonOverwrite).
    /// </summary>
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// A running routine. A yielded IEnumerator runs nested at once; a yielded Coroutine is waited
    /// for (the waiter goes on as soon as it ends); anything else waits for the next frame.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        private object m_wait;
        private int m_frame;
        private Coroutine m_waiter;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal bool Ready(bool endOfFrame)
        {
            if (m_wait is WaitForEndOfFrame || endOfFrame)
            {
                return m_wait is WaitForEndOfFrame && endOfFrame;
            }
            return !(m_wait is Coroutine) && m_frame < Time.frameCount;
        }

        internal void Step()
        {
            while (!m_done && m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                if (!top.MoveNext())
                {
                    m_stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    m_stack.Push(nested);
                    continue;
                }
                if (top.Current is Coroutine other)
                {
                    if (other.m_done)
                    {
                        continue;
                    }
                    other.m_waiter = this;
                }
                m_wait = top.Current;
                m_frame = Time.frameCount;
                return;
            }
            m_done = true;
            if (m_waiter != null && !m_waiter.m_done)
            {
                m_waiter.Step();
            }
        }
    }

    /// <summary>
    /// Unity's serializer rules: which fields it stores (public or [SerializeField], not
    /// [NonSerialized], of a type it can store), that those never stay null (strings "", empty
    /// arrays and lists, new [Serializable] objects; UnityEngine.Object references stay null), and
    /// Instantiate's copy of them.
    /// </summary>
    internal static class Serializer
    {
        private const int MaxDepth = 7;

        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool reference = f.IsDefined(typeof(SerializeReference), true);
                    if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || reference || f.IsDefined(typeof(SerializeField), true))
                        && (reference || Storable(f.FieldType)))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static bool Storable(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Storable(t.GetElementType());
            }
            if (IsList(t))
            {
                return Storable(t.GetGenericArguments()[0]);
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                   || (t.IsValueType && (t.Assembly == typeof(Object).Assembly || (t.Attributes & TypeAttributes.Serializable) != 0)) || IsPlain(t);
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        /// <summary>
        /// A [Serializable] class of the game's (or a stand-in's) own.
        /// </summary>
        internal static bool IsPlain(Type t)
        {
            return t.IsClass && !t.IsAbstract && (t.Attributes & TypeAttributes.Serializable) != 0 && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
                   && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        internal static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static void Fill(object o, int depth)
        {
            if (depth > MaxDepth)
            {
                return;
            }
            foreach (FieldInfo f in Fields(o.GetType()))
            {
                if (f.IsDefined(typeof(SerializeReference), true))
                {
                    continue;
                }
                object v = f.GetValue(o);
                if (v == null)
                {
                    f.SetValue(o, Empty(f.FieldType, depth));
                }
                else if (v is IList list && !(v is Array a && a.Length == 0))
                {
                    Type elem = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i] == null)
                        {
                            list[i] = Empty(elem, depth);
                        }
                        else if (IsPlain(list[i].GetType()))
                        {
                            Fill(list[i], depth + 1);
                        }
                    }
                }
                else if (IsPlain(v.GetType()))
                {
                    Fill(v, depth + 1);
                }
            }
        }

        private static object Empty(Type t, int depth)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (IsList(t))
            {
                return Activator.CreateInstance(t);
            }
            if (IsPlain(t) && depth < MaxDepth)
            {
                object o = New(t);
                Fill(o, depth + 1);
                return o;
            }
            return null;
        }

        /// <summary>
        /// Copies the stored fields; references to objects that were cloned point to the clones.
        /// </summary>
        internal static void Copy(object from, object to, Dictionary<object, object> map, int depth)
        {
            (from as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
            (to as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType)
            {
                return v;
            }
            if (map.TryGetValue(v, out object done))
            {
                return done;
            }
            if (v is Object)
            {
                return v;
            }
            if (v is Array a)
            {
                Array c = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                map[v] = c;
                for (int i = 0; i < a.Length; i++)
                {
                    c.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                }
                return c;
            }
            if (v is IList list)
            {
                IList c = (IList)Activator.CreateInstance(v.GetType());
                map[v] = c;
                foreach (object item in list)
                {
                    c.Add(CopyValue(item, map, depth));
                }
                return c;
            }
            if (depth >= MaxDepth)
            {
                return null;
            }
            object copy = New(v.GetType());
            map[v] = copy;
            Copy(v, copy, map, depth + 1);
            return copy;
        }

        /// <summary>
        /// Instantiate: the GameObject is cloned with its components and children, then Awake and
        /// OnEnable run on the clone if it is active.
        /// </summary>
        internal static Object Clone(Object original, Vector3 position, Quaternion rotation)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            List<KeyValuePair<object, object>> components = new List<KeyValuePair<object, object>>();
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component)
                {
                    components.Add(pair);
                }
            }
            foreach (KeyValuePair<object, object> pair in components)
            {
                Copy(pair.Key, pair.Value, map, 0);
            }
            root.transform.position = position;
            root.transform.eulerAngles = rotation.eulerAngles;
            if (root.activeInHierarchy)
            {
                root.PropagateActive(true);
            }
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name);
            go.m_activeSelf = source.m_activeSelf;
            map[source] = go;
            if (source.transform.GetType() != typeof(Transform))
            {
                go.Attach((Component)Activator.CreateInstance(source.transform.GetType(), true));
            }
            map[source.transform] = go.transform;
            for (int i = 1; i < source.m_components.Count; i++)
            {
                Component c = (Component)Activator.CreateInstance(source.m_components[i].GetType(), true);
                go.Attach(c);
                map[source.m_components[i]] = c;
            }
            foreach (Transform child in source.transform.m_children)
            {
                CloneTree(child.gameObject, map).transform.SetParentInternal(go.transform);
            }
            return go;
        }
    }
}
