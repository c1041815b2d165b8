// Stand-in for the Unity engine: Animator with named layers and parameters, recording the state last played per layer.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Animator : Behaviour
{
    // Stand-in extra: the layer names in order, as the model's controller gives them.
    public string[] layerNames = { "Base Layer" };
    public float speed = 1f;
    private readonly Dictionary<string, float> values = new Dictionary<string, float>();
    private readonly Dictionary<int, string> played = new Dictionary<int, string>();

    public int GetLayerIndex(string layerName) => Array.IndexOf(layerNames, layerName);
    public void SetFloat(string name, float value) => values[name] = value;
    public float GetFloat(string name) => values.TryGetValue(name, out float v) ? v : 0f;
    public void SetBool(string name, bool value) => values[name] = value ? 1f : 0f;

    // A layer of -1 stands for the first layer, where the engine looks the state up first.
    public void Play(string stateName, int layer) => played[Math.Max(layer, 0)] = stateName;
    public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer, float fixedTimeOffset = 0f) => Play(stateName, layer);

    // Stand-in extra: the state last played on a layer, null if none.
    public string GetPlayedState(int layer) => played.TryGetValue(layer, out string s) ? s : null;
}
