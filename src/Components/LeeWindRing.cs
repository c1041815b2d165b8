using RoR2;
using UnityEngine;

namespace RockLeeMod.Survivors.Lee.Components
{
    // A ring of wind around the body: three gusts circle it at the given radius and height above
    // its feet, each leaving a glow trail a third of a turn long, so the trails close into a ring.
    // Visual only; every peer spawns its own.
    internal class LeeWindRing : MonoBehaviour
    {
        private const int Gusts = 3;
        private static readonly Color Head = new Color(0.9f, 1f, 0.92f, 0.75f);
        private static readonly Color Tail = new Color(0.6f, 0.95f, 0.75f, 0.25f);
        private readonly Transform[] gusts = new Transform[Gusts];
        private CharacterBody body;
        private float radius;
        private float height;
        private float duration;
        private float age;

        public static void Spawn(CharacterBody body, float radius, float duration, float height)
        {
            // The host is not parented to the body, so the ring stays level while the model spins;
            // Place moves it to the body each frame.
            GameObject host = new GameObject("LeeWindRing");
            LeeWindRing ring = host.AddComponent<LeeWindRing>();
            ring.body = body;
            ring.radius = radius;
            ring.height = height;
            ring.duration = duration;
            // Each trail spans a third of the duration. The gusts stop at the duration and the
            // host goes once their trails have drained.
            float trail = duration / Gusts;
            for (int i = 0; i < Gusts; i++)
            {
                ring.gusts[i] = new GameObject("Gust" + i).transform;
                ring.gusts[i].SetParent(host.transform, false);
                LeeTechFx.Trail(ring.gusts[i], trail, 0.5f, Head, Tail);
            }
            ring.Place();
            // The trails start at the ring, not as a streak from where the gusts were made.
            foreach (Transform g in ring.gusts)
            {
                g.GetComponentInChildren<TrailRenderer>().Clear();
            }
            Destroy(host, duration + trail);
        }

        // Each gust makes one full turn over the duration, a third of a turn apart from the next.
        // The body may be gone before the ring is, which then stays where it was.
        private void Place()
        {
            if (!body)
            {
                return;
            }
            Vector3 centre = body.footPosition + Vector3.up * height;
            transform.position = centre;
            for (int i = 0; i < Gusts; i++)
            {
                float a = (age / duration + (float)i / Gusts) * Mathf.PI * 2f;
                gusts[i].position = centre + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius;
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age <= duration)
            {
                Place();
            }
        }
    }
}
