// Stand-in for the Unity engine: keyboard and mouse input, set by the host each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Unity's key codes (same numeric values).</summary>
    public enum KeyCode
    {
        A = 97, D = 100, R = 114, S = 115, W = 119,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        LeftShift = 304,
        Mouse0 = 323,
    }

    /// <summary>
    /// Held keys and buttons as the host set them; "Down" means held now but not at the previous
    /// EndFrame. Mouse buttons are the keys Mouse0..Mouse6.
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
        public static bool GetMouseButton(int button) => GetKey(MouseKey(button));
        public static bool GetMouseButtonDown(int button) => GetKeyDown(MouseKey(button));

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
