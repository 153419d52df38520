// A plain stand-in of the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour,
// coroutines, the scene's object lists, the life cycle by message name and Instantiate's deep clone.
#pragma warning disable SYSLIB0050 // Unity's serialization rules read [Serializable] and [NonSerialized].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

/// <summary>Thrown when a destroyed object's gameObject or transform is read, as in Unity.</summary>
public class MissingReferenceException : Exception
{
    public MissingReferenceException(string message) : base(message) { }
}

public class Object
{
    static int s_ids;
    [NonSerialized] internal int m_id = ++s_ids;
    [NonSerialized] internal bool m_destroyed;
    [NonSerialized] internal string m_name = "";

    public virtual string name { get { return m_name; } set { m_name = value; } }

    public static bool operator ==(Object a, Object b)
    {
        bool an = a is null || a.m_destroyed, bn = b is null || b.m_destroyed;
        if (an || bn) return an && bn;
        return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) { return !(a == b); }
    public static implicit operator bool(Object o) { return !(o is null) && !o.m_destroyed; }
    public override bool Equals(object o) { return o == null ? m_destroyed : ReferenceEquals(this, o); }
    public override int GetHashCode() { return m_id; }
    public override string ToString() { return name + " (" + GetType().FullName + ")"; }

    internal Object ShallowClone()
    {
        Object o = (Object)MemberwiseClone();
        o.m_id = ++s_ids;
        o.m_destroyed = false;
        return o;
    }

    /// <summary>Takes effect at the end of the frame, or after t seconds of scaled time.</summary>
    public static void Destroy(Object obj, float t)
    {
        if (obj == null) return;
        if (t <= 0f) World.pendingDestroy.Add(obj);
        else World.timedDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_time + t));
    }
    public static void Destroy(Object obj) { Destroy(obj, 0f); }

    /// <summary>Keeps the object's root (and what is under it) across scene loads.</summary>
    public static void DontDestroyOnLoad(Object target)
    {
        GameObject go = target as GameObject;
        if (go is null && target is Component c) go = c.m_go;
        if (go is null || go.m_destroyed) return;
        Transform root = go.m_transform;
        while (root.m_parent != null) root = root.m_parent;
        World.SetKept(root, true);
    }

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        return (T)World.Clone(original, position, rotation);
    }

    /// <summary>Components (or GameObjects) on active scene objects only.</summary>
    public static Object[] FindObjectsOfType(Type type)
    {
        List<Object> found = new List<Object>();
        foreach (GameObject go in World.objects.ToArray())
        {
            if (go.m_destroyed || !go.activeInHierarchy) continue;
            if (type.IsInstanceOfType(go)) { found.Add(go); continue; }
            foreach (Component c in go.m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) found.Add(c);
        }
        return found.ToArray();
    }
    public static Object FindObjectOfType(Type type)
    {
        Object[] all = FindObjectsOfType(type);
        return all.Length > 0 ? all[0] : null;
    }
    public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    public static T[] FindObjectsOfType<T>() where T : Object
    {
        Object[] all = FindObjectsOfType(typeof(T));
        T[] result = new T[all.Length];
        for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
        return result;
    }
}

public sealed class GameObject : Object
{
    [NonSerialized] internal Transform m_transform;
    [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
    [NonSerialized] internal bool m_activeSelf = true, m_inScene, m_kept;
    [NonSerialized] internal string m_tag = "Untagged";
    [NonSerialized] internal int m_layer;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name)
    {
        m_name = name;
        if (World.prefabBuild == 0)
        {
            m_inScene = true;
            World.objects.Add(this);
        }
        m_transform = new Transform();
        World.Attach(this, m_transform);
    }

    internal void Check()
    {
        if (m_destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
    }

    public Transform transform { get { Check(); return m_transform; } }
    public GameObject gameObject { get { return this; } }
    /// <summary>
    /// An undefined tag string is stored as given in this stub, unlike Unity, which throws a
    /// UnityException for a tag that is not defined in the tag manager; a null value here becomes
    /// "Untagged".
    /// </summary>
    public string tag { get { return m_tag; } set { m_tag = value ?? "Untagged"; } }
    /// <summary>
    /// Any int is stored in this stub, while Unity accepts only layers 0 to 31 and logs an error
    /// for a value outside that range.
    /// </summary>
    public int layer { get { return m_layer; } set { m_layer = value; } }
    public bool activeSelf { get { return m_activeSelf; } }
    public bool activeInHierarchy
    {
        get
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
                if (!t.m_go.m_activeSelf) return false;
            return true;
        }
    }

