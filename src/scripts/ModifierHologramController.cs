/*
 * Adds up to three extra hologram icons beside the teleporter's boss-shrine indicator and shows
 * the ones that match active stage modifiers. Start finds the indicator at a fixed child path,
 * clones the shrine-boss symbol prefab under three new parents with swapped textures, and hides
 * them. It then calls RefreshHologramIcons and subscribes to the colour config setting. Refresh
 * asks StageModifierDirector about modifiers by name, and each Set method tints its icon from the
 * config and a legendary flag before setting its active state. OnDestroy removes the handler added
 * in Start.
 */
using RoR2;
using SamplePlugin;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace RiskOfRoutes
{
    public class ModifierHologramController : MonoBehaviour
    {
        private GameObject droneIcon;
        private GameObject rewardIcon;
        private GameObject aurelioniteIcon;
        public Texture2D droneTex;
        public Texture2D rewardTex;
        public Texture2D aurelioniteTex;

        /// <summary>
        /// Channels are written as 0–255 values divided by 255; for example, uncommon is (36, 191,
        /// 0) at full alpha.
        /// </summary>
        public Color uncommon = new Color(36f / 255f, 191f / 255f, 0f / 255f, 1f);
        public Color legendary = new Color(1f, 56f / 255f, 50f / 255f, 1f);
        public Color boss = new Color(1f, 235f / 255f, 49f / 255f, 1f);
        public Color aurelionite = new Color(1f, 144f / 255f, 0f / 255f, 1f);
        /// <summary>
        /// Used for every icon when coloured holograms are turned off, whatever tier the icon would
        /// otherwise show.
        /// </summary>
        public Color mountain = new Color(61f / 255f, 220f / 255f, 255f / 255f, 1f);
        

        private void Start()
        {
            // Get the ShrineBoss symbol object
            Transform shrineBossTransform = transform.Find("TeleporterBaseMesh/HologramPivot/ShrineBossIndicator");
            // Without this child, Start returns before creating icons or subscribing, so the Set
            // methods then return early on null icons.
            if (shrineBossTransform == null) return;

            // Get the ShrineBoss symbol prefab
            GameObject shrineBossPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/ShrineBoss/ShrineBossSymbol.prefab").WaitForCompletion();

            // Create the hologram icons
            this.droneIcon = CreateIcon(shrineBossPrefab, shrineBossTransform, this.droneTex, "Hologram_Drone");
            this.rewardIcon = CreateIcon(shrineBossPrefab, shrineBossTransform, this.rewardTex, "Hologram_Reward");
            this.aurelioniteIcon = CreateIcon(shrineBossPrefab, shrineBossTransform, this.aurelioniteTex, "Hologram_Aurelionite");

            // Set initial icon states
            RefreshHologramIcons();

            // Subscribe to config changes
            RiskOfRoutes.hologramsAreColored.SettingChanged += OnConfigChanged;
        }

        private void OnDestroy() {
            RiskOfRoutes.hologramsAreColored.SettingChanged -= OnConfigChanged;
        }

        private void OnConfigChanged(object sender, System.EventArgs e) {
            Log.Info("Config changed, refreshing hologram icons");
            this.RefreshHologramIcons();
        }

        /// <summary>
        /// Only ever turns icons on. An icon whose modifier is no longer active keeps its current
        /// state until something calls a Set method with false.
        /// </summary>
        public void RefreshHologramIcons()
        {
            // Both singletons must exist; otherwise the call changes nothing.
            if (StageModifierDirector.instance != null && RoR2.TeleporterInteraction.instance != null) {
                bool hasAurelioniteModifier = StageModifierDirector.instance.IsModifierActive("Aurelionite");
                bool hasDroneModifierGreen = StageModifierDirector.instance.IsModifierActive("DroneBossGreen");
                bool hasDroneModifierRed = StageModifierDirector.instance.IsModifierActive("DroneBossRed");
                bool hasItemModifierYellow = StageModifierDirector.instance.IsModifierActive("BossYellowItem");
                bool hasItemModifierRed = StageModifierDirector.instance.IsModifierActive("BossRedItem");

                if (hasAurelioniteModifier) this.SetAurelioniteIconActive(true);
                if (hasDroneModifierGreen) this.SetDroneIconActive(true);
                // If both drone modifiers are active, this call runs second, so the legendary tint
                // wins.
                if (hasDroneModifierRed) this.SetDroneIconActive(true, true);
                if (hasItemModifierYellow) this.SetRewardIconActive(true);
                // If both reward modifiers are active, this call runs second, so the legendary
                // tint wins.
                if (hasItemModifierRed) this.SetRewardIconActive(true, true);
            }
        }

        private GameObject CreateIcon(GameObject prefab, Transform parent, Texture2D texture, string iconName)
        {
            // Create parent
            GameObject icon = new GameObject(iconName);
            // Passing false keeps local coordinates, so the icon sits at the indicator's local
            // origin.
            icon.transform.SetParent(parent, false);
            RectTransform rectTransform = icon.AddComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(1f, 1f);
            rectTransform.localScale = Vector3.one;

            // Create child
            GameObject visual = UnityEngine.Object.Instantiate<GameObject>(prefab, icon.transform, false);
            // The Set methods find the visual by this exact suffixed name, so the name here and
            // the strings passed to Find must stay in step.
            visual.name = iconName + "_Visual";

            // Update Material
            MeshRenderer meshRenderer = visual.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                // Renderer.material gives this renderer its own material instance, so the texture
                // swap leaves other users of the prefab's material unchanged.
                meshRenderer.material.SetTexture("_MainTex", texture);
            }

            // Disable by default
            icon.SetActive(false);
            return icon;
        }

        public void SetDroneIconActive(bool active, bool isLegendary = false)
        {
            if (this.droneIcon == null) return;
            Transform visualTransform = this.droneIcon.transform.Find("Hologram_Drone_Visual");
            if (visualTransform == null) return;

            Log.Info($"drone Icon is null {this.droneIcon == null} || {visualTransform == null}");

            MeshRenderer meshRenderer = visualTransform.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                // The setting is read on each call, so the config-change handler recolours icons
                // by calling Refresh again.
                if (RiskOfRoutes.hologramsAreColored.Value)
                {
                    if (isLegendary)
                    {
                        meshRenderer.material.SetColor("_TintColor", legendary);
                    } else
                    {
                        meshRenderer.material.SetColor("_TintColor", uncommon);
                    }
                } else
                {
                    meshRenderer.material.SetColor("_TintColor", mountain);
                }
            }
            // The tint is applied even when hiding, so a later show keeps the last colour.
            this.droneIcon.SetActive(active);
        }

        /// <summary>
        /// Yellow boss tint for the standard reward, red legendary tint when isLegendary is set.
        /// </summary>
        public void SetRewardIconActive(bool active, bool isLegendary = false)
        {
            if (this.rewardIcon == null) return;
            Transform visualTransform = this.rewardIcon.transform.Find("Hologram_Reward_Visual");
            if (visualTransform == null) return;

            MeshRenderer meshRenderer = visualTransform.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                if (RiskOfRoutes.hologramsAreColored.Value)
                {
                    if (isLegendary)
                    {
                        meshRenderer.material.SetColor("_TintColor", legendary);
                    }
                    else
                    {
                        meshRenderer.material.SetColor("_TintColor", boss);
                    }
                } else
                {
                    meshRenderer.material.SetColor("_TintColor", mountain);
                }
            }
            this.rewardIcon.SetActive(active);
        }

        /// <summary>
        /// Has no legendary variant: only the Aurelionite colour or the plain colour is used.
        /// </summary>
        public void SetAurelioniteIconActive(bool active)
        {
            if (this.aurelioniteIcon == null) return;
            Transform visualTransform = this.aurelioniteIcon.transform.Find("Hologram_Aurelionite_Visual");
            if (visualTransform == null) return;

            MeshRenderer meshRenderer = visualTransform.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                if (RiskOfRoutes.hologramsAreColored.Value)
                {
                    meshRenderer.material.SetColor("_TintColor", aurelionite);
                }
                else
                {
                    meshRenderer.material.SetColor("_TintColor", mountain);
                }
            }
            this.aurelioniteIcon.SetActive(active);
        }
    }
}
