// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject, Time.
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

    public static GameObject Instantiate(GameObject original) => Engine.Clone(original, null, null, default);
    public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Clone(original, parent, null, default);
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Engine.Clone(original, null, position, rotation);
}

public sealed class GameObject : Object
{
    internal readonly List<Component> comps = new List<Component>();
    [SerializeField] internal bool self = true;
    public int layer;
    public Transform transform { get; }

    public GameObject(string name)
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
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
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
    public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
}

public class Behaviour : Component
{
    internal bool awoken, started;

    // No caller turns a behaviour off, so one runs while its object is active.
    internal bool runs => !destroyed && awoken && go.activeInHierarchy;

    // Awake runs once, when the object is first active; OnEnable and OnDisable follow activation.
    internal override void Activate(bool on)
    {
        if (on && !awoken)
        {
            awoken = true;
            Send("Awake");
        }
        if (awoken && !destroyed)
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
            Console.Error.WriteLine("Exception: " + e.InnerException);
        }
    }
}

public class MonoBehaviour : Behaviour
{
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
}

public static class Time
{
    public static float time, deltaTime = 0.02f, fixedDeltaTime = 0.02f;
}
