// Stands in for the Unity engine: the keyboard, as the host says which keys are held each frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        A, D, E, I, J, L, Q, R, T, W, Return
    }

    public static class Input
    {
        private static HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static bool typed;

        public static bool anyKey => held.Count > 0 || typed;
        public static bool anyKeyDown => down.Count > 0 || typed;

        public static bool GetKey(KeyCode key) => held.Contains(key);

        /// <summary>True in the frame the key goes down.</summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>Horizontal is -1 for A and 1 for D.</summary>
        public static float GetAxisRaw(string axisName)
        {
            if (axisName != "Horizontal") throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            return (GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.A) ? 1 : 0);
        }

        /// <summary>The keys held this frame, and any text typed into the focused input field.</summary>
        internal static void Begin(IEnumerable<KeyCode> keys, string text)
        {
            HashSet<KeyCode> now = new HashSet<KeyCode>(keys);
            down = new HashSet<KeyCode>(now.Where(key => !held.Contains(key)));
            held = now;
            typed = !string.IsNullOrEmpty(text);
            if (typed && UI.InputField.focused != null) UI.InputField.focused.text += text;
        }
    }
}
