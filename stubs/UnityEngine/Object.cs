// Stand-in for UnityEngine's objects: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour, ScriptableObject (plain, for running the game's scripts without Unity).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps Unity's object model in memory. Each GameObject holds its Transform first in its
    /// component list and its children in that Transform, and MonoBehaviours are registered with
    /// Engine for the frame loop. Activation, enabling and destruction walk this tree and call
    /// Awake, OnEnable, OnDisable and OnDestroy by name through Engine.Call. Destroyed objects stay
    /// as instances but flag themselves, so == and the bool conversion treat them as null.
    /// Serializer.Fill gives new components their serialized defaults before they attach.
    /// </summary>
    public class Object
    {
        private static int s_nextId;
        private readonly int m_id = ++s_nextId;
        private string m_name = "";
        internal bool m_destroyed;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int GetInstanceID()
        {
            return m_id;
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        /// <summary>
        /// A destroyed object compares equal to null and converts to false.
        /// </summary>
        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return o is Object u ? this == u : o == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return m_id;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>
        /// Destroys at once (Unity waits for the end of the frame): OnDisable and OnDestroy run,
        /// children go too, and the object then compares equal to null.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (IsNull(o))
            {
                return;
            }
            if (o is GameObject go)
            {
                go.DestroyTree();
            }
            else if (o is Component c && !(c is Transform))
            {
                c.gameObject.RemoveComponent(c);
            }
            else if (o is ScriptableObject so)
            {
                Engine.Call(so, "OnDisable");
                Engine.Call(so, "OnDestroy");
                so.m_destroyed = true;
            }
            else if (!(o is Component))
            {
                o.m_destroyed = true;
            }
        }

        /// <summary>
        /// Clones a GameObject, or a component's GameObject returning the clone's component,
        /// placed at position and rotation.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Serializer.Clone(original, position, rotation);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Engine.s_objects.Add(this);
        }

        public Transform transform => (Transform)m_components[0];
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            if (c is Transform t && m_components.Count > 0)
            {
                // A RectTransform takes the place of the Transform.
                Transform old = transform;
                t.CopyFrom(old);
                m_components[0] = t;
                old.m_destroyed = true;
                return;
            }
            m_components.Add(c);
            if (c is MonoBehaviour b)
            {
                Engine.s_behaviours.Add(b);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!r.m_type.IsAbstract && GetComponent(r.m_type) == null)
                {
                    AddComponent(r.m_type);
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            Serializer.Fill(c, 0);
            Attach(c);
            if (c is MonoBehaviour b && activeInHierarchy)
            {
                b.Activate();
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Awake (first time) and OnEnable, or OnDisable, run for this object and its children
        /// whose active-in-hierarchy state changes.
        /// </summary>
        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy)
            {
                PropagateActive(!was);
            }
        }

        internal void PropagateActive(bool active)
        {
            foreach (Component c in m_components.ToArray())
            {
                if (c is MonoBehaviour b && !b.m_destroyed)
                {
                    if (active)
                    {
                        b.Activate();
                    }
                    else
                    {
                        b.Deactivate();
                    }
                }
            }
            foreach (Transform child in transform.m_children.ToArray())
            {
                if (child.gameObject.m_activeSelf)
                {
                    child.gameObject.PropagateActive(active);
                }
            }
        }

        /// <summary>
        /// Calls the method of that name (public or not) on every MonoBehaviour here, with the
        /// argument if the method takes one. Logs an error when none has it.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy)
            {
                return;
            }
            bool received = false;
            foreach (Component c in m_components.ToArray())
            {
                if (c is MonoBehaviour b && !b.m_destroyed)
                {
                    received |= Engine.Call(b, methodName, value, true) != Engine.NoMethod;
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                b.Disable();
                b.DestroyBehaviour();
            }
            m_components.Remove(c);
            c.m_destroyed = true;
        }

        internal void DestroyTree()
        {
            if (activeInHierarchy)
            {
                PropagateActive(false);
            }
            DestroyChildrenAndSelf();
            transform.SetParentInternal(null);
        }

        private void DestroyChildrenAndSelf()
        {
            foreach (Transform child in transform.m_children.ToArray())
            {
                child.gameObject.DestroyChildrenAndSelf();
            }
            foreach (Component c in m_components)
            {
                if (c is MonoBehaviour b)
                {
                    b.DestroyBehaviour();
                }
                c.m_destroyed = true;
            }
            m_destroyed = true;
            Engine.s_objects.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;

        public override string name
        {
            get { return m_gameObject.name; }
            set { m_gameObject.name = value; }
        }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
    }

    /// <summary>
    /// Position is an offset from the parent's position and euler angles add to the parent's;
    /// scale stays local.
    /// </summary>
    public class Transform : Component
    {
        [SerializeField]
        private Vector3 m_localPosition;
        [SerializeField]
        private Vector3 m_localEulerAngles;
        [SerializeField]
        private Vector3 m_localScale = Vector3.one;
        private Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        internal void CopyFrom(Transform t)
        {
            m_localPosition = t.m_localPosition;
            m_localEulerAngles = t.m_localEulerAngles;
            m_localScale = t.m_localScale;
            m_parent = t.m_parent;
            m_children.AddRange(t.m_children);
            if (m_parent != null)
            {
                m_parent.m_children[m_parent.m_children.IndexOf(t)] = this;
            }
            foreach (Transform c in m_children)
            {
                c.m_parent = this;
            }
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.position + m_localPosition; }
            set { m_localPosition = m_parent == null ? value : value - m_parent.position; }
        }

        public Vector3 eulerAngles
        {
            get { return m_parent == null ? m_localEulerAngles : m_parent.eulerAngles + m_localEulerAngles; }
            set { m_localEulerAngles = m_parent == null ? value : value - m_parent.eulerAngles; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        /// <summary>
        /// Adds the point to the world position only; Unity also applies this transform's rotation
        /// and scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + p;

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public int childCount => m_children.Count;

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is here, whereas Unity reorders root objects
            // within the scene.
            if (m_parent != null)
            {
                List<Transform> list = m_parent.m_children;
                list.Remove(this);
                list.Insert(Math.Clamp(index, 0, list.Count), this);
            }
        }

        /// <summary>
        /// Keeps the world position and angles unless worldPositionStays is false. Moving under
        /// an inactive or active parent disables or enables the object as in Unity.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, angles = eulerAngles;
            bool was = gameObject.activeInHierarchy;
            SetParentInternal(p);
            if (worldPositionStays)
            {
                position = pos;
                eulerAngles = angles;
            }
            if (was != gameObject.activeInHierarchy)
            {
                gameObject.PropagateActive(!was);
            }
        }

        internal void SetParentInternal(Transform p)
        {
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        /// <summary>
        /// On an active MonoBehaviour, turning this on or off runs OnEnable or OnDisable.
        /// </summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (this is MonoBehaviour b && gameObject.activeInHierarchy && b.m_awoken)
                {
                    if (value)
                    {
                        b.Enable();
                    }
                    else
                    {
                        b.Disable();
                    }
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        private bool m_onEnableCalled;

        internal void Activate()
        {
            if (!m_awoken)
            {
                m_awoken = true;
                Serializer.Fill(this, 0);
                Engine.Call(this, "Awake");
            }
            if (enabled && !m_destroyed && gameObject.activeInHierarchy)
            {
                Enable();
            }
        }

        internal void Enable()
        {
            if (!m_onEnableCalled)
            {
                m_onEnableCalled = true;
                Engine.Call(this, "OnEnable");
            }
        }

        internal void Disable()
        {
            if (m_onEnableCalled)
            {
                m_onEnableCalled = false;
                Engine.Call(this, "OnDisable");
            }
        }

        internal void Deactivate()
        {
            Disable();
            StopAllCoroutines();
        }

        internal void DestroyBehaviour()
        {
            StopAllCoroutines();
            if (m_awoken && !m_destroyed)
            {
                Engine.Call(this, "OnDestroy");
            }
            m_destroyed = true;
            Engine.s_behaviours.Remove(this);
        }

        /// <summary>
        /// Runs the routine up to its first yield now. Fails with an error on an inactive object.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            Engine.s_coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine.s_coroutines)
            {
                if (c.m_owner == this)
                {
                    c.m_done = true;
                }
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return Load<T>(null);
        }

        /// <summary>
        /// Host hook for loading an asset: the serializer's defaults, then the stored data
        /// (setFields), then Awake and OnEnable.
        /// </summary>
        public static T Load<T>(Action<T> setFields) where T : ScriptableObject
        {
            T o = (T)Activator.CreateInstance(typeof(T), true);
            Serializer.Fill(o, 0);
            if (setFields != null)
            {
                setFields(o);
                Serializer.Fill(o, 0);
            }
            Engine.Call(o, "Awake");
            Engine.Call(o, "OnEnable");
            return o;
        }
    }
}