    /// <summary>OnDisable (and stopped coroutines) or Awake/OnEnable for what changes.</summary>
    public void SetActive(bool value)
    {
        if (m_activeSelf == value) return;
        bool was = activeInHierarchy;
        m_activeSelf = value;
        World.ActivationChanged(this, was);
    }

    public Component AddComponent(Type type)
    {
        Check();
        if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
        {
            Debug.LogError("AddComponent: '" + type + "' is not a component type that can be added");
            return null;
        }
        if (type == typeof(Transform)) return m_transform;
        // Only m_Type0 of each RequireComponent is added in this stub; Unity also adds the
        // attribute's second and third required types.
        foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            if (rc.m_Type0 != null && !rc.m_Type0.IsAbstract && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
        Component c = (Component)Activator.CreateInstance(type, true);
        World.Attach(this, c);
        if (c is MonoBehaviour mb && m_inScene && World.defer == 0 && activeInHierarchy) World.AwakeAndEnable(mb);
        return c;
    }
    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

    public Component GetComponent(Type type)
    {
        foreach (Component c in m_components)
            if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
        return null;
    }
    public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
    public T[] GetComponents<T>()
    {
        List<T> list = new List<T>();
        foreach (Component c in m_components)
            if (!c.m_destroyed && c is T t) list.Add(t);
        return list.ToArray();
    }

    internal void Collect<T>(List<T> list, bool includeInactive, bool firstOnly)
    {
        if (!includeInactive && !activeInHierarchy) return;
        foreach (Component c in m_components)
        {
            if (!c.m_destroyed && c is T t)
            {
                list.Add(t);
                if (firstOnly) return;
            }
        }
        foreach (Transform child in m_transform.m_children.ToArray())
        {
            child.m_go.Collect(list, includeInactive, firstOnly);
            if (firstOnly && list.Count > 0) return;
        }
    }
    public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        List<T> list = new List<T>();
        Collect(list, includeInactive, false);
        return list.ToArray();
    }
    public T GetComponentInChildren<T>(bool includeInactive)
    {
        List<T> list = new List<T>();
        Collect(list, includeInactive, true);
        return list.Count > 0 ? list[0] : default(T);
    }
    public T GetComponentInParent<T>()
    {
        // This walk up the parents ignores whether each GameObject is active, while Unity's
        // GetComponentInParent without includeInactive returns only components on active
        // GameObjects.
        for (Transform t = m_transform; t != null; t = t.m_parent)
        {
            T found = t.m_go.GetComponent<T>();
            if (found != null) return found;
        }
        return default(T);
    }

    public static GameObject FindGameObjectWithTag(string tag)
    {
        // A tag that is not defined gives null in this stub, unlike Unity, which throws a
        // UnityException for it.
        foreach (GameObject go in World.objects)
            if (!go.m_destroyed && go.m_tag == tag && go.activeInHierarchy) return go;
        return null;
    }
}

public class Component : Object
{
    [NonSerialized] internal GameObject m_go;

    internal void Check()
    {
        if (m_destroyed || m_go is null)
            throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
    }

    public GameObject gameObject { get { Check(); return m_go; } }
    public Transform transform { get { Check(); return m_go.m_transform; } }
    public override string name
    {
        get { return m_go is null ? m_name : m_go.m_name; }
        set { if (m_go is null) m_name = value; else m_go.m_name = value; }
    }
    public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

    public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
    public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(false); }
    public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(false); }
    public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
}

public class Behaviour : Component
{
    bool m_enabled = true;

    public bool enabled
    {
        get { return m_enabled; }
        set
        {
            if (m_enabled == value) return;
            m_enabled = value;
            if (this is MonoBehaviour mb) World.EnabledChanged(mb);
        }
    }
}

public class MonoBehaviour : Behaviour
{
    [NonSerialized] internal bool m_awoken, m_enableCalled, m_started;
    [NonSerialized] internal World.Messages m_msgs;
    [NonSerialized] internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

