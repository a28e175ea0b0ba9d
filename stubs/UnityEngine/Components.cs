// Stand-in for the Unity engine: cameras, renderers, colliders and physics rays, audio, particles and animation.
// Nothing is rendered or simulated; these hold what the game sets and answer what it asks from that.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [System.Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float orthographicSize = 5f;
        public bool orthographic;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = Color.black;
        public RenderTexture targetTexture;
        public DepthTextureMode depthTextureMode;
        public Rect rect = new Rect(0, 0, 1, 1);
        // The screen's aspect ratio until a value is set (Unity 4: set by the script, kept until ResetAspect).
        private float? _aspect;
        public float aspect { get { return _aspect ?? (float)Screen.width / Screen.height; } set { _aspect = value; } }
        /// <summary>
        /// pixelWidth and pixelHeight give the whole screen's size whatever rect holds, while Unity
        /// gives the size of the camera's viewport rectangle in pixels; the projections below also
        /// map over the whole screen.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        public static Camera main { get { return Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.tag == "MainCamera"); } }

        public Ray ScreenPointToRay(Vector3 p)
        {
            if (orthographic)
            {
                float h = orthographicSize, w = h * aspect;
                Vector3 local = new Vector3((p.x / Screen.width * 2 - 1) * w, (p.y / Screen.height * 2 - 1) * h, 0);
                return new Ray(transform.position + transform.rotation * local, transform.forward);
            }
            float t = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            Vector3 dir = new Vector3((p.x / Screen.width * 2 - 1) * t * aspect, (p.y / Screen.height * 2 - 1) * t, 1);
            // Both rays start at the camera itself (its position, or its own plane when
            // orthographic), while Unity starts them on the near clip plane; nearClipPlane is not
            // read here.
            return new Ray(transform.position, transform.rotation * dir);
        }
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            if (orthographic)
            {
                float h = orthographicSize, w = h * aspect;
                return new Vector3((v.x / w + 1) / 2 * Screen.width, (v.y / h + 1) / 2 * Screen.height, v.z);
            }
            float t = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            float z = v.z == 0 ? 1e-5f : v.z;
            return new Vector3((v.x / (z * t * aspect) + 1) / 2 * Screen.width, (v.y / (z * t) + 1) / 2 * Screen.height, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Ray r = ScreenPointToRay(p);
            return r.origin + r.direction * (orthographic ? p.z : p.z / Vector3.Dot(r.direction, transform.forward));
        }
        /// <summary>
        /// Render does nothing here, while Unity renders the camera's view at once.
        /// </summary>
        public void Render() { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material[] _materials = new Material[0];
        public Material material
        {
            get { return _materials.FirstOrDefault(); }
            set { if (_materials.Length == 0) _materials = new[] { value }; else _materials[0] = value; }
        }
        /// <summary>
        /// material and sharedMaterial return the same object here, and materials copies only the
        /// array. Unity's material and materials getters give the renderer its own copy of each
        /// material, so changes made through them do not reach other renderers.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return (Material[])_materials.Clone(); } set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); } }
        public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
        /// <summary>
        /// This only checks enabled and active, while Unity reports whether any camera sees the
        /// renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        /// <summary>
        /// The bounds here are a box the size of the transform's lossy scale around its position,
        /// not the box around the drawn mesh as in Unity.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents { get { return size * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public bool Contains(Vector3 p)
        {
            Vector3 a = min, b = max;
            return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
        }
        public bool Intersects(Bounds o)
        {
            Vector3 a = min, b = max, c = o.min, d = o.max;
            return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
        }
        public bool IntersectRay(Ray ray, out float distance)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector3 a = min, b = max;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < a[i] || o > b[i]) { distance = 0; return false; }
                    continue;
                }
                float t1 = (a[i] - o) / d, t2 = (b[i] - o) / d;
                tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
                tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
            }
            distance = Mathf.Max(tmin, 0);
            return tmax >= Mathf.Max(tmin, 0);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        /// <summary>
        /// Colliders without an override get the same scale-sized box, while Unity sizes a
        /// collider's bounds from its actual shape.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
        public Vector3 ClosestPointOnBounds(Vector3 p)
        {
            Bounds b = bounds;
            Vector3 a = b.min, c = b.max;
            return new Vector3(Mathf.Clamp(p.x, a.x, c.x), Mathf.Clamp(p.y, a.y, c.y), Mathf.Clamp(p.z, a.z, c.z));
        }
        internal virtual bool Hit(Ray ray, out float distance) { return bounds.IntersectRay(ray, out distance); }
        public bool Raycast(Ray ray, out RaycastHit hit, float distance)
        {
            float d;
            hit = new RaycastHit();
            if (!enabled || !gameObject.activeInHierarchy || !Hit(ray, out d) || d > distance) return false;
            hit = new RaycastHit { collider = this, distance = d, point = ray.origin + ray.direction * d };
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null || sharedMesh.vertices.Length == 0) return base.bounds;
                Vector3 a = transform.TransformPoint(sharedMesh.vertices[0]), b = a;
                foreach (Vector3 v in sharedMesh.vertices)
                {
                    Vector3 w = transform.TransformPoint(v);
                    a = new Vector3(Mathf.Min(a.x, w.x), Mathf.Min(a.y, w.y), Mathf.Min(a.z, w.z));
                    b = new Vector3(Mathf.Max(b.x, w.x), Mathf.Max(b.y, w.y), Mathf.Max(b.z, w.z));
                }
                return new Bounds((a + b) * 0.5f, b - a);
            }
        }

        /// <summary>Hits the mesh's triangles (Moller-Trumbore).</summary>
        internal override bool Hit(Ray ray, out float distance)
        {
            distance = float.PositiveInfinity;
            if (sharedMesh == null || sharedMesh.triangles.Length < 3) return base.Hit(ray, out distance);
            int[] t = sharedMesh.triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 p0 = transform.TransformPoint(sharedMesh.vertices[t[i]]);
                Vector3 e1 = transform.TransformPoint(sharedMesh.vertices[t[i + 1]]) - p0;
                Vector3 e2 = transform.TransformPoint(sharedMesh.vertices[t[i + 2]]) - p0;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                // Only the size of the determinant is tested, so triangles are hit from either
                // side; Unity's raycasts do not hit mesh back faces by default.
                if (Mathf.Abs(det) < 1e-9f) continue;
                Vector3 s = ray.origin - p0;
                float u = Vector3.Dot(s, p) / det;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(ray.direction, q) / det;
                float d = Vector3.Dot(e2, q) / det;
                if (u >= 0 && v >= 0 && u + v <= 1 && d >= 0 && d < distance) distance = d;
            }
            return !float.IsPositiveInfinity(distance);
        }
    }

    public class ParticleRenderer : Renderer { }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(transform.lossyScale, size)); } }
    }

    public struct Ray
    {
        private Vector3 _direction;
        public Vector3 origin;
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 point;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity); }
        public static RaycastHit[] RaycastAll(Ray ray, float distance) { return RaycastAll(ray, distance, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>())
            {
                RaycastHit hit;
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out hit, distance)) hits.Add(hit);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance)
        {
            RaycastHit[] hits = RaycastAll(ray, distance);
            hit = hits.FirstOrDefault();
            return hits.Length > 0;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        private float _startedAt = -1;
        public bool isPlaying { get { return _startedAt >= 0 && clip != null && (loop || Time.time - _startedAt < clip.length); } }
        public void Play() { _startedAt = Time.time; }
        public void Stop() { _startedAt = -1; }
        /// <summary>
        /// Pause is the same as Stop here, while Unity's Pause keeps the playback position.
        /// </summary>
        public void Pause() { _startedAt = -1; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
        public bool enabled = true;
        public float minSize, maxSize, minEnergy, maxEnergy, minEmission, maxEmission;
        /// <summary>
        /// This is always 0 here, while Unity counts the live particles.
        /// </summary>
        public int particleCount { get { return 0; } }
    }

    public class AnimationClip : Object
    {
        public float length;
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float time, speed = 1f, weight = 1f;
        public WrapMode wrapMode;
        public bool enabled;
        public float length { get { return clip == null ? 0 : clip.length; } }
    }

    public class Animation : Behaviour, System.Collections.IEnumerable
    {
        /// <summary>
        /// Nothing in this class adds to _states, so the indexer gives null and every Play returns
        /// false; Unity holds a state for each clip on the component.
        /// </summary>
        private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
        private string _playing;
        private float _startedAt;
        public AnimationClip clip;
        public WrapMode wrapMode;
        public bool playAutomatically = true;

        public AnimationState this[string name] { get { AnimationState s; return _states.TryGetValue(name, out s) ? s : null; } }
        public System.Collections.IEnumerator GetEnumerator() { return _states.Values.ToList().GetEnumerator(); }
        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
        public bool Play(string name, PlayMode mode)
        {
            if (!_states.ContainsKey(name)) return false;
            _playing = name;
            _startedAt = Time.time;
            return true;
        }
        public void Stop() { _playing = null; }
        public void Stop(string name) { if (_playing == name) _playing = null; }
        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return _playing == name && s != null && (s.wrapMode == WrapMode.Loop || Time.time - _startedAt < s.length);
        }
        public bool isPlaying { get { return _playing != null && IsPlaying(_playing); } }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static float fogStartDistance;
        public static float fogEndDistance = 300f;
        public static Color fogColor = Color.gray;
        public static Color ambientLight = Color.gray;
    }
}
