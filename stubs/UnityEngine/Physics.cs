// Stand-in for the Unity engine: colliders on layers, Rigidbody data and the Physics queries against the colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

[Serializable]
public struct LayerMask
{
    public int value;
    public static implicit operator int(LayerMask m) => m.value;
}

public struct RaycastHit
{
    public Vector3 point, normal;
    public float distance;
    public Collider collider;
}

// Character motors move the bodies; a rigid body only holds its settings.
public class Rigidbody : Component
{
    public float mass = 1f;
}

// An oriented box: centre, rotation and half extents in world space.
internal struct Box
{
    public Vector3 c, h;
    public Quaternion r;
    public Vector3 Closest(Vector3 p)
    {
        Vector3 l = Quaternion.Inverse(r) * (p - c);
        return c + r * new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
    }

    // Boxes are only tested against boxes unturned, so they overlap where they overlap on each world axis.
    public bool Overlaps(Box o) => Mathf.Abs(o.c.x - c.x) <= h.x + o.h.x && Mathf.Abs(o.c.y - c.y) <= h.y + o.h.y && Mathf.Abs(o.c.z - c.z) <= h.z + o.h.z;
}

public class Collider : Component
{
    public bool enabled = true;
    protected Collider() { Physics.all.Add(this); }

    // Capsules are a segment grown by a radius; boxes are not.
    internal virtual bool Core(out Vector3 a, out Vector3 b, out float r) { a = b = default; r = 0f; return false; }

    // As in the engine, a point inside gives itself.
    public virtual Vector3 ClosestPoint(Vector3 p)
    {
        Core(out Vector3 a, out Vector3 b, out float r);
        Vector3 ab = b - a, s = ab.sqrMagnitude < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude);
        return (p - s).magnitude <= r ? p : s + (p - s).normalized * r;
    }
}

public class CapsuleCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f, height = 2f;
    // Every capsule here stands along its object's y axis.
    internal override bool Core(out Vector3 a, out Vector3 b, out float r)
    {
        Vector3 s = transform.lossyScale;
        r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
        Vector3 c = transform.TransformPoint(center), d = transform.rotation * Vector3.up * Mathf.Max(0f, height * Mathf.Abs(s.y) / 2f - r);
        a = c - d;
        b = c + d;
        return true;
    }
}

public class BoxCollider : Collider
{
    public Vector3 size = Vector3.one;
    internal Box box => new Box { c = transform.position, r = transform.rotation, h = Vector3.Scale(size, transform.lossyScale) / 2f };
    public override Vector3 ClosestPoint(Vector3 p) => box.Closest(p);
}

public static class Physics
{
    internal static readonly List<Collider> all = new List<Collider>();

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) => SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, q);

    // Sphere tracing: the sphere steps by its distance to each collider. One it overlaps at the start is not hit.
    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
    {
        var hits = new List<RaycastHit>();
        direction = direction.normalized;
        foreach (Collider c in Live(layerMask))
        {
            float t = 0f, d;
            for (int i = 0; i < 100 && t <= maxDistance; i++, t += d)
            {
                d = Near(c.ClosestPoint, origin + direction * t, origin + direction * t, out Vector3 at) - radius;
                if (i == 0 && d <= 0f)
                {
                    break;
                }
                if (d < 1e-3f)
                {
                    Vector3 p = c.ClosestPoint(at), n = (at - p).normalized;
                    hits.Add(new RaycastHit { point = p, normal = n == Vector3.zero ? -direction : n, distance = t, collider = c });
                    break;
                }
            }
        }
        hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
        return hitInfo.collider;
    }

    public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q) => OverlapSphere(position, radius, layerMask, q).Length > 0;
    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q) => Live(layerMask).Where(c => (position - c.ClosestPoint(position)).magnitude <= radius).ToArray();
    public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction q)
    {
        var box = new Box { c = center, r = orientation, h = halfExtents };
        return Live(layerMask).Where(c => c is BoxCollider b ? box.Overlaps(b.box) : c.Core(out Vector3 p0, out Vector3 p1, out float r) && Near(box.Closest, p0, p1, out _) <= r).ToArray();
    }

    // No collider here is a trigger, so the trigger rule of a query changes nothing.
    private static Collider[] Live(int layerMask)
    {
        all.RemoveAll(c => c.destroyed);
        return all.Where(c => c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0).ToArray();
    }

    // The distance from a shape (its closest-point function) to segment a-b; convex along it, so a ternary search.
    internal static float Near(Func<Vector3, Vector3> closest, Vector3 a, Vector3 b, out Vector3 at)
    {
        float lo = 0f, hi = 1f;
        for (int i = 0; i < 30 && (b - a).sqrMagnitude > 1e-10f; i++)
        {
            Vector3 p1 = a + (b - a) * (lo + (hi - lo) / 3f), p2 = a + (b - a) * (hi - (hi - lo) / 3f);
            if ((p1 - closest(p1)).sqrMagnitude < (p2 - closest(p2)).sqrMagnitude)
            {
                hi -= (hi - lo) / 3f;
            }
            else
            {
                lo += (hi - lo) / 3f;
            }
        }
        at = a + (b - a) * ((lo + hi) / 2f);
        return (at - closest(at)).magnitude;
    }
}
