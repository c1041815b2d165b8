using System;
using RoR2;
using UnityEngine;

namespace SurvivorFramework.Ninja
{
    // The chakra aura: flames, a glow and a shell around the body. It shows in full while the body
    // charges chakra, at PassiveOpacity while its passive cause holds, and not at all otherwise.
    public class NinjaChakraAura : MonoBehaviour
    {
        // The passive aura shows at 35% opacity.
        public static float PassiveOpacity = 0.35f;

        public Func<bool> passive;
        public Material flameMat, glowMat, bodyMat;
        // On copies the owner does not control: whether the owner is charging.
        public bool remoteCharging;

        public float opacity { get; private set; }

        private static readonly int ColorId = Shader.PropertyToID("_Color");
        // Light, main and dark tones, for the glow, the flames and the shell.
        private readonly Color[] colors = { new Color(0.62f, 0.88f, 1f), new Color(0.35f, 0.65f, 1f), new Color(0.18f, 0.45f, 1f) };
        private ParticleSystem[] layers;
        private MaterialPropertyBlock block;
        private CharacterBody body;
        private NinjaChakra chakra;
        private bool dirty = true;

        public void SetColors(Color light, Color main, Color dark)
        {
            colors[0] = light;
            colors[1] = main;
            colors[2] = dark;
            dirty = true;
        }

        private void Update()
        {
            if (!body) body = GetComponent<CharacterBody>();
            if (!chakra) chakra = GetComponent<NinjaChakra>();
            bool alive = body.healthComponent.alive;
            bool charging = body.hasEffectiveAuthority ? chakra.isCharging : remoteCharging;
            float target = !alive ? 0f : charging ? 1f : passive() ? PassiveOpacity : 0f;
            if (target == opacity && !dirty) return;
            opacity = target;
            dirty = false;
            if (layers == null)
            {
                // Built on first use; a missing material leaves its layer out.
                layers = new[]
                {
                    NinjaFx.Particles("AuraGlow", transform, glowMat, 2f, 10f, 0.6f, true),
                    NinjaFx.Particles("AuraFlame", transform, flameMat, 0.9f, 40f, 0.4f, true),
                    NinjaFx.Particles("AuraBody", transform, bodyMat, 2.2f, 6f, 0.5f, true),
                };
                block = new MaterialPropertyBlock();
            }
            for (int i = 0; i < layers.Length; i++)
            {
                var ps = layers[i];
                if (!ps) continue;
                block.SetColor(ColorId, new Color(colors[i].r, colors[i].g, colors[i].b, opacity));
                ps.GetComponent<ParticleSystemRenderer>().SetPropertyBlock(block);
                if (opacity > 0f && !ps.isPlaying) ps.Play();
                else if (opacity <= 0f && ps.isPlaying) ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }
}
