// Stand-in for the engine's keyboard input (not the engine's code): the host presses and releases keys.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, LeftShift = 304, LeftControl = 306, LeftAlt = 308 }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> downAt = new Dictionary<KeyCode, int>();
        /// <summary>Host: press (true) or release (false) a key; a press counts as "down" for the next frame.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && held.Add(key)) downAt[key] = Time.frameCount + 1;
            if (!down) held.Remove(key);
        }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        internal static void Clear() { held.Clear(); downAt.Clear(); }
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && downAt.TryGetValue(key, out int f) && f == Time.frameCount;
    }
}
