// Stand-in for the Unity engine: Transform, the hierarchy with local and world placement.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Transform : Component
{
    internal readonly List<Transform> kids = new List<Transform>();
    private Transform dad;
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public Transform parent { get => dad; set => SetParent(value, true); }
    public Transform root => dad ? dad.root : this;
    public int childCount => kids.Count;
    public Transform GetChild(int index) => kids[index];
    public Transform Find(string path) => path.Split('/').Aggregate(this, (t, n) => t ? t.kids.FirstOrDefault(k => k.name == n) : null);

    public void SetParent(Transform p, bool worldPositionStays)
    {
        Vector3 pos = position, s = lossyScale;
        Quaternion rot = rotation;
        bool was = go.activeInHierarchy;
        Place(p);
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
            localScale = p ? new Vector3(s.x / p.lossyScale.x, s.y / p.lossyScale.y, s.z / p.lossyScale.z) : s;
        }
        if (was != go.activeInHierarchy)
        {
            Engine.Activate(go, !was);
        }
    }

    // Moves in the hierarchy keeping the local placement, without activation messages.
    internal void Place(Transform p)
    {
        dad?.kids.Remove(this);
        dad = p;
        p?.kids.Add(this);
    }

    public Vector3 position { get => dad ? dad.TransformPoint(localPosition) : localPosition; set => localPosition = dad ? dad.InverseTransformPoint(value) : value; }
    public Quaternion rotation { get => dad ? dad.rotation * localRotation : localRotation; set => localRotation = dad ? Quaternion.Inverse(dad.rotation) * value : value; }
    public Vector3 lossyScale => dad ? Vector3.Scale(dad.lossyScale, localScale) : localScale;
    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 q = localPosition + localRotation * Vector3.Scale(localScale, p);
        return dad ? dad.TransformPoint(q) : q;
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
        Vector3 q = Quaternion.Inverse(localRotation) * ((dad ? dad.InverseTransformPoint(p) : p) - localPosition);
        return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
    }
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
    {
        Quaternion q = Quaternion.Euler(xAngle, yAngle, zAngle);
        if (relativeTo == Space.Self)
        {
            localRotation = localRotation * q;
        }
        else
        {
            rotation = q * rotation;
        }
    }
}

public enum Space { World, Self }