    /// <summary>Runs to the first yield at once; null (and an error logged) on an inactive object.</summary>
    public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }
    public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
    public Coroutine StartCoroutine(string methodName, object value)
    {
        MethodInfo m = World.FindMethod(GetType(), methodName, -1);
        if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
        {
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }
        if (!CanStart()) return null;
        IEnumerator routine;
        try
        {
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            routine = (IEnumerator)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
        catch (Exception e) { World.LogException(e); return null; }
        return Begin(routine, methodName);
    }

    bool CanStart()
    {
        if (m_destroyed || !m_go.m_inScene || !m_go.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
            return false;
        }
        return true;
    }

    Coroutine Begin(IEnumerator routine, string method)
    {
        if (routine == null || !CanStart()) return null;
        Coroutine c = new Coroutine(this, routine, method);
        m_coroutines.Add(c);
        World.coroutines.Add(c);
        World.Step(c);
        return c;
    }

    public void StopCoroutine(Coroutine routine)
    {
        if (routine != null && routine.m_owner == this) routine.Stop();
    }
    public void StopCoroutine(string methodName)
    {
        foreach (Coroutine c in m_coroutines.ToArray())
            if (c.m_method == methodName) c.Stop();
    }
    public void StopAllCoroutines()
    {
        foreach (Coroutine c in m_coroutines.ToArray()) c.Stop();
    }
}

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
    internal float m_seconds;
    public WaitForSeconds(float seconds) { m_seconds = seconds; }
}

public sealed class WaitForFixedUpdate : YieldInstruction { }

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour m_owner;
    internal string m_method;
    internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
    internal bool m_done;
    // What it waits for: 0 next frame, 1 seconds, 2 fixed step, 3 another coroutine, 4 async operation.
    internal int m_wait, m_frame, m_fixedPass;
    internal double m_until;
    internal object m_target;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
    {
        m_owner = owner; m_method = method;
        m_stack.Push(routine);
    }

    internal void Stop()
    {
        if (m_done) return;
        m_done = true;
        m_stack.Clear();
        m_owner.m_coroutines.Remove(this);
    }
}

