// Stand-in for the Unity engine (UnityEngine): cameras, lights, renderers, materials, shaders, meshes,
// textures, particle systems, render settings and gizmos. They keep their state and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        internal Vector3 lastPosition;

        /// <summary>
        /// Read-only and always the screen's width over height (1280/720 ≈ 1.78 by default), unlike
        /// Unity, where aspect can be set and follows the camera's viewport.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        // The enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                    if (c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var found = new List<Camera>();
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                    if (((Camera)o).enabled) found.Add((Camera)o);
                return found.ToArray();
            }
        }

        // How far the camera moved since the last frame, per second of game time.
        public Vector3 velocity
        {
            get { return Time.deltaTime > 0f ? (transform.position - lastPosition) / Time.deltaTime : Vector3.zero; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(p.x / (halfH * aspect) * 0.5f + 0.5f, p.y / halfH * 0.5f + 0.5f, p.z);
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public LightShadows shadows;
        public float shadowStrength = 1f;
    }

    public class Renderer : Component
    {
        bool isEnabled = true;
        Material shared;
        [System.NonSerialized] Material instance;

        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
        public Material sharedMaterial { get { return shared; } set { shared = value; } }

        // The renderer's own copy of its material, made on first use.
        public Material material
        {
            get
            {
                if (instance == null || instance != shared)
                {
                    instance = shared != null ? new Material(shared) : new Material((Shader)null);
                    shared = instance;
                }
                return instance;
            }
            set { shared = instance = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        [System.NonSerialized] Mesh instance;

        public Mesh mesh
        {
            get
            {
                if (instance == null || instance != sharedMesh)
                {
                    instance = new Mesh();
                    if (sharedMesh != null) instance.CopyFrom(sharedMesh);
                    sharedMesh = instance;
                }
                return instance;
            }
            set { sharedMesh = instance = value; }
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public Mesh() { name = ""; }

        internal void CopyFrom(Mesh src)
        {
            vertices = (Vector3[])src.vertices.Clone();
            normals = (Vector3[])src.normals.Clone();
            uv = (Vector2[])src.uv.Clone();
            colors = (Color[])src.colors.Clone();
            triangles = (int[])src.triangles.Clone();
            bounds = src.bounds;
        }

        public void Clear()
        {
            vertices = new Vector3[0];
            normals = new Vector3[0];
            uv = new Vector2[0];
            colors = new Color[0];
            triangles = new int[0];
        }

        /// <summary>
        /// Does nothing here, unlike Unity, where Optimize reorders the mesh's vertex and index
        /// data for rendering.
        /// </summary>
        public void Optimize() { }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>
        /// Gives a new shader for any name, even one that matches no shader, unlike Unity, where
        /// Shader.Find returns null for an unknown name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> props = new Dictionary<int, object>();
        public Shader shader;
        public int renderQueue = 2000;
        public Vector2 mainTextureOffset;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            mainTextureOffset = source.mainTextureOffset;
            props = new Dictionary<int, object>(source.props);
        }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public bool HasProperty(string propertyName) { return HasProperty(Shader.PropertyToID(propertyName)); }
        /// <summary>
        /// True only for properties set on this material, unlike Unity, which answers from the
        /// properties its shader declares.
        /// </summary>
        public bool HasProperty(int nameID) { return props.ContainsKey(nameID); }
        public Color GetColor(string propertyName) { object v; return props.TryGetValue(Shader.PropertyToID(propertyName), out v) ? (Color)v : Color.white; }
        public void SetColor(string propertyName, Color value) { props[Shader.PropertyToID(propertyName)] = value; }
        public float GetFloat(string propertyName) { return GetFloat(Shader.PropertyToID(propertyName)); }
        public float GetFloat(int nameID) { object v; return props.TryGetValue(nameID, out v) ? (float)v : 0f; }
        public void SetFloat(string propertyName, float value) { SetFloat(Shader.PropertyToID(propertyName), value); }
        public void SetFloat(int nameID, float value) { props[nameID] = value; }
        public Texture GetTexture(string propertyName) { object v; return props.TryGetValue(Shader.PropertyToID(propertyName), out v) ? (Texture)v : null; }
        public void SetTexture(string propertyName, Texture value) { props[Shader.PropertyToID(propertyName)] = value; }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    // A blank texture of the given size.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; name = ""; }
    }

    // Holds only the particles that SetParticles gives it.
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public float lifetime;
            public float startLifetime;
        }

        public float duration = 5f;
        public float emissionRate = 10f;
        Particle[] particles = new Particle[0];

        public bool isPlaying { get; private set; }
        public int particleCount { get { return particles.Length; } }

        /// <summary>
        /// Does nothing here, so particles never advance or spawn, unlike Unity, where Simulate
        /// moves the system on by t seconds.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart) { }
        public void Play(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.isPlaying = true; }
        public void Stop(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.isPlaying = false; }
        public void Clear(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.particles = new Particle[0]; }
        ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

        public int GetParticles(Particle[] buffer)
        {
            int n = Mathf.Min(buffer.Length, particles.Length);
            System.Array.Copy(particles, buffer, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles = new Particle[size];
            System.Array.Copy(buffer, particles, size);
        }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
