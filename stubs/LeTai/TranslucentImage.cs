// Stand-in for TranslucentImage: the blurred panel background, an Image that keeps its values.
namespace LeTai.Asset.TranslucentImage
{
    public partial class TranslucentImage : UnityEngine.UI.Image { }
}
