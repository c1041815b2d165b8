using RoR2;
using UnityEngine;

namespace SurvivorFramework.Ninja
{
    internal static class NinjaFx
    {
        // A particle system drawn with mat on a new child of parent, or null without a material.
        public static ParticleSystem Particles(string name, Transform parent, Material mat, float size, float rate, float lifetime, bool loop)
        {
            if (!mat) return null;
            var g = new GameObject(name);
            g.transform.SetParent(parent, false);
            var ps = g.AddComponent<ParticleSystem>();
            // The duration cannot change while the system plays, and adding it starts it.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = loop;
            main.duration = 0.5f;
            main.startLifetime = lifetime;
            main.startSize = size;
            main.startSpeed = 0.5f;
            var emission = ps.emission;
            emission.rateOverTime = rate;
            g.GetComponent<ParticleSystemRenderer>().sharedMaterial = mat;
            // A clone of an effect prefab starts by itself; a system made in place starts here.
            main.playOnAwake = true;
            ps.Play();
            return ps;
        }

        // An effect prefab named name, playing a burst of particles with mat for duration seconds.
        public static GameObject Effect(Material mat, string name, float size, float duration, string soundEvent)
        {
            if (!mat) return null;
            var temp = new GameObject(name);
            var prefab = R2API.PrefabAPI.InstantiateClone(temp, name, false);
            Object.Destroy(temp);
            var effect = prefab.AddComponent<EffectComponent>();
            effect.applyScale = true;
            effect.soundName = soundEvent;
            effect.duration = duration;
            Particles("Particles", prefab.transform, mat, size, 60f, duration, false);
            return prefab;
        }
    }

    public static class NinjaSmoke
    {
        // The spawn puff: a short burst of smoke, registrable as an effect.
        public static GameObject Build(Material mat, string name) => NinjaFx.Effect(mat, name, 1.5f, 1f, null);
    }

    public static class NinjaSpeedLines
    {
        // Streaks that last duration seconds and play soundEvent, registrable as an effect.
        public static GameObject Build(Material mat, string name, float duration, string soundEvent) => NinjaFx.Effect(mat, name, 0.15f, duration, soundEvent);

        // The lines lie along the way from one point to the other: centred between them, facing
        // along it and scaled to its length.
        public static void Spawn(GameObject prefab, Vector3 from, Vector3 to, bool transmit)
        {
            if (!prefab) return;
            var way = to - from;
            EffectManager.SpawnEffect(prefab, new EffectData
            {
                origin = (from + to) * 0.5f,
                start = from,
                rotation = way.sqrMagnitude > 0f ? Quaternion.LookRotation(way) : Quaternion.identity,
                scale = way.magnitude,
            }, transmit);
        }
    }
}
