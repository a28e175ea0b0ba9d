// Stand-in for the Unity player's frame loop: the host calls RunFrame; it calls Awake, Start, Update,
// LateUpdate and OnGUI on the enabled components of active objects and steps coroutines and Invokes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly List<KeyValuePair<Object, float>> _toDestroy = new List<KeyValuePair<Object, float>>();

        /// <summary>What the last frame drew, in drawing order.</summary>
        public static readonly List<DrawCall> LastFrame = new List<DrawCall>();
        internal static readonly List<DrawCall> Drawing = new List<DrawCall>();

        /// <summary>Called by Application.LoadLevel with the level's name, after the old scene's objects are gone.</summary>
        public static Action<string> SceneLoader;

        internal static object Call(Component c, string method, object arg)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(Flags).FirstOrDefault(x => x.Name == method && x.DeclaringType == t
                    && x.GetParameters().Length == (arg == null ? 0 : 1)) ??
                    t.GetMethods(Flags).FirstOrDefault(x => x.Name == method && x.DeclaringType == t && x.GetParameters().Length <= 1);
                if (m == null) continue;
                object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
                try
                {
                    return m.Invoke(c, args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                    return null;
                }
            }
            return null;
        }

        internal static void Awake(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake", null);
            if (mb.enabled) Call(mb, "OnEnable", null);
        }

        internal static void AwakeAll(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray()) Awake(c);
            foreach (Transform t in go.transform) AwakeAll(t.gameObject);
        }

        internal static void DestroyLater(Object o, float delay)
        {
            _toDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
        }

        private static IEnumerable<MonoBehaviour> Live()
        {
            return GameObject.All().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray()).Where(b => b && b.enabled).ToList();
        }

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void RunFrame(float dt)
        {
            Time.Advance(dt);
            Input.BeginFrame();
            foreach (MonoBehaviour b in Live().Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start", null);
            }
            MouseMessages();
            foreach (MonoBehaviour b in Live()) if (b.started) Call(b, "Update", null);
            // Only enabled behaviours of active objects get their Invokes and coroutines run, so
            // disabling pauses them, unlike Unity, which keeps both running on a disabled script
            // and stops coroutines when the object is deactivated.
            foreach (MonoBehaviour b in Live()) b.RunInvokes();
            foreach (MonoBehaviour b in Live()) b.RunCoroutines();
            foreach (MonoBehaviour b in Live()) if (b.started) Call(b, "LateUpdate", null);

            Drawing.Clear();
            // No Layout event is sent before these events or the repaint, unlike Unity, which
            // calls OnGUI with a Layout event first.
            foreach (Event e in Input.FrameEvents())
            {
                Event.current = e;
                foreach (MonoBehaviour b in Live()) if (b.started) Call(b, "OnGUI", null);
            }
            Event.current = new Event { type = EventType.Repaint };
            foreach (MonoBehaviour b in Live()) if (b.started) Call(b, "OnGUI", null);
            LastFrame.Clear();
            LastFrame.AddRange(Drawing);

            foreach (var d in _toDestroy.Where(d => d.Value <= Time.time).ToList())
            {
                _toDestroy.Remove(d);
                d.Key.OnDestroyNow();
            }
        }

        private static GameObject _mouseOver, _mousePressed;

        private static void Send(GameObject go, string message)
        {
            if (go) foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray()) if (b && b.enabled) Call(b, message, null);
        }

        /// <summary>OnMouseEnter/Over/Exit/Down/Up/UpAsButton for the collider under the mouse, seen by the main camera.</summary>
        private static void MouseMessages()
        {
            Camera cam = Camera.main;
            GameObject over = null;
            if (cam)
            {
                RaycastHit hit;
                if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit)) over = hit.collider.gameObject;
            }
            if (over != _mouseOver)
            {
                Send(_mouseOver, "OnMouseExit");
                _mouseOver = over;
                Send(over, "OnMouseEnter");
            }
            Send(over, "OnMouseOver");
            if (Input.GetMouseButtonDown(0))
            {
                _mousePressed = over;
                Send(over, "OnMouseDown");
            }
            // No OnMouseDrag is sent while the button is held, unlike Unity, which sends it each
            // frame after OnMouseDown.
            if (Input.GetMouseButtonUp(0) && _mousePressed)
            {
                Send(_mousePressed, "OnMouseUp");
                if (_mousePressed == over) Send(over, "OnMouseUpAsButton");
                _mousePressed = null;
            }
        }

        internal static void LoadLevel(string name)
        {
            foreach (GameObject go in GameObject.All().Where(g => g.transform.parent == null && !g.keepOnLoad).ToList()) go.OnDestroyNow();
            Application.loadedLevelName = name;
            if (SceneLoader != null) SceneLoader(name);
        }
    }

    /// <summary>One text or image that a frame drew, with its rectangle.</summary>
    public sealed class DrawCall
    {
        public Rect rect;
        public string text;
        public Texture texture;

        public override string ToString()
        {
            string what = text != null ? "text \"" + text + "\"" : "image " + (texture == null ? "(none)" : texture.name);
            return string.Format("{0} at {1},{2} {3}x{4}", what, rect.x, rect.y, rect.width, rect.height);
        }
    }
}
