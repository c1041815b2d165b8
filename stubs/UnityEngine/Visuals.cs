// Stand-in for the Unity engine: materials, textures, renderers and particle systems as data; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine;

public enum TextureFormat { RGBA32 = 4 }
public enum TextureWrapMode { Clamp = 1 }
public enum LineAlignment { View }
public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
public enum ParticleSystemSimulationSpace { World = 1 }
public enum ParticleSystemShapeType { Sphere = 0, Cone = 4 }

public class Shader : Object
{
    private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
    public static int PropertyToID(string name) => ids.TryGetValue(name, out int id) ? id : ids[name] = ids.Count + 1;
}

public class Texture : Object
{
    public int width, height;
    public TextureWrapMode wrapMode;
}

public class Texture2D : Texture
{
    /// <summary>
    /// format and mipChain are ignored and only the size is kept, whereas a Unity texture reports
    /// its format and mip count.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
    {
        (this.width, this.height) = (width, height);
    }
    // Nothing is drawn, so the pixels are not kept.
    public void SetPixel(int x, int y, Color color) { }
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
}

public class Sprite : Object { }

// A renderer's per-object overrides; nothing is drawn, so none is kept.
public class MaterialPropertyBlock
{
    public void SetColor(int nameID, Color value) { }
}

public class Material : Object
{
    public Color color = Color.white;
    public Texture mainTexture;
    internal Material() { }
    public Material(Material source) { (m_Name, color, mainTexture) = (source.m_Name, source.color, source.mainTexture); }
}

public class Renderer : Component
{
    public bool receiveShadows = true;
    public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
    public Material sharedMaterial;
    /// <summary>
    /// The block is dropped; a Unity renderer keeps it, so its GetPropertyBlock would give back the
    /// colours set on it.
    /// </summary>
    public void SetPropertyBlock(MaterialPropertyBlock properties) { }
}

public class SkinnedMeshRenderer : Renderer { }
public class ParticleSystemRenderer : Renderer { }

public class TrailRenderer : Renderer
{
    public float time = 5f, minVertexDistance = 0.1f;
    public LineAlignment alignment;
    public AnimationCurve widthCurve;
    public Gradient colorGradient;

    // There are no trail points to clear: nothing is drawn.
    public void Clear() { }
}

[RequireComponent(typeof(ParticleSystemRenderer))]
public class ParticleSystem : Component
{
    [Serializable]
    public struct MinMaxCurve
    {
        public float constantMin, constantMax, curveMultiplier;
        public AnimationCurve curve;
        public MinMaxCurve(float min, float max) : this() { constantMin = min; constantMax = max; }
        public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { curveMultiplier = multiplier; this.curve = curve; }
        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant, constant);
    }

    [Serializable]
    public struct MinMaxGradient
    {
        public Color colorMin, colorMax;
        public Gradient gradient;
        public MinMaxGradient(Color min, Color max) : this() { colorMin = min; colorMax = max; }
        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color, color);
        public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient { gradient = gradient };
    }

    // The engine's modules are views on their system, so here they are shared objects.
    [Serializable]
    public class MainModule
    {
        public bool loop = true, playOnAwake = true;
        public float duration = 5f;
        public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f;
        public MinMaxGradient startColor = Color.white;
        public ParticleSystemSimulationSpace simulationSpace;
        public int maxParticles = 1000;
    }

    [Serializable]
    public class EmissionModule { public MinMaxCurve rateOverTime = 10f; }

    [Serializable]
    public class ShapeModule { public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone; public float radius = 1f; }

    [Serializable]
    public class SizeOverLifetimeModule { public bool enabled; public MinMaxCurve size = 1f; }

    [Serializable]
    public class ColorOverLifetimeModule { public bool enabled; public MinMaxGradient color = Color.white; }

    [field: SerializeField] public MainModule main { get; private set; } = new MainModule();
    [field: SerializeField] public EmissionModule emission { get; private set; } = new EmissionModule();
    [field: SerializeField] public ShapeModule shape { get; private set; } = new ShapeModule();
    [field: SerializeField] public SizeOverLifetimeModule sizeOverLifetime { get; private set; } = new SizeOverLifetimeModule();
    [field: SerializeField] public ColorOverLifetimeModule colorOverLifetime { get; private set; } = new ColorOverLifetimeModule();
    private bool playing;
    private float playedAt;

    // A system that does not loop is done once its duration and its longest particle life are over.
    public bool isPlaying => playing && (main.loop || Time.time - playedAt < main.duration + main.startLifetime.constantMax);

    // Systems that play on awake start whenever their object becomes active.
    internal override void Activate(bool on)
    {
        if (on && main.playOnAwake)
        {
            Play(false);
        }
        playing &= on;
    }
    public void Play(bool withChildren = true)
    {
        foreach (ParticleSystem ps in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
        {
            ps.playing = true;
            ps.playedAt = Time.time;
        }
    }
    // Every caller stops the children too.
    public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
    {
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
        {
            ps.playing = false;
        }
    }
}
