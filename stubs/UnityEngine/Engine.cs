// Stand-in for the Unity engine: the loop the host drives, activation, destroys and the cloning of Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine;

public static class Engine
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Behaviour> live = new List<Behaviour>();
    internal static readonly List<(Object obj, float when)> later = new List<(Object, float)>();
    private static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
    private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
    private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private static Transform prefabRoot;
    private static int steps;

    // Prefabs live under this inactive object, so nothing on them runs.
    public static Transform PrefabRoot => prefabRoot ??= new GameObject("PrefabRoot") { self = false }.transform;

    // One fixed step: Start where due, FixedUpdate and Update, then the destroys that are due.
    public static void Step()
    {
        // Every step runs exactly one FixedUpdate and one Update with a fixed 0.02 second delta;
        // Unity runs Update once per rendered frame with a varying deltaTime, apart from the fixed
        // steps.
        Time.deltaTime = Time.fixedDeltaTime = 0.02f;
        Time.time = ++steps * 0.02f;
        live.RemoveAll(b => b.destroyed);
        foreach (string message in new[] { "FixedUpdate", "Update" })
        {
            foreach (Behaviour b in live.ToArray())
            {
                if (b.runs && !b.started)
                {
                    b.started = true;
                    b.Send("Start");
                }
                if (b.runs)
                {
                    b.Send(message);
                }
            }
        }
        foreach (var d in later.Where(d => d.when <= Time.time + 1e-4f).ToArray())
        {
            later.Remove(d);
            Kill(d.obj);
        }
        Input.EndStep();
    }

    // Messages are found by name, private ones too, on the class or the nearest base that declares one.
    internal static MethodInfo Message(Type type, string name)
    {
        if (!messages.TryGetValue((type, name), out MethodInfo m))
        {
            for (Type t = type; m == null && (t.Assembly != typeof(Engine).Assembly || t.Namespace != "UnityEngine"); t = t.BaseType)
            {
                m = t.GetMethod(name, All | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            messages[(type, name)] = m;
        }
        return m;
    }

    internal static void Activate(GameObject g, bool on)
    {
        foreach (Component c in g.comps.ToArray())
        {
            c.Activate(on);
        }
        foreach (Transform k in g.transform.kids.Where(k => k.go.self).ToArray())
        {
            Activate(k.go, on);
        }
    }

    internal static void Kill(Object o)
    {
        // Destroying a Transform silently does nothing here; Unity also destroys nothing but logs
        // an error.
        if (!o || o is Transform)
        {
            return;
        }
        if (o is GameObject g)
        {
            foreach (Transform k in g.transform.kids.ToArray())
            {
                Kill(k.go);
            }
            g.comps.ToList().ForEach(Kill);
            g.transform.Place(null);
            g.transform.destroyed = true;
            objects.Remove(g);
        }
        else if (o is Component c)
        {
            if (c is Behaviour b && b.awoken)
            {
                if (c.go.activeInHierarchy)
                {
                    b.Send("OnDisable");
                }
                b.Send("OnDestroy");
            }
            c.go.comps.Remove(c);
        }
        o.destroyed = true;
    }

    // As the engine's serialization: new instances get the public and [SerializeField] fields, references into the clone remapped.
    internal static GameObject Clone(GameObject og, Transform parent, Vector3? position, Quaternion rotation)
    {
        var map = new Dictionary<Object, Object>();
        GameObject clone = Build(og, map);
        foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
        {
            CopyFields(pair.Key, pair.Value, map, 0);
        }
        clone.m_Name = og.m_Name + "(Clone)";
        Transform ct = clone.transform;
        ct.Place(parent);
        if (position.HasValue || !parent)
        {
            ct.position = position ?? og.transform.position;
            ct.rotation = position.HasValue ? rotation : og.transform.rotation;
        }
        if (clone.activeInHierarchy)
        {
            Activate(clone, true);
        }
        return clone;
    }

    private static GameObject Build(GameObject o, Dictionary<Object, Object> map)
    {
        var g = new GameObject(o.m_Name) { layer = o.layer, self = o.self };
        Transform t = g.transform, ot = o.transform;
        map[o] = g;
        map[ot] = t;
        (t.localPosition, t.localRotation, t.localScale) = (ot.localPosition, ot.localRotation, ot.localScale);
        foreach (Component c in o.comps.Where(c => !(c is Transform)))
        {
            map[c] = g.Attach((Component)Activator.CreateInstance(c.GetType(), true));
        }
        foreach (Transform k in ot.kids)
        {
            Build(k.go, map).transform.Place(t);
        }
        return g;
    }

    // A new instance runs its field initialisers, as the engine's does.
    private static object New(Type type) => type.IsValueType || type.GetConstructor(All, null, Type.EmptyTypes, null) == null
        ? FormatterServices.GetUninitializedObject(type) : Activator.CreateInstance(type, true);

    private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
    {
        Type type = from.GetType();
        if (!fields.TryGetValue(type, out FieldInfo[] list))
        {
            var found = new List<FieldInfo>();
            for (Type t = type; t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                found.AddRange(t.GetFields(All | BindingFlags.DeclaredOnly).Where(f => type.IsValueType
                    || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
            }
            fields[type] = list = found.ToArray();
        }
        foreach (FieldInfo f in list)
        {
            f.SetValue(to, Copy(f.GetValue(from), map, depth + 1));
        }
    }

    // Lists, arrays, structs and [Serializable] classes are copied; other objects shared.
    private static object Copy(object v, Dictionary<Object, Object> map, int depth)
    {
        Type type = v?.GetType();
        switch (v)
        {
            case Object u:
                return map.TryGetValue(u, out Object m) ? m : u;
            case Array a:
                Array na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    na.SetValue(Copy(a.GetValue(i), map, depth), i);
                }
                return na;
            case IList l when type.IsGenericType:
                var nl = (IList)Activator.CreateInstance(type);
                foreach (object x in l)
                {
                    nl.Add(Copy(x, map, depth));
                }
                return nl;
        }
        // Every struct is copied here with all its fields, whether or not it is [Serializable];
        // Unity's serializer skips a custom struct without [Serializable], leaving that field as
        // the clone's constructor set it.
        if (v == null || type.IsPrimitive || type.IsEnum || v is string || v is Type || v is Delegate || depth > 10 || !type.IsValueType && !type.IsSerializable)
        {
            return v;
        }
        object n = New(type);
        CopyFields(v, n, map, depth);
        return n;
    }
}
