// Stand-in for Risk of Rain 2: run artifact display, item icons and the game-end report; their hooked methods run through On.* chains.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace RoR2.UI
{
    public partial class CurrentRunArtifactDisplayDataDriver : MonoBehaviour
    {
        public ArtifactDisplayPanelController artifactDisplayPanelController;
        public bool dirty;
        void OnEnable()
        {
            RunArtifactManager.onArtifactEnabledGlobal += OnArtifactChanged;
            RunArtifactManager.onArtifactDisabledGlobal += OnArtifactChanged;
            dirty = true;
        }
        void OnDisable()
        {
            RunArtifactManager.onArtifactEnabledGlobal -= OnArtifactChanged;
            RunArtifactManager.onArtifactDisabledGlobal -= OnArtifactChanged;
        }
        void OnArtifactChanged(RunArtifactManager manager, ArtifactDef def) => dirty = true;
        void Update() { if (dirty) Refresh(); }
        void Refresh() => global::On.RoR2.UI.CurrentRunArtifactDisplayDataDriver.InvokeRefresh(s => s.OrigRefresh(), this);
        void OrigRefresh()
        {
            dirty = false;
            if (artifactDisplayPanelController) artifactDisplayPanelController.SetDisplayData(RunArtifactManager.enabledArtifactsEnumerable);
        }
    }
    public partial class ArtifactDisplayPanelController : MonoBehaviour
    {
        public RectTransform iconContainer;
        public GameObject panelObject;
        readonly List<GameObject> icons = new List<GameObject>();
        internal void SetDisplayData(IEnumerable<ArtifactDef> artifacts)
        {
            foreach (var i in icons) Destroy(i);
            icons.Clear();
            foreach (var a in artifacts)
            {
                var go = new GameObject(a.cachedName, typeof(RectTransform));
                go.transform.SetParent(iconContainer, false);
                go.AddComponent<Image>().sprite = a.smallIconSelectedSprite;
                var tip = go.AddComponent<TooltipProvider>();
                tip.titleToken = a.nameToken;
                tip.bodyToken = a.descriptionToken;
                icons.Add(go);
            }
            if (panelObject) panelObject.SetActive(icons.Count > 0);
        }
    }
    public partial class ItemInventoryDisplay : MonoBehaviour
    {
        public GameObject itemIconPrefab;
        Inventory inventory;
        readonly List<ItemIcon> icons = new List<ItemIcon>();
        public void SetSubscribedInventory(Inventory newInventory)
        {
            if (inventory == newInventory) return;
            if (inventory) inventory.onInventoryChanged -= UpdateDisplay;
            inventory = newInventory;
            if (inventory) inventory.onInventoryChanged += UpdateDisplay;
            UpdateDisplay();
        }
        void OnDestroy() { if (inventory) inventory.onInventoryChanged -= UpdateDisplay; }
        /// <summary>
        /// This stub only creates, removes and fills icons; the game's display also lays them out
        /// and scales them in rows.
        /// </summary>
        void UpdateDisplay()
        {
            var items = inventory ? inventory.itemAcquisitionOrder.FindAll(i => inventory.GetItemCountPermanent(i) > 0) : new List<ItemIndex>();
            for (; icons.Count > items.Count; icons.RemoveAt(icons.Count - 1)) Destroy(icons[icons.Count - 1].gameObject);
            while (icons.Count < items.Count) icons.Add(Instantiate(itemIconPrefab, transform, false).GetComponent<ItemIcon>());
            for (int i = 0; i < items.Count; i++) icons[i].SetItemIndex(items[i], inventory.GetItemCountPermanent(items[i]), 0f);
        }
    }
    public partial class ItemIcon : MonoBehaviour
    {
        public RawImage image;
        public TMPro.TextMeshProUGUI stackText;
        public void SetItemIndex(ItemIndex newItemIndex, int newItemCount, float newDurationPercent) =>
            global::On.RoR2.UI.ItemIcon.InvokeSetItemIndex_ItemIndex_int_float((s, i, c, p) => s.OrigSetItemIndex(i, c), this, newItemIndex, newItemCount, newDurationPercent);
        void OrigSetItemIndex(ItemIndex i, int count)
        {
            var def = ItemCatalog.GetItemDef(i);
            if (image) image.texture = def && def.pickupIconSprite ? def.pickupIconSprite.texture : null;
            if (stackText) stackText.text = count > 1 ? "x" + count : "";
        }
    }
    public partial class GameEndReportPanelController : MonoBehaviour
    {
        public partial struct DisplayData { }
        /// <summary>
        /// The original step is empty here, so only hooks act on the data; the game fills the
        /// panel's stats, items and player details from it.
        /// </summary>
        public void SetDisplayData(DisplayData newDisplayData) =>
            global::On.RoR2.UI.GameEndReportPanelController.InvokeSetDisplayData((s, d) => { }, this, newDisplayData);
    }
}
