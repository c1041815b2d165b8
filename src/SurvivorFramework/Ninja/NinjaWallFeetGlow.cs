using System;
using RoR2;
using SurvivorFramework.Movement;
using UnityEngine;

namespace SurvivorFramework.Ninja
{
    // Chakra glows at the soles while the body clings to a wall. The bones are found by name in the
    // model; a missing foot or toe bone falls back to the first bone starting with that sole's
    // prefix.
    public class NinjaWallFeetGlow : MonoBehaviour
    {
        public Material glowMaterial;
        public string headBone, footL, toeL, footR, toeR;
        public string[] solePrefixL, solePrefixR;

        private SurfaceWalker walker;
        private Transform head;
        private Transform[] bones;
        private GameObject[] glows;

        private void Update()
        {
            if (!walker) walker = GetComponent<SurfaceWalker>();
            bool on = walker.onWall;
            if (glows == null)
            {
                if (!on || !glowMaterial) return;
                Build();
            }
            for (int i = 0; i < glows.Length; i++)
            {
                if (!glows[i]) continue;
                if (glows[i].activeSelf != on) glows[i].SetActive(on);
                // The glow sits just past the bone, away from the head: on the sole.
                if (on && head) glows[i].transform.position = bones[i].position + (bones[i].position - head.position).normalized * 0.05f;
            }
        }

        private void Build()
        {
            var model = GetComponent<ModelLocator>().modelTransform;
            string[] names = { footL, toeL, footR, toeR };
            bones = new Transform[names.Length];
            glows = new GameObject[names.Length];
            head = Find(model, n => n == headBone);
            for (int i = 0; i < names.Length; i++)
            {
                string prefix = (i < 2 ? solePrefixL : solePrefixR)[i % 2];
                bones[i] = Find(model, n => n == names[i]) ?? Find(model, n => n.StartsWith(prefix));
                if (bones[i]) glows[i] = NinjaFx.Particles("WallFeetGlow", bones[i], glowMaterial, 0.25f, 20f, 0.3f, true).gameObject;
            }
        }

        private static Transform Find(Transform t, Func<string, bool> match)
        {
            if (match(t.name)) return t;
            for (int i = 0; i < t.childCount; i++)
            {
                var found = Find(t.GetChild(i), match);
                if (found) return found;
            }
            return null;
        }
    }
}
