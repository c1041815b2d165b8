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

    public Transform parent => dad;
    public int childCount => kids.Count;
    public Transform GetChild(int index) => kids[index];
    public Transform Find(string path) => path.Split('/').Aggregate(this, (t, n) => t ? t.kids.FirstOrDefault(k => k.name == n) : null);

    // Every caller keeps the local placement, so worldPositionStays is never true.
    public void SetParent(Transform p, bool worldPositionStays)
    {
        bool was = go.activeInHierarchy;
        Place(p);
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
    public Vector3 forward => rotation * Vector3.forward;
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
    /// <summary>
    /// relativeTo is ignored: the turn is always applied after localRotation, about the object's
    /// own axes, whereas Unity's Space.World turns about world axes.
    /// </summary>
    public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);
}

// Callers turn only about their own axes.
public enum Space { Self = 1 }
