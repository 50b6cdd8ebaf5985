// Stand-in for Risk of Rain 2: menu controls (buttons, texts whose token is looked up in Language, popout panel, rule choice, scrollbar).
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace RoR2.UI
{
    public partial class HGButton : Button { }
    public partial class MPScrollbar : Scrollbar { }
    public partial class HGTextMeshProUGUI : TextMeshProUGUI { }
    public partial class LanguageTextMeshController : MonoBehaviour
    {
        public TMP_Text textMeshPro;
        [SerializeField] string _token = "";
        public string token { get => _token; set { _token = value; Apply(); } }
        void Start() => Apply();
        void Apply()
        {
            // Without an assigned textMeshPro, the text component on the same object is used; the
            // text is refreshed on Start and on every token change.
            var t = textMeshPro ? textMeshPro : GetComponent<TMP_Text>();
            if (t) t.text = Language.GetString(_token);
        }
    }
    public partial class HGPopoutPanel : MonoBehaviour
    {
        public RectTransform popoutPanelContentContainer;
        public LanguageTextMeshController popoutPanelTitleText, popoutPanelSubtitleText;
    }
    public partial class RuleChoiceController : MonoBehaviour
    {
        public HGButton hgButton;
        public Image image;
        public TooltipProvider tooltipProvider;
    }
    public partial class RefreshCanvasDrawOrder : MonoBehaviour { }
    public partial class PingIndicator : MonoBehaviour
    {
        public ObjectScaleCurve pingObjectScaleCurve;
    }
}
