// Stand-in for Unity's physics queries, rendering reads, animation and audio as far as the game's
// scripts use them: box colliders with real ray casts and trigger entry, camera frustum math and
// renderer visibility. Nothing is drawn and no sound is played.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }
        internal abstract bool Raycast(Ray ray, out float distance);
        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Rigidbody>() != null) return t.gameObject.GetComponent<Rigidbody>();
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => WorldBounds(transform, new Bounds(center, size));

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            var b = new Bounds(t.TransformPoint(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
                b.Encapsulate(t.TransformPoint(corner));
            }
            return b;
        }

        /// <summary>Slab test in the box's own space, so turned and scaled boxes are hit where they stand.</summary>
        internal override bool Raycast(Ray ray, out float distance)
        {
            distance = 0;
            Vector3 o = transform.InverseTransformPoint(ray.origin), d = transform.InverseTransformVector(ray.direction);
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-9f)
                {
                    if (o[axis] < min[axis] || o[axis] > max[axis]) return false;
                    continue;
                }
                float t1 = (min[axis] - o[axis]) / d[axis], t2 = (max[axis] - o[axis]) / d[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            // As Unity: a ray that starts inside a collider does not hit it.
            if (near < 0 || far < near) return false;
            distance = near;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public struct RaycastHit
    {
        public float distance { get; set; }
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Live() =>
            Engine.sceneObjects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled && !c.destroyed).ToList();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Raycast(ray, out float d) && d <= best)
                {
                    best = d;
                    found = true;
                    hitInfo = new RaycastHit { distance = d, point = ray.GetPoint(d), collider = c };
                }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        /// <summary>OnTriggerEnter to both sides when a collider starts to overlap a trigger and one of them has a Rigidbody.</summary>
        internal static void SimulateTriggers()
        {
            // Overlap is judged by the world bounds boxes, not the colliders' real shapes, and
            // only OnTriggerEnter is sent; Unity also sends OnTriggerStay and OnTriggerExit.
            List<Collider> live = Live().ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in live.Where(c => c.isTrigger))
                foreach (Collider other in live)
                {
                    if (other == trigger || other.transform.root == trigger.transform.root) continue;
                    if (trigger.attachedRigidbody == null && other.attachedRigidbody == null) continue;
                    if (!trigger.bounds.Intersects(other.bounds)) continue;
                    now.Add((trigger, other));
                    if (touching.Contains((trigger, other))) continue;
                    foreach (MonoBehaviour mb in trigger.gameObject.components.OfType<MonoBehaviour>().Where(m => m.enabled).ToList()) Engine.Send(mb, "OnTriggerEnter", other);
                    foreach (MonoBehaviour mb in other.gameObject.components.OfType<MonoBehaviour>().Where(m => m.enabled).ToList()) Engine.Send(mb, "OnTriggerEnter", trigger);
                }
            touching.Clear();
            touching.UnionWith(now);
        }
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        public Bounds bounds { get; set; }
        public Vector3[] vertices
        {
            get => _vertices;
            set { _vertices = value; RecalculateBounds(); }
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default(Bounds); return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, while Unity's Shader.Find returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object { }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4 }

    public class Texture2D : Texture
    {
        public IntPtr nativeTexture { get; private set; }
        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex) =>
            new Texture2D { nativeTexture = nativeTex };
        public void UpdateExternalTexture(IntPtr nativeTex) => nativeTexture = nativeTex;
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Material() { }
        public Material(Material source) { name = source.name; shader = source.shader; color = source.color; mainTexture = source.mainTexture; mainTextureOffset = source.mainTextureOffset; }
    }

    public class Renderer : Component
    {
        Material[] _shared = { new Material() };
        bool _instanced;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => _shared[0]; set => _shared[0] = value; }

        /// <summary>As Unity: the first read gives this renderer its own copies of its materials.</summary>
        public Material[] materials
        {
            get
            {
                if (!_instanced) { _shared = _shared.Select(m => new Material(m)).ToArray(); _instanced = true; }
                return _shared;
            }
        }
        public Material material { get => materials[0]; set => _shared[0] = value; }

        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh == null ? new Bounds(transform.position, Vector3.zero) : BoxCollider.WorldBounds(transform, mesh.bounds);
            }
        }

        public bool isVisible
        {
            get
            {
                Camera cam = Camera.main;
                // Only Camera.main is tested here, whereas Unity counts a renderer visible when
                // any camera, the scene view included, sees it.
                return enabled && gameObject.activeInHierarchy && cam != null && GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(cam), bounds);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>
        /// The ratio is read once, when the camera is created, so a later screen size change leaves
        /// it as it was; Unity follows the screen until aspect is set.
        /// </summary>
        public float aspect { get; set; } = (float)Screen.width / Screen.height;

        public static Camera main =>
            Engine.sceneObjects.Where(g => g.activeInHierarchy && g.tag == "MainCamera").SelectMany(g => g.components.OfType<Camera>()).FirstOrDefault(c => c.enabled && !c.destroyed);
    }

    public static class GeometryUtility
    {
        /// <summary>Left, right, bottom, top, near and far planes, their normals pointing into the frustum.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 pos = t.position, fwd = t.forward, right = t.right, up = t.up;
            float halfV = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
            float halfH = (float)Math.Atan(Math.Tan(halfV) * camera.aspect);
            Vector3 Dir(Vector3 side, float angle, float sign) => fwd * (float)Math.Sin(angle) - side * sign * (float)Math.Cos(angle);
            return new[]
            {
                new Plane(Dir(right, halfH, -1), pos),
                new Plane(Dir(right, halfH, 1), pos),
                new Plane(Dir(up, halfV, -1), pos),
                new Plane(Dir(up, halfV, 1), pos),
                new Plane(fwd, pos + fwd * camera.nearClipPlane),
                new Plane(-fwd, pos + fwd * camera.farClipPlane),
            };
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal, e = bounds.extents;
                float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
                if (p.GetDistanceToPoint(bounds.center) + reach < 0) return false;
            }
            return true;
        }
    }

    /// <summary>Render-thread events go nowhere: there is no renderer here.</summary>
    public static class GL
    {
        public static void IssuePluginEvent(int eventID) { }
    }

    /// <summary>Editor drawing: nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) => floats[name] = value;
        /// <summary>
        /// A parameter that was never set gives 0 here with no message; Unity logs that the
        /// parameter does not exist.
        /// </summary>
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
        public Vector3 lookAtPosition { get; private set; }
        public float lookAtWeight { get; private set; }
        public void SetLookAtPosition(Vector3 position) => lookAtPosition = position;
        public void SetLookAtWeight(float weight) => lookAtWeight = weight;
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => Debug.Log("PlayOneShot " + clip.name);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public AudioMixerSnapshot snapshotInForce { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; }
        public AudioMixerSnapshot(AudioMixer mixer, string name) { audioMixer = mixer; this.name = name; }
        public void TransitionTo(float timeToReach)
        {
            // The snapshot takes force at once here; Unity blends towards it over timeToReach
            // seconds.
            audioMixer.snapshotInForce = this;
            Debug.Log("Mixer to snapshot " + name + " over " + timeToReach + " s");
        }
    }
}

namespace UnityEngine.VR
{
    public static class VRSettings
    {
        /// <summary>
        /// A plain settable value with a fixed start, where Unity's is read-only and names the
        /// device actually loaded.
        /// </summary>
        public static string loadedDeviceName { get; set; } = "cardboard";
    }

    public static class VRDevice
    {
        public static string model { get; set; } = string.Empty;
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object { }
}
