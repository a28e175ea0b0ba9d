// Stand-in for the Unity engine: UnityEngine.Object, GameObject, Component and the components the game uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string _name;
        public HideFlags hideFlags;

        public string name { get { return _name ?? GetType().Name; } set { _name = value; } }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && destroyed); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }
        public int GetInstanceID() { return base.GetHashCode(); }

        public static void Destroy(Object o) { Destroy(o, 0f); }
        public static void Destroy(Object o, float delay) { if (!ReferenceEquals(o, null)) PlayerLoop.DestroyLater(o, delay); }
        public static void DestroyImmediate(Object o) { if (!ReferenceEquals(o, null)) o.OnDestroyNow(); }
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }
        internal virtual void OnDestroyNow() { destroyed = true; }

        /// <summary>
        /// Puts the copy at the origin with no rotation, unlike Unity, where this overload keeps
        /// the original's position and rotation.
        /// </summary>
        public static Object Instantiate(Object original) { return Instantiate(original, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject go = original as GameObject;
            if (go != null)
            {
                GameObject copy = go.Clone(null);
                copy.transform.position = position;
                copy.transform.rotation = rotation;
                return copy;
            }
            // A component is copied alone, keeping the original's GameObject without joining its
            // list, unlike Unity, which clones the whole GameObject and returns the copy's
            // matching component.
            Object o = (Object)original.MemberwiseClone();
            o.destroyed = false;
            return o;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            // Only components are searched, so asking for GameObject gives an empty array, unlike
            // Unity, which returns the GameObjects themselves.
            return GameObject.All().Where(g => g.activeInHierarchy).SelectMany(g => g.components)
                .Where(c => type.IsInstanceOfType(c) && c).Cast<Object>().ToArray();
        }
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> _all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad, destroying;
        private bool _active = true;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _all.Add(this);
            AddComponent<Transform>();
            foreach (Type t in components) AddComponent(t);
        }

        internal static List<GameObject> All() { return _all.Where(g => g).ToList(); }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy
        {
            get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public void SetActive(bool value)
        {
            if (_active == value) return;
            _active = value;
            // Deactivating sends no OnDisable, and reactivating sends Awake and OnEnable only to
            // components never awoken, unlike Unity, which sends OnDisable on deactivation and
            // OnEnable on each reactivation.
            if (value) PlayerLoop.AwakeAll(this);
        }
        public void SetActiveRecursively(bool value)
        {
            SetActive(value);
            foreach (Transform t in transform) t.gameObject.SetActiveRecursively(value);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy) PlayerLoop.Awake(c);
            return c;
        }
        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && c); }
        public T[] GetComponents<T>() where T : Component { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() where T : Component { return GetComponentsInChildren<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> list = new List<T>();
            if (!includeInactive && !activeInHierarchy) return list.ToArray();
            list.AddRange(GetComponents<T>());
            foreach (Transform t in transform) list.AddRange(t.gameObject.GetComponentsInChildren<T>(includeInactive));
            return list.ToArray();
        }

        public void SendMessage(string method) { SendMessage(method, null); }
        public void SendMessage(string method, object value)
        {
            // A message no component handles is dropped silently, unlike Unity, whose default
            // option logs an error when there is no receiver.
            foreach (Component c in components.ToArray()) PlayerLoop.Call(c, method, value);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split('/');
                GameObject root = _all.FirstOrDefault(g => g && g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]);
                Transform t = root == null ? null : root.transform.Find(string.Join("/", parts.Skip(1)));
                return parts.Length == 1 ? root : (t == null ? null : t.gameObject);
            }
            return _all.FirstOrDefault(g => g && g.activeInHierarchy && g.name == name);
        }
        public static Object[] FindSceneObjectsOfType(Type type) { return FindObjectsOfType(type); }

        internal GameObject Clone(Transform parent)
        {
            // The suffix goes on every copied object unless already there, unlike Unity, which
            // adds it only to the top copy, even when that name already has it.
            GameObject copy = new GameObject(name.EndsWith("(Clone)") ? name : name + "(Clone)");
            copy.tag = tag;
            copy.layer = layer;
            copy._active = _active;
            Transform t = copy.transform;
            t.localPosition = transform.localPosition;
            t.localRotation = transform.localRotation;
            t.localScale = transform.localScale;
            t.parent = parent;
            foreach (Component c in components.Skip(1))
            {
                Component cc = c.CloneFor(copy);
                copy.components.Add(cc);
            }
            foreach (Transform child in transform) child.gameObject.Clone(t);
            if (copy.activeInHierarchy) PlayerLoop.AwakeAll(copy);
            return copy;
        }

        internal override void OnDestroyNow()
        {
            if (destroyed) return;
            Transform t = transform;
            destroying = true;
            foreach (Transform child in t.Cast<Transform>().ToList()) child.gameObject.OnDestroyNow();
            t.parent = null;
            foreach (Component c in components.Skip(1).ToArray()) c.OnDestroyNow();
            t.OnDestroyNow();
            base.OnDestroyNow();
            _all.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public Camera camera { get { return gameObject.camera; } }
        public Renderer renderer { get { return gameObject.renderer; } }
        public AudioSource audio { get { return gameObject.audio; } }
        public Collider collider { get { return gameObject.collider; } }
        public Animation animation { get { return gameObject.animation; } }
        public ParticleEmitter particleEmitter { get { return gameObject.particleEmitter; } }
        public new string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T[] GetComponents<T>() where T : Component { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() where T : Component { return gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public void SendMessage(string method) { gameObject.SendMessage(method); }
        public void SendMessage(string method, object value) { gameObject.SendMessage(method, value); }

        internal virtual Component CloneFor(GameObject go)
        {
            Component c = (Component)MemberwiseClone();
            c.destroyed = false;
            c.gameObject = go;
            return c;
        }
        internal override void OnDestroyNow()
        {
            if (destroyed || (this is Transform && gameObject != null && !gameObject.destroying)) return;
            // Sends no OnDisable first and calls OnDestroy even on components never awoken, unlike
            // Unity, which calls OnDisable before OnDestroy and calls OnDestroy only on objects
            // that were once active.
            PlayerLoop.Call(this, "OnDestroy", null);
            base.OnDestroyNow();
            if (gameObject != null) gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy) PlayerLoop.Call(this, value ? "OnEnable" : "OnDisable", null);
            }
        }
    }
}