/// <summary>The scene's objects and the frame loop's machinery.</summary>
internal static class World
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    internal static readonly List<Collider> colliders = new List<Collider>();
    internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
    internal static readonly List<Camera> cameras = new List<Camera>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static readonly List<Object> pendingDestroy = new List<Object>();
    internal static readonly List<KeyValuePair<Object, double>> timedDestroy = new List<KeyValuePair<Object, double>>();
    internal static int defer, prefabBuild, frame, fixedPass;
    internal static bool dirty;

    // ------------------------------------------------------------ messages

    internal sealed class Messages
    {
        public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnTriggerEnter, OnTriggerExit;
    }
    static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();

    internal static MethodInfo FindMethod(Type type, string name, int parameters)
    {
        for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name != name || m.IsGenericMethodDefinition) continue;
                int n = m.GetParameters().Length;
                if (parameters < 0 ? n <= 1 : n == parameters) return m;
            }
        }
        return null;
    }

    static Messages MessagesOf(Type type)
    {
        Messages m;
        if (s_messages.TryGetValue(type, out m)) return m;
        m = new Messages
        {
            Awake = FindMethod(type, "Awake", 0), OnEnable = FindMethod(type, "OnEnable", 0),
            Start = FindMethod(type, "Start", 0), FixedUpdate = FindMethod(type, "FixedUpdate", 0),
            Update = FindMethod(type, "Update", 0), LateUpdate = FindMethod(type, "LateUpdate", 0),
            OnDisable = FindMethod(type, "OnDisable", 0), OnDestroy = FindMethod(type, "OnDestroy", 0),
            OnTriggerEnter = FindMethod(type, "OnTriggerEnter", 1), OnTriggerExit = FindMethod(type, "OnTriggerExit", 1),
        };
        if (m.OnTriggerEnter != null && m.OnTriggerEnter.GetParameters()[0].ParameterType != typeof(Collider)) m.OnTriggerEnter = null;
        if (m.OnTriggerExit != null && m.OnTriggerExit.GetParameters()[0].ParameterType != typeof(Collider)) m.OnTriggerExit = null;
        s_messages[type] = m;
        return m;
    }

    internal static void Call(MonoBehaviour b, MethodInfo m, object arg = null)
    {
        if (m == null || b.m_destroyed) return;
        try
        {
            object r = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, arg == null ? null : new[] { arg }, null);
            if (r is IEnumerator e) b.StartCoroutine(e);
        }
        catch (Exception e) { LogException(e); }
    }

    internal static void LogException(Exception e)
    {
        string text = e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace;
        EngineHost.Exceptions.Add(text);
        Debug.Write(text);
    }

    // ------------------------------------------------------------ life cycle

    internal static void Attach(GameObject go, Component c)
    {
        c.m_go = go;
        go.m_components.Add(c);
        if (c is MonoBehaviour mb) mb.m_msgs = MessagesOf(c.GetType());
        if (!go.m_inScene) return;
        if (c is MonoBehaviour b) behaviours.Add(b);
        else if (c is Collider col) colliders.Add(col);
        else if (c is Rigidbody rb) bodies.Add(rb);
        else if (c is Camera cam) cameras.Add(cam);
    }

    internal static void AwakeAndEnable(MonoBehaviour b)
    {
        if (b.m_awoken || b.m_destroyed) return;
        b.m_awoken = true;
        Call(b, b.m_msgs.Awake);
        if (!b.m_destroyed && b.enabled && !b.m_enableCalled && b.m_go.activeInHierarchy)
        {
            b.m_enableCalled = true;
            Call(b, b.m_msgs.OnEnable);
        }
    }

    static void Disable(MonoBehaviour b)
    {
        if (!b.m_enableCalled) return;
        b.m_enableCalled = false;
        Call(b, b.m_msgs.OnDisable);
    }

    internal static void EnabledChanged(MonoBehaviour b)
    {
        if (!b.m_awoken || b.m_destroyed || !b.m_go.m_inScene) return;
        if (!b.enabled) Disable(b);
        else if (!b.m_enableCalled && b.m_go.activeInHierarchy)
        {
            b.m_enableCalled = true;
            Call(b, b.m_msgs.OnEnable);
        }
    }

    static List<MonoBehaviour> BehavioursUnder(GameObject go)
    {
        List<MonoBehaviour> list = new List<MonoBehaviour>();
        go.Collect(list, true, false);
        return list;
    }

    /// <summary>After a SetActive or a reparenting: the calls for what became active or inactive
    /// (during a scene build, Awake waits for the build's end).</summary>
    internal static void ActivationChanged(GameObject go, bool wasActive)
    {
        if (!go.m_inScene || go.m_destroyed) return;
        bool now = go.activeInHierarchy;
        if (now == wasActive) return;
        foreach (MonoBehaviour b in BehavioursUnder(go))
        {
            if (b.m_destroyed) continue;
            if (now)
            {
                if (!b.m_go.activeInHierarchy) continue;
                if (!b.m_awoken) { if (defer == 0) AwakeAndEnable(b); }
                else if (b.enabled && !b.m_enableCalled)
                {
                    b.m_enableCalled = true;
                    Call(b, b.m_msgs.OnEnable);
                }
            }
            else
            {
                Disable(b);
                b.StopAllCoroutines();
            }
        }
    }

    internal static void SetKept(Transform t, bool kept)
    {
        t.m_go.m_kept = kept;
        foreach (Transform c in t.m_children) SetKept(c, kept);
    }

    internal static bool Live(MonoBehaviour b)
    {
        return !b.m_destroyed && b.enabled && b.m_go.activeInHierarchy;
    }

    internal static void AwakePass()
    {
        foreach (MonoBehaviour b in behaviours.ToArray())
            if (!b.m_awoken && !b.m_destroyed && b.m_go.activeInHierarchy) AwakeAndEnable(b);
    }

    internal static void StartPass()
    {
        foreach (MonoBehaviour b in behaviours.ToArray())
        {
            if (b.m_awoken && !b.m_started && Live(b))
            {
                b.m_started = true;
                Call(b, b.m_msgs.Start);
            }
        }
    }

    internal static void UpdatePass(int which)
    {
        foreach (MonoBehaviour b in behaviours.ToArray())
        {
            MethodInfo m = which == 0 ? b.m_msgs.FixedUpdate : which == 1 ? b.m_msgs.Update : b.m_msgs.LateUpdate;
            if (m != null && b.m_started && Live(b)) Call(b, m);
        }
    }

    // ------------------------------------------------------------ coroutines

    internal static void Step(Coroutine c)
    {
        while (!c.m_done)
        {
            IEnumerator top = c.m_stack.Peek();
            bool more;
            try { more = top.MoveNext(); }
            catch (Exception e)
            {
                LogException(e);
                c.Stop();
                return;
            }
            if (c.m_done) return;
            if (!more)
            {
                c.m_stack.Pop();
                if (c.m_stack.Count == 0) { c.Stop(); return; }
                continue;
            }
            object y = top.Current;
            if (y is IEnumerator nested) { c.m_stack.Push(nested); continue; }
            c.m_frame = frame;
            c.m_target = y;
            if (y is WaitForSeconds w) { c.m_wait = 1; c.m_until = Time.s_time + w.m_seconds; }
            else if (y is WaitForFixedUpdate) { c.m_wait = 2; c.m_fixedPass = fixedPass; }
            else if (y is Coroutine) c.m_wait = 3;
            else if (y is AsyncOperation) c.m_wait = 4;
            else c.m_wait = 0;
            return;
        }
    }

    static bool Due(Coroutine c)
    {
        switch (c.m_wait)
        {
            case 0: return c.m_frame < frame;
            case 1: return c.m_frame < frame && Time.s_time >= c.m_until - 1e-6;
            case 3: return ((Coroutine)c.m_target).m_done;
            case 4: return ((AsyncOperation)c.m_target).isDone;
            default: return false;
        }
    }

    /// <summary>fixedStep: resume those waiting for this fixed step; else those due this frame.</summary>
    internal static void CoroutinePass(bool fixedStep)
    {
        if (fixedStep) fixedPass++;
        foreach (Coroutine c in coroutines.ToArray())
        {
            if (c.m_done) continue;
            if (c.m_owner.m_destroyed || !c.m_owner.m_go.activeInHierarchy) { c.Stop(); continue; }
            bool due = fixedStep ? c.m_wait == 2 && c.m_fixedPass < fixedPass : Due(c);
            if (due) Step(c);
        }
    }

    // ------------------------------------------------------------ destroying

    internal static void DestroyNow(Object o)
    {
        if (o is null || o.m_destroyed) return;
        dirty = true;
        if (o is GameObject go)
        {
            List<MonoBehaviour> list = BehavioursUnder(go);
            foreach (MonoBehaviour b in list) Disable(b);
            foreach (MonoBehaviour b in list)
                if (b.m_awoken && !b.m_destroyed) Call(b, b.m_msgs.OnDestroy);
            foreach (MonoBehaviour b in list) b.StopAllCoroutines();
            Transform t = go.m_transform;
            if (t.m_parent != null) t.m_parent.m_children.Remove(t);
            MarkDestroyed(t);
        }
        else if (o is Transform)
        {
            Debug.LogError("Destroying the transform component is not allowed.");
        }
        else if (o is Component c)
        {
            if (c is MonoBehaviour b)
            {
                Disable(b);
                if (b.m_awoken) Call(b, b.m_msgs.OnDestroy);
                b.StopAllCoroutines();
            }
            if (c is AudioSource a) a.Stop();
            c.m_destroyed = true;
            c.m_go.m_components.Remove(c);
        }
        else o.m_destroyed = true;
    }

    static void MarkDestroyed(Transform t)
    {
        t.m_go.m_destroyed = true;
        foreach (Component c in t.m_go.m_components)
        {
            if (c is AudioSource a) a.Stop();
            c.m_destroyed = true;
        }
        foreach (Transform child in t.m_children) MarkDestroyed(child);
    }

    internal static void ProcessDestroys()
    {
        while (pendingDestroy.Count > 0)
        {
            Object[] now = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (Object o in now) DestroyNow(o);
        }
        for (int i = 0; i < timedDestroy.Count; i++)
        {
            if (Time.s_time >= timedDestroy[i].Value - 1e-6)
            {
                Object o = timedDestroy[i].Key;
                timedDestroy.RemoveAt(i--);
                DestroyNow(o);
            }
        }
    }

    internal static void Compact()
    {
        coroutines.RemoveAll(c => c.m_done);
        if (!dirty) return;
        dirty = false;
        objects.RemoveAll(o => o.m_destroyed);
        behaviours.RemoveAll(o => o.m_destroyed);
        colliders.RemoveAll(o => o.m_destroyed);
        bodies.RemoveAll(o => o.m_destroyed);
        cameras.RemoveAll(o => o.m_destroyed);
    }

    /// <summary>Drops every scene object without any calls (EngineHost.Reset).</summary>
    internal static void Clear()
    {
        foreach (GameObject go in objects)
        {
            go.m_destroyed = true;
            foreach (Component c in go.m_components) c.m_destroyed = true;
        }
        foreach (Coroutine c in coroutines) c.m_done = true;
        objects.Clear(); behaviours.Clear(); colliders.Clear(); bodies.Clear(); cameras.Clear();
        coroutines.Clear(); pendingDestroy.Clear(); timedDestroy.Clear();
        defer = prefabBuild = frame = fixedPass = 0;
        dirty = false;
    }

    // ------------------------------------------------------------ Instantiate

    internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
    {
        if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject src = original as GameObject;
        if (src is null && original is Component oc) src = oc.m_go;
        if (src is null)
        {
            // Any object other than a Material, GameObject or component is copied here by
            // MemberwiseClone, so array and list fields stay shared between original and copy,
            // unlike Unity, whose Instantiate copies the object's serialized data into the clone.
            Object copy = original is Material mat ? new Material(mat) : original.ShallowClone();
            copy.m_name = original.m_name + "(Clone)";
            return copy;
        }
        Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        List<Component> pairs = new List<Component>();
        GameObject root = CloneObject(src, map, pairs);
        for (int i = 0; i < pairs.Count; i += 2) CopyFields(pairs[i], pairs[i + 1], map, 0);
        root.m_name = src.m_name + "(Clone)";
        Transform rt = root.m_transform;
        if (position.HasValue)
        {
            rt.m_localPosition = position.Value;
            rt.m_localRotation = rotation.Value;
        }
        else if (src.m_transform.m_parent != null)
        {
            rt.m_localPosition = src.m_transform.position;
            rt.m_localRotation = src.m_transform.rotation;
        }
        if (root.m_inScene && defer == 0)
        {
            foreach (MonoBehaviour b in BehavioursUnder(root))
                if (b.m_go.activeInHierarchy) AwakeAndEnable(b);
        }
        return original is Component ? (Object)map[original] : root;
    }

    static GameObject CloneObject(GameObject src, Dictionary<object, object> map, List<Component> pairs)
    {
        GameObject go = new GameObject(src.m_name);
        go.m_tag = src.m_tag;
        go.m_layer = src.m_layer;
        go.m_activeSelf = src.m_activeSelf;
        map[src] = go;
        map[src.m_transform] = go.m_transform;
        pairs.Add(src.m_transform); pairs.Add(go.m_transform);
        foreach (Component c in src.m_components.ToArray())
        {
            if (c.m_destroyed || c is Transform) continue;
            Component n = (Component)Activator.CreateInstance(c.GetType(), true);
            Attach(go, n);
            map[c] = n;
            pairs.Add(c); pairs.Add(n);
        }
        foreach (Transform child in src.m_transform.m_children.ToArray())
        {
            if (child.m_go.m_destroyed) continue;
            GameObject cg = CloneObject(child.m_go, map, pairs);
            cg.m_transform.m_parent = go.m_transform;
            go.m_transform.m_children.Add(cg.m_transform);
        }
        return go;
    }

    static readonly Assembly s_engine = typeof(Object).Assembly;

    /// <summary>Unity's rule: public or [SerializeField], not static/readonly/[NonSerialized];
    /// the engine's own fields: all but [NonSerialized].</summary>
    static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
    {
        for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
        {
            bool engine = t.Assembly == s_engine;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                if (!engine && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || !Serializable(f.FieldType))) continue;
                f.SetValue(dst, CloneValue(f.GetValue(src), map, engine, depth));
            }
        }
    }

    static bool Serializable(Type t)
    {
        // Every value type counts as serializable here, while Unity serializes a custom struct
        // field only when the struct is marked [Serializable], so a clone in this stub can carry
        // struct values that Unity's would leave at their defaults.
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
        if (typeof(Object).IsAssignableFrom(t)) return true;
        if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
        return t.IsClass && !t.IsAbstract && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t)
            && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
    }

    static object CloneValue(object v, Dictionary<object, object> map, bool engine, int depth)
    {
        if (v == null) return null;
        if (v is Object uo)
        {
            object mapped;
            return map.TryGetValue(uo, out mapped) ? mapped : uo;
        }
        Type t = v.GetType();
        if (t.IsValueType || v is string) return v;
        if (depth > 10 || v is Delegate) return null;
        if (v is Array a)
        {
            Array n = Array.CreateInstance(t.GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) n.SetValue(CloneValue(a.GetValue(i), map, engine, depth + 1), i);
            return n;
        }
        if (v is IList list && t.IsGenericType)
        {
            IList n = (IList)Activator.CreateInstance(t);
            foreach (object e in list) n.Add(CloneValue(e, map, engine, depth + 1));
            return n;
        }
        if (v is IDictionary d)
        {
            IDictionary n = (IDictionary)Activator.CreateInstance(t);
            foreach (DictionaryEntry e in d) n[e.Key] = CloneValue(e.Value, map, engine, depth + 1);
            return n;
        }
        object o;
        try { o = Activator.CreateInstance(t, true); }
        catch (MissingMethodException) { o = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
        CopyFields(v, o, map, depth + 1);
        return o;
    }
}
