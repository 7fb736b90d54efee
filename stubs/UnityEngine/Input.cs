// Stand-in for Unity's engine (UnityEngine): Input (keys, mouse buttons, touches) fed by the driver
// (EngineHost.PressKey/Tap/Touch): a press lasts one frame, its key-up shows the frame after.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only a few of Unity's key codes are declared, each with the same numeric value as in Unity.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        KeypadEnter = 271,
        LeftShift = 304,
        LeftControl = 306
    }

    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        FaceUp,
        FaceDown
    }

    public struct Touch
    {
        /// <summary>
        /// This Touch carries only a position. Unity's Touch also has fingerId, phase,
        /// deltaPosition and more, which code cannot read here.
        /// </summary>
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        // Pending input, applied at the start of the next frame.
        internal static readonly List<KeyCode> pendingKeys = new List<KeyCode>();
        internal static readonly List<Touch> pendingTouches = new List<Touch>();
        internal static bool pendingTap;
        internal static Vector2 pendingTapPosition;

        // This frame's input.
        static HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();
        static readonly bool[] _mouseDown = new bool[3];
        static readonly bool[] _mouseUp = new bool[3];
        static Touch[] _touches = new Touch[0];
        static Vector3 _mousePosition;

        internal static void BeginFrame()
        {
            var held = new HashSet<KeyCode>(pendingKeys);
            _down.Clear();
            _down.UnionWith(pendingKeys);
            _up.Clear();
            foreach (KeyCode k in _held)
            {
                if (!held.Contains(k)) _up.Add(k);
            }
            _held = held;
            pendingKeys.Clear();

            _mouseDown[0] = _mouseUp[0] = pendingTap;
            if (pendingTap) _mousePosition = pendingTapPosition;
            pendingTap = false;

            _touches = pendingTouches.ToArray();
            pendingTouches.Clear();
        }

        /// <summary>Clears the one-frame input at the end of a frame; held keys are kept so that
        /// their key-up shows next frame.</summary>
        internal static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
            for (int i = 0; i < 3; i++) _mouseDown[i] = _mouseUp[i] = false;
            _touches = new Touch[0];
        }

        internal static void Reset()
        {
            pendingKeys.Clear();
            pendingTouches.Clear();
            pendingTap = false;
            _held.Clear();
            EndFrame();
            _mousePosition = Vector3.zero;
        }

        public static bool GetKey(KeyCode key) { return _held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }

        /// <summary>A key or mouse button is down this frame.</summary>
        public static bool anyKey
        {
            get { return _held.Count > 0 || _mouseDown[0]; }
        }

        public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 3 && _mouseUp[button]; }

        public static Vector3 mousePosition
        {
            get { return _mousePosition; }
        }

        public static int touchCount
        {
            get { return _touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return _touches[index];
        }

        public static Touch[] touches
        {
            get { return (Touch[])_touches.Clone(); }
        }

        public static DeviceOrientation deviceOrientation
        {
            // Always Unknown in this stub. Unity reports the device's physical orientation and
            // gives Unknown only when it cannot be determined.
            get { return DeviceOrientation.Unknown; }
        }
    }
}
