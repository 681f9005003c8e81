// Stand-in for the engine's rendering, animation, particles, textures and asset bundles (not the engine's code): plain holders that draw and play nothing; missing art answers with blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public void Encapsulate(Vector3 p) { var mn = Vector3.Min(min, p); var mx = Vector3.Max(max, p); center = (mn + mx) * 0.5f; extents = (mx - mn) * 0.5f; }
        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        public bool Intersects(Bounds b) => min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
    }

    public class Shader : Object
    {
    }

    public partial class Material
    {
        public Shader shader;
        public int renderQueue = 2000;
        public Color color = Color.white;
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        public void SetColor(string n, Color c) => props[n] = c;
        public void SetFloat(string n, float f) => props[n] = f;
        public void SetVector(string n, Vector4 v) => props[n] = v;
        public float GetFloat(string n) => props.TryGetValue(n, out var v) && v is float f ? f : 0f;
        /// <summary>
        /// Keywords are ignored here, while Unity turns the named shader keyword on for the
        /// material.
        /// </summary>
        public void EnableKeyword(string k) { }
    }

    public class Texture : Object { public int width, height; public TextureWrapMode wrapMode; public FilterMode filterMode; }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public class Texture2D : Texture
    {
        Color32[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; pixels = new Color32[width * height]; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public void SetPixels(Color[] c) { for (int i = 0; i < Math.Min(c.Length, pixels.Length); i++) pixels[i] = c[i]; }
        public void SetPixels32(Color32[] c) { Array.Copy(c, pixels, Math.Min(c.Length, pixels.Length)); }
        /// <summary>
        /// Apply does nothing here, while Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }
    public static class ImageConversion
    {
        // PNG decoding is art; the placeholder keeps its size and reports success when there are bytes.
        public static bool LoadImage(this Texture2D tex, byte[] data) => data != null && data.Length > 0;
    }
    public enum SpriteMeshType { FullRect, Tight }
    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public float pixelsPerUnit = 100f;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        /// <summary>
        /// The pivot, extrude, mesh type and border are ignored here, while Unity uses them to
        /// build the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
            new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, name = texture?.name };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
    }

    public partial class Mesh
    {
        public Vector3[] vertices = new Vector3[0];
        public Color[] colors = new Color[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public bool isReadable = true;
        /// <summary>
        /// Normals are neither computed nor stored here, unlike Unity, which rebuilds them from the
        /// triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public Bounds bounds;
        public void RecalculateBounds() { var b = new Bounds(vertices.FirstOrDefault(), Vector3.zero); foreach (var v in vertices) b.Encapsulate(v); bounds = b; }
    }

    public partial class Renderer
    {
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows = true;
        /// <summary>
        /// This is a fixed one-unit box at the object's position, whatever is drawn, where Unity
        /// gives the world-space box around the rendered geometry.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
    }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public bool updateWhenOffscreen;
        /// <summary>
        /// Only the shared mesh's vertices are copied, with no skinning, unlike Unity, which bakes
        /// the current posed vertices and the rest of the mesh data.
        /// </summary>
        public void BakeMesh(Mesh mesh) { mesh.vertices = sharedMesh?.vertices ?? new Vector3[0]; }
    }
    public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }
    public class LineRenderer : Renderer
    {
        public int positionCount, numCapVertices;
        public float widthMultiplier = 1f;
        public AnimationCurve widthCurve;
        Vector3[] points = new Vector3[0];
        public void SetPosition(int i, Vector3 p) { if (points.Length < positionCount) Array.Resize(ref points, positionCount); if (i < points.Length) points[i] = p; }
    }
    public class TrailRenderer : Renderer
    {
        public bool emitting = true;
        public float time = 5f, widthMultiplier = 1f;
        public AnimationCurve widthCurve;
        public Color startColor, endColor;
        public void Clear() { }
    }
    public class ParticleSystemRenderer : Renderer { public float maxParticleSize = 0.5f; }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public class ParticleSystem : Component
    {
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { }
    }
    public class Light : Behaviour { }
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool isKinematic;
    }
    public class MeshCollider : Collider { public Mesh sharedMesh; }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public class AnimatorControllerParameter { public string name; }
    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime, length;
        public int fullPathHash, shortNameHash;
        public bool IsName(string name) => state == name || (state != null && state.EndsWith("." + name));
    }
    /// <summary>Animation does nothing here; the animator keeps the parameters and the state last played, which the mod reads back.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        string current;
        float playedAt;
        public float speed = 1f;
        public AnimatorCullingMode cullingMode;
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
        public RuntimeAnimatorController runtimeAnimatorController;
        /// <summary>
        /// This uses string.GetHashCode, so the numbers are not the hashes Unity gives for the same
        /// names.
        /// </summary>
        public static int StringToHash(string name) => name == null ? 0 : name.GetHashCode();
        public void SetFloat(string n, float v) => floats[n] = v;
        public float GetFloat(string n) => floats.TryGetValue(n, out var v) ? v : 0f;
        /// <summary>
        /// The result is always layer 0, where Unity gives -1 for a layer name it does not know.
        /// </summary>
        public int GetLayerIndex(string layerName) => 0;
        public bool HasState(int layerIndex, int stateId) => true; // a placeholder controller has every state
        /// <summary>
        /// The layer and normalizedTime arguments are ignored here, while Unity starts the state at
        /// the given point on the given layer.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { current = stateName; playedAt = Time.time; }
        /// <summary>
        /// The state switches at once with no blend, so GetNextAnimatorStateInfo never sees a
        /// transition, unlike Unity's timed cross-fade.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(stateName, layer);
        public void Update(float deltaTime) { }
        /// <summary>
        /// normalizedTime here is the seconds since Play, not the fraction of the clip that Unity
        /// reports, and length stays 0.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { state = current, normalizedTime = Time.time - playedAt, shortNameHash = StringToHash(current) };
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) => default;
    }
    public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips = new AnimationClip[0]; }
    public class AnimationClip : Object { public float length; }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot = new Vector2(0.5f, 0.5f), sizeDelta, anchoredPosition;
        /// <summary>
        /// The corners come from position and sizeDelta alone, ignoring pivot, rotation and scale,
        /// which Unity takes into account.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Vector3 p = position;
            corners[0] = p; corners[1] = p + new Vector3(0, sizeDelta.y, 0);
            corners[2] = p + new Vector3(sizeDelta.x, sizeDelta.y, 0); corners[3] = p + new Vector3(sizeDelta.x, 0, 0);
        }
    }

    /// <summary>The art is missing: every asset asked for answers with a blank placeholder of the asked type, named after it.</summary>
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) => new AssetBundle { name = System.IO.Path.GetFileName(path) };
        public T LoadAsset<T>(string name) where T : Object => Placeholder<T>(name);
        static readonly Dictionary<(Type, string), Object> cache = new Dictionary<(Type, string), Object>();
        public static T Placeholder<T>(string name) where T : Object => (T)Placeholder(typeof(T), name);
        public static Object Placeholder(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var o) && o) return o;
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                var g = new GameObject(name) { asset = true };
                World.MarkPlaceholder(g);
                // A model in the bundle carries the locator of its parts.
                if (name.StartsWith("mdl")) g.AddComponent<RoR2.ChildLocator>();
                o = g;
            }
            else if (type == typeof(Material)) o = new Material(new Shader { name = name });
            else if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), Vector2.zero);
            else if (type == typeof(Texture2D) || type == typeof(Texture)) o = new Texture2D(4, 4);
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) o = ScriptableObject.CreateInstance(type);
            else o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return cache[(type, name)] = o;
        }
    }
}
