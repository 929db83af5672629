// Stand-in for the Unity engine: keyboard and mouse input, set by the host each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Unity's key codes (same numeric values).</summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106,
        K = 107, L = 108, M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116,
        U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287,
        F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
    }

    /// <summary>
    /// Held keys and buttons as the host set them; "Down" means held now but not at the previous
    /// EndFrame, "Up" the reverse. Mouse buttons are the keys Mouse0..Mouse6.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        /// <summary>Host: the pointer position in screen pixels.</summary>
        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        /// <summary>Host: 0 left, 1 right, 2 middle.</summary>
        public static void SetMouseButton(int button, bool down) => SetKey(MouseKey(button), down);

        /// <summary>Host: press or release a key.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) held.Add(key);
            else held.Remove(key);
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldLastFrame.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && heldLastFrame.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(MouseKey(button));
        public static bool GetMouseButtonDown(int button) => GetKeyDown(MouseKey(button));
        public static bool GetMouseButtonUp(int button) => GetKeyUp(MouseKey(button));

        /// <summary>-1, 0 or 1 from the keyboard: "Horizontal" is A/D and the side arrows, "Vertical" W/S and up/down.</summary>
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal":
                    return Axis(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow);
                case "Vertical":
                    return Axis(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow);
                default:
                    throw new ArgumentException("Input Axis " + axisName + " is not setup.", nameof(axisName));
            }
        }

        /// <summary>End of frame: what is held now becomes "held at the previous frame".</summary>
        internal static void EndFrame()
        {
            heldLastFrame.Clear();
            heldLastFrame.UnionWith(held);
        }

        /// <summary>Nothing held, pointer at the origin (Host.Reset).</summary>
        internal static void Reset()
        {
            held.Clear();
            heldLastFrame.Clear();
            mousePosition = Vector3.zero;
        }

        private static float Axis(KeyCode negative, KeyCode negativeAlt, KeyCode positive, KeyCode positiveAlt)
        {
            float value = 0f;
            if (held.Contains(negative) || held.Contains(negativeAlt)) value -= 1f;
            if (held.Contains(positive) || held.Contains(positiveAlt)) value += 1f;
            return value;
        }

        private static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6) throw new ArgumentException("Invalid mouse button index.", nameof(button));
            return KeyCode.Mouse0 + button;
        }
    }
}
