// Stand-in for the Unity engine: Input, a key table the host sets, and KeyCode with the engine's numbers.
using System.Collections.Generic;

namespace UnityEngine;

public static class Input
{
    private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();

    // The host's side: a press shows as GetKeyDown during the next step.
    public static void SetKey(KeyCode key, bool down)
    {
        if (!down)
        {
            held.Remove(key);
        }
        else if (held.Add(key))
        {
            pressed.Add(key);
        }
    }
    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    internal static void EndStep() => pressed.Clear();
}

public enum KeyCode
{
    None = 0, Escape = 27, Space = 32,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    LeftShift = 304, LeftControl = 306, LeftAlt = 308, Mouse0 = 323, Mouse1, Mouse2
}
