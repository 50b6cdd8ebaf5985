// Stand-in for Unity (TextMeshPro): UI text keeping its string, font, size and alignment; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;
namespace TMPro
{
    public enum TextAlignmentOptions { Center, TopRight, BottomRight }
    public partial class TMP_FontAsset : ScriptableObject { }
    public abstract partial class TMP_Text : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36;
        public TextAlignmentOptions m_textAlignment;
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
    }
    public partial class TextMeshProUGUI : TMP_Text { }
}
