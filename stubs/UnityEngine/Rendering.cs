// Stand-in for Unity: plain rendering/UI-canvas types (materials, shaders, textures, sprites, renderers, lights, canvas) that only keep values.
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine
{
    public partial class Texture : Object
    {
        /// <summary>
        /// Width and height are plain fields that start at 1 in this stub, while in Unity they
        /// report the texture's real pixel size and cannot be set.
        /// </summary>
        public int width = 1, height = 1;
    }
    public partial class Texture2D : Texture
    {
        /// <summary>
        /// This stub has no public constructor, unlike Unity, where scripts can call new
        /// Texture2D(width, height).
        /// </summary>
        internal Texture2D() { }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture ? texture.name : "" };
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        /// <summary>
        /// An unknown name gives a new Shader, cached under that name, in this stub, unlike Unity,
        /// where Shader.Find returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) => found.TryGetValue(name, out var s) ? s : found[name] = new Shader { name = name };
    }

    public partial class Material : Object
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; name = shader ? shader.name : ""; }
        public Material(Material source) { name = source.name; shader = source.shader; props = new Dictionary<string, object>(source.props); }
        internal Material() { }
        T Get<T>(string n) => props.TryGetValue(n, out var v) ? (T)v : default;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetColor(string n, Color v) => props[n] = v;
        public Color GetColor(string n) => Get<Color>(n);
        public void SetTexture(string n, Texture v) => props[n] = v;
        public Texture GetTexture(string n) => Get<Texture>(n);
        public void SetFloat(string n, float v) => props[n] = v;
        public void SetTextureScale(string n, Vector2 v) => props[n + "_ST.scale"] = v;
        public void SetTextureOffset(string n, Vector2 v) => props[n + "_ST.offset"] = v;
    }

    public partial class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        [System.NonSerialized] bool instanced;
        public bool enabled = true;
        public Material[] materials
        {
            get
            {
                if (!instanced) { instanced = true; sharedMaterials = sharedMaterials.Select(m => m ? new Material(m) { name = m.name + " (Instance)" } : m).ToArray(); }
                return sharedMaterials.ToArray();
            }
            set { sharedMaterials = value.ToArray(); instanced = true; }
        }
        public Material material { get => materials.FirstOrDefault(); set { materials = sharedMaterials.Length > 1 ? sharedMaterials.Skip(1).Prepend(value).ToArray() : new[] { value }; } }
    }
    public partial class MeshRenderer : Renderer { }

    public partial class Light : Behaviour
    {
        public float intensity = 1;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }
    public partial class CanvasGroup : Behaviour { }
    public partial class Animator : Behaviour { }
    [System.Serializable] public partial class AnimationCurve { }
    [System.Serializable]
    public partial class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
}
