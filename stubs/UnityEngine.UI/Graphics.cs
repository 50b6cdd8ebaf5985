// Stand-in for Unity: UI graphics (Image, RawImage, masks, raycaster, scaler) keeping their values; nothing is drawn.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
    }
    public partial class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }
    public partial class RawImage : Graphic
    {
        public Texture texture;
    }
    [RequireComponent(typeof(RectTransform))]
    public partial class RectMask2D : MonoBehaviour { }
    public partial class GraphicRaycaster : MonoBehaviour { }
    public partial class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
    }
}
