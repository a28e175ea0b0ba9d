// Stand-in for the Unity engine: Time, Input (set by the host), KeyCode, Touch and Event.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Game time stands in for real time here, so this value follows timeScale and stops when
        /// it is 0, while Unity's counts real seconds whatever timeScale is.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
        public static float timeScale = 1f;
        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum IMECompositionMode { Auto, On, Off }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
        public int tapCount;
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _pending = new HashSet<KeyCode>(), _now = new HashSet<KeyCode>(), _before = new HashSet<KeyCode>();
        private static readonly List<KeyCode> _pressedInFrame = new List<KeyCode>();
        private static string _pendingString = "";
        private static float _pendingWheel;

        public static Vector3 mousePosition { get; private set; }
        public static string inputString { get; private set; }
        public static string compositionString { get { return ""; } }
        public static IMECompositionMode imeCompositionMode = IMECompositionMode.Auto;
        public static Touch[] touches { get { return new Touch[0]; } }
        public static int touchCount { get { return 0; } }
        private static float _wheel;

        /// <summary>Host: moves the mouse to a point in screen pixels, y from the top.</summary>
        public static void SetMouse(float x, float yFromTop) { mousePosition = new Vector3(x, Screen.height - yFromTop, 0); }
        /// <summary>Host: holds or releases a key (or a mouse button, KeyCode.Mouse0 ...) from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool down) { if (down) _pending.Add(key); else _pending.Remove(key); }
        /// <summary>Host: text typed for the next frame.</summary>
        public static void Type(string text) { _pendingString += text; }
        /// <summary>Host: turns the mouse wheel for the next frame.</summary>
        public static void Scroll(float delta) { _pendingWheel += delta; }

        internal static void BeginFrame()
        {
            _before.Clear();
            _before.UnionWith(_now);
            _now.Clear();
            _now.UnionWith(_pending);
            _pressedInFrame.Clear();
            _pressedInFrame.AddRange(_now.Except(_before));
            inputString = _pendingString;
            _pendingString = "";
            _wheel = _pendingWheel;
            _pendingWheel = 0;
        }

        internal static IEnumerable<Event> FrameEvents()
        {
            foreach (KeyCode k in _pressedInFrame.Where(k => k < KeyCode.Mouse0)) yield return new Event { type = EventType.KeyDown, keyCode = k };
            foreach (KeyCode k in _before.Except(_now).Where(k => k < KeyCode.Mouse0)) yield return new Event { type = EventType.KeyUp, keyCode = k };
            foreach (char c in inputString) yield return new Event { type = EventType.KeyDown, character = c };
        }

        public static bool GetKey(KeyCode key) { return _now.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _now.Contains(key) && !_before.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !_now.Contains(key) && _before.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        /// <summary>
        /// Every axis but the scroll wheel reads 0 here, while Unity reads the axes set up in its
        /// input settings.
        /// </summary>
        public static float GetAxis(string axis) { return axis == "Mouse ScrollWheel" ? _wheel : 0f; }
    }

    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
        Used = 12, Ignore = 11,
        mouseDown = 0, mouseUp = 1, mouseMove = 2, mouseDrag = 3, keyDown = 4, keyUp = 5, scrollWheel = 6, repaint = 7, layout = 8,
        used = 12, ignore = 11
    }

    [System.Flags]
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

    public class Event
    {
        public EventType type;
        public KeyCode keyCode;
        public char character;
        public EventModifiers modifiers;
        public Vector2 mousePosition;
        public int button;
        public static Event current;
        public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
        public bool isMouse { get { return type <= EventType.MouseDrag; } }
        public bool shift { get { return (modifiers & EventModifiers.Shift) != 0; } }
        public bool control { get { return (modifiers & EventModifiers.Control) != 0; } }
        public bool alt { get { return (modifiers & EventModifiers.Alt) != 0; } }
        public void Use() { type = EventType.Used; }

        public static Event KeyboardEvent(string key)
        {
            Event e = new Event { type = EventType.KeyDown };
            // The prefixes are stripped and dropped, so modifiers stays None, while Unity sets
            // Control, Shift, Alt or Command from them. Any name other than these two and single
            // characters leaves keyCode as None.
            string k = key.TrimStart('^', '#', '&', '%');
            if (k == "return") e.keyCode = KeyCode.Return;
            else if (k == "escape") e.keyCode = KeyCode.Escape;
            else if (k.Length == 1) e.keyCode = (KeyCode)char.ToLowerInvariant(k[0]);
            return e;
        }
        public override bool Equals(object o)
        {
            Event e = o as Event;
            return e != null && e.type == type && e.keyCode == keyCode && e.modifiers == modifiers;
        }
        public override int GetHashCode() { return (int)keyCode ^ ((int)type << 16); }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightApple = 309, RightCommand = 309, LeftApple = 310, LeftCommand = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        World0 = 160
    }
}
