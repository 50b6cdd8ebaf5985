// Stand-in for Risk of Rain 2: the in-run HUD (Awake runs through its On.* hooks) and the HUD parts the mod reads.
using UnityEngine;
using UnityEngine.UI;
namespace RoR2.UI
{
    public partial class HUD : MonoBehaviour
    {
        public GameObject mainContainer, scoreboardPanel;
        public SkillIcon[] skillIcons = new SkillIcon[0];
        public ItemInventoryDisplay itemInventoryDisplay;
        void Awake() => global::On.RoR2.UI.HUD.InvokeAwake(s => s.OrigAwake(), this);
        void OrigAwake() { }
        void Update()
        {
            var players = PlayerCharacterMasterController.instances;
            var master = players.Count > 0 ? players[0].master : null;
            if (itemInventoryDisplay) itemInventoryDisplay.SetSubscribedInventory(master ? master.inventory : null);
        }
    }
    public partial class SkillIcon : MonoBehaviour
    {
        public GameObject isReadyPanelObject;
    }
    public partial class ContextManager : MonoBehaviour
    {
        public GameObject contextDisplay;
    }
    public partial class UIJuice : MonoBehaviour
    {
        public float transitionDuration = 0.5f, panningMagnitude;
        public RectTransform panningRect;
        public CanvasGroup canvasGroup;
        /// <summary>
        /// Empty in this stub, so nothing pans or fades; the game's UIJuice animates these over its
        /// transition duration.
        /// </summary>
        public void TransitionPanFromTop() { }
        public void TransitionAlphaFadeIn() { }
    }
    public partial class TooltipProvider : MonoBehaviour
    {
        public string titleToken = "", bodyToken = "";
        public Color titleColor = Color.clear;
    }
}
