// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject, Debug.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable CS0660, CS0661

namespace UnityEngine;

public sealed class SerializeField : Attribute { }

public sealed class RequireComponent : Attribute
{
    public Type type;
    public RequireComponent(Type type) { this.type = type; }
}

public class Object
{
    [SerializeField] internal string m_Name = "";
    internal bool destroyed;

    public string name
    {
        get => this is Component c ? c.go?.m_Name : m_Name;
        set { if (this is Component c) c.go.m_Name = value; else m_Name = value; }
    }
    public override string ToString() => name + " (" + GetType().FullName + ")";

    // A destroyed object compares equal to null and tests false, as in the engine.
    public static implicit operator bool(Object o) => o is object && !o.destroyed;
    public static bool operator ==(Object a, Object b) => !a || !b ? !a && !b : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    // Without a delay the object goes at once; with one, at the end of the step it falls due in.
    public static void Destroy(Object obj, float t = 0f)
    {
        if (t > 0f)
        {
            Engine.later.Add((obj, Time.time + t));
        }
        else
        {
            Engine.Kill(obj);
        }
    }
    public static void DontDestroyOnLoad(Object target) { }

    // Live scene objects only: prefabs sit under the inactive PrefabRoot.
    public static T[] FindObjectsOfType<T>() where T : Object => Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.comps.Prepend<Object>(g)).OfType<T>().ToArray();

    public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null, default);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object => (T)Engine.Clone(original, parent, worldPositionStays, null, default);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object => (T)Engine.Clone(original, parent, false, position, rotation);
}

public sealed class GameObject : Object
{
    internal readonly List<Component> comps = new List<Component>();
    [SerializeField] internal bool self = true;
    public int layer;
    public Transform transform { get; }

    public GameObject(string name = "New Game Object")
    {
        m_Name = name;
        comps.Add(transform = new Transform { go = this });
        Engine.objects.Add(this);
    }
    public bool activeSelf => self;
    public bool activeInHierarchy => self && (!transform.parent || transform.parent.go.activeInHierarchy);

    // Active as an asset: the inactive PrefabRoot above a prefab does not count.
    internal bool activeAsAsset => self && (!transform.parent || transform.parent == Engine.PrefabRoot || transform.parent.go.activeAsAsset);
    public void SetActive(bool value)
    {
        bool was = activeInHierarchy;
        self = value;
        if (was != activeInHierarchy)
        {
            Engine.Activate(this, !was);
        }
    }

    public Component AddComponent(Type type)
    {
        foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
        {
            if (!GetComponent(r.type))
            {
                AddComponent(r.type);
            }
        }
        Component c = Attach((Component)Activator.CreateInstance(type, true));
        if (activeInHierarchy)
        {
            c.Activate(true);
        }
        return c;
    }
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    internal Component Attach(Component c)
    {
        c.go = this;
        comps.Add(c);
        if (c is Behaviour b)
        {
            Engine.live.Add(b);
        }
        return c;
    }
    public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
    public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(transform, includeInactive).SelectMany(g => g.comps.OfType<T>()).ToArray();
    private static IEnumerable<GameObject> Tree(Transform t, bool includeInactive) => includeInactive || t.go.activeAsAsset
        ? t.kids.ToArray().SelectMany(k => Tree(k, includeInactive)).Prepend(t.go) : Enumerable.Empty<GameObject>();
    public T GetComponentInParent<T>() => GetComponent<T>() is T c ? c : transform.parent ? transform.parent.go.GetComponentInParent<T>() : default;
}

public class Component : Object
{
    internal GameObject go;
    public GameObject gameObject => go;
    public Transform transform => go?.transform;

    // Called when the object becomes active in the scene, or stops being so.
    internal virtual void Activate(bool on) { }
    public T GetComponent<T>() => go.GetComponent<T>();
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
}

public class Behaviour : Component
{
    [SerializeField] internal bool m_Enabled = true;
    internal bool awoken, started;

    public bool enabled
    {
        get => m_Enabled;
        set
        {
            bool was = m_Enabled;
            m_Enabled = value;
            if (was != value && awoken && go.activeInHierarchy)
            {
                Send(value ? "OnEnable" : "OnDisable");
            }
        }
    }
    internal bool runs => !destroyed && m_Enabled && awoken && go.activeInHierarchy;

    // Awake runs once, when the object is first active; OnEnable and OnDisable follow activation.
    internal override void Activate(bool on)
    {
        if (on && !awoken)
        {
            awoken = true;
            Send("Awake");
        }
        if (awoken && m_Enabled && !destroyed)
        {
            Send(on ? "OnEnable" : "OnDisable");
        }
    }

    internal void Send(string message)
    {
        try
        {
            Engine.Message(GetType(), message)?.Invoke(this, null);
        }
        catch (TargetInvocationException e)
        {
            // The engine logs a failing message and goes on with the others.
            Debug.LogException(e.InnerException);
        }
    }
}

public class MonoBehaviour : Behaviour
{
}

public class ScriptableObject : Object
{
    public static ScriptableObject CreateInstance(Type type)
    {
        var o = (ScriptableObject)Activator.CreateInstance(type, true);
        Engine.Message(type, "Awake")?.Invoke(o, null);
        Engine.Message(type, "OnEnable")?.Invoke(o, null);
        return o;
    }
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
}

public static class Debug
{
    public static void Log(object message) => Console.Error.WriteLine(message);
    public static void LogWarning(object message) => Log("Warning: " + message);
    public static void LogError(object message) => Log("Error: " + message);
    public static void LogException(Exception e) => Log("Exception: " + e);
}

public static class Time
{
    public static float time, deltaTime = 0.02f, fixedDeltaTime = 0.02f;
}
