// Stand-in for the host program's engine (UnityEngine): only the members that src/ calls, plus the
// host side that says which keys are held and what went down this frame. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Rect { }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public class Transform { public Vector3 position; }

    public enum KeyCode { None, Z, LeftControl, RightControl, LeftAlt, RightAlt, LeftShift, RightShift }

    public static class GUI { public static bool enabled = true; }

    public static class Input
    {
        // Host side: the keys held, and the keys and mouse buttons that went down this frame.
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), KeysDown = new HashSet<KeyCode>();
        public static readonly HashSet<int> MouseDown = new HashSet<int>();

        public static bool GetKey(KeyCode key) => Held.Contains(key) || KeysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => MouseDown.Contains(button);
    }
}
