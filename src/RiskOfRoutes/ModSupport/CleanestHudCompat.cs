/*
 * Restyles the route map, the punishment bars and the route portal panel to match the CleanestHud
 * look when that plugin is loaded and the compat config option is on. Hooks subscribes three
 * handlers to events raised by RouteMapUI and ModUIManager. Each handler first checks the cached
 * enabled flag and the config value, then finds child objects by path and swaps their sprites and
 * colors. Outlines take the sprite of a CleanestHud skill ready panel plus either a portal-type
 * color or the survivor color, while background rects get one shared dark translucent color.
 */
using BepInEx.Bootstrap;
using CleanestHud.HudChanges;
using R2API;
using RiskOfRoutes.UI;
using RoR2;
using RoR2.UI;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace RiskOfRoutes.ModSupport
{
    class CleanestHudCompat
    {
        /// <summary>
        /// Null until enabled is first read; afterwards it holds the cached result of the plugin
        /// lookup.
        /// </summary>
        private static bool? _enabled;
        /// <summary>
        /// Checks the loaded plugin table once and reuses the answer, so later UI events skip the
        /// dictionary lookup.
        /// </summary>
        public static bool enabled
        {
            get
            {
                if (!_enabled.HasValue)
                {
                    _enabled = Chainloader.PluginInfos.ContainsKey("LordVGames.CleanestHud");
                    Log.Info($"IS IS ENBALBESD: {_enabled}");
                }
                return _enabled.Value;
            }
        }
        /// <summary>
        /// The attribute keeps the runtime from inlining or optimizing this method. Hooks has to
        /// run before the UI raises its events, because a handler attached later does not see
        /// earlier draws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void Hooks()
        {
            RouteMapUI.OnRouteMapDrawn += RouteMapUI_OnRouteMapDrawn;

            RouteMapUI.OnPunishmentBarDrawn += RouteMapUI_OnPunishmentBarDrawn;

            ModUIManager.OnRoutePortalPanelUpdated += ModUIManager_OnRoutePortalPanelUpdated;
        }

        /// <summary>
        /// Recolors one portal panel's outlines by the node's portal type and darkens its portrait
        /// and body backgrounds. The handler runs on every panel update, so the styling is
        /// reapplied each time.
        /// </summary>
        static void ModUIManager_OnRoutePortalPanelUpdated(GameObject routePortalPanel, RoutePortalManager mg)
        {
            if (enabled)
            {
                if (RiskOfRoutes.cleanestHudCompat.Value)
                {
                    Color outlineColor;




                    // Channels are written as 0-255 values divided by 255, so Combat becomes about
                    // (0.749, 0.302, 0, 1). Portal types not listed here take the default color.
                    switch (mg.routeNode.portalType)
                    {
                        case RoutePortalType.Combat:
                            outlineColor = new Color(191f / 255f, 77f / 255f, 0f / 255f, 1f);
                            break;
                        case RoutePortalType.Utility:
                            outlineColor = new Color(22f / 255f, 0f / 255f, 191f / 255f, 1f);
                            break;
                        case RoutePortalType.Heal:
                            outlineColor = new Color(34f / 255f, 191f / 255f, 0f / 255f, 1f);
                            break;
                        case RoutePortalType.ChefType:
                            outlineColor = new Color(121f / 255f, 191f / 255f, 10f / 255f, 1f);
                            break;
                        case RoutePortalType.Rare:
                            outlineColor = new Color(191f / 255f, 8f / 255f, 0f / 255f, 1f);
                            break;
                        case RoutePortalType.DroneType:
                            outlineColor = new Color(27f / 255f, 66f / 255f, 191f / 255f, 1f);
                            break;
                        default:
                            outlineColor = new Color(10f / 255f, 64f / 255f, 191f / 255f, 1f);
                            break;
                    }
                    Log.Info("ПогнаооФж");
                    // Transform.Find matches a child name or a slash-separated path under the
                    // panel.
                    GameObject tbOutline = routePortalPanel.transform.Find("Outline").gameObject;

                    GameObject readyPanel = null;
                    // The loop applies no filter, so readyPanel ends up as the last skill icon's
                    // ready panel. Only its Image sprite is used, as a shared outline shape.
                    foreach (SkillIcon icon in CleanestHud.Main.MyHud.skillIcons)
                    {
                        readyPanel = icon.isReadyPanelObject;
                    }

                    Image skillIcon = readyPanel.GetComponent<Image>();

                    // The outline keeps CleanestHud's sprite but takes the portal-type color
                    // instead of that sprite's own tint.
                    tbOutline.GetComponent<Image>().sprite = skillIcon.sprite;
                    tbOutline.GetComponent<Image>().color = outlineColor;

                    GameObject portraitOutline = routePortalPanel.transform.Find("PortraitRect/Outline").gameObject;
                    portraitOutline.GetComponent<Image>().sprite = skillIcon.sprite;
                    portraitOutline.GetComponent<Image>().color = outlineColor;

                    GameObject portraitBG = routePortalPanel.transform.Find("PortraitRect").gameObject;
                    // This RGBA value is the same as every background rect in this file; change
                    // them together to keep the backgrounds matching.
                    portraitBG.GetComponent<Image>().color = new Color(0.102f, 0.0118f, 0.102f, 0.576f);

                    GameObject BodyBG = routePortalPanel.transform.Find("BodyRect (1)").gameObject;
                    BodyBG.GetComponent<Image>().color = new Color(0.102f, 0.0118f, 0.102f, 0.576f);




                }
            }
        }

        /// <summary>
        /// Tints both punishment bar images with the survivor color, and returns quietly when the
        /// drawn object has no RouteMapUI.
        /// </summary>
        private static void RouteMapUI_OnPunishmentBarDrawn(GameObject obj)
        {
            if (enabled)
            {
                if (RiskOfRoutes.cleanestHudCompat.Value)
                {
                    RouteMapUI ui = obj.GetComponent<RouteMapUI>();
                    if (ui == null) return;

                    Color hudColor = HudColor.SurvivorColor;

                    ui.barImageHorizontal.color = hudColor;
                    ui.barImageVertical.color = hudColor;
                }
            }
        }

        /// <summary>
        /// Moves, resizes and restyles the whole route map in order: container background, main
        /// outline, then the horizontal and vertical bar and label outlines and label backgrounds.
        /// Each piece is restyled only when its child and Image are found.
        /// </summary>
        private static void RouteMapUI_OnRouteMapDrawn(GameObject routeMap)
        {
            if (enabled)
            {
                if (RiskOfRoutes.cleanestHudCompat.Value)
                {
                    Log.Info($"Survivor color: {HudColor.SurvivorColor}");
                    RouteMapUI ui = routeMap.GetComponent<RouteMapUI>();
                    if (ui == null)
                    {
                        return;
                    }
                    // BottomCenter uses the center position with no rotation. Any other option
                    // uses the bottom-right position, tilted 6 degrees about the Y axis.
                    routeMap.transform.localPosition = (RiskOfRoutes.cleanestHudOption.Value == RiskOfRoutes.CleanestHUDOptions.BottomCenter) ? RouteMapUI.CleanestHUDCenterPos : RouteMapUI.CleanestHUDBottomRightPos;
                    routeMap.transform.localEulerAngles = (RiskOfRoutes.cleanestHudOption.Value == RiskOfRoutes.CleanestHUDOptions.BottomCenter) ? new Vector3(0, 0, 0) : new Vector3(0, 6f, 0f);
                    RectTransform rectTransf = routeMap.GetComponent<RectTransform>();
                    // The size, like both positions, comes from static values on RouteMapUI.
                    rectTransf.sizeDelta = RouteMapUI.CleanestHudRectSize;
                    Log.Info("Got it");

                    // The color is read once here, so every outline in this pass gets the same
                    // color.
                    Color hudColor = HudColor.SurvivorColor;

                    // Container BG
                    RectTransform container = ui.nodeContainer;
                    Image BGImg = container.GetComponent<Image>();
                    // A missing background image is logged, but it does not stop the rest of the
                    // styling.
                    if (BGImg != null)
                    {
                        BGImg.color = new Color(0.102f, 0.0118f, 0.102f, 0.576f);
                    }
                    else
                    {
                        Log.Error("Container BG Image is null");
                    }
                    // skill readys
                    GameObject readyPanel = null;
                    // As in the portal handler, only the last skill icon's ready panel supplies
                    // the outline sprite.
                    foreach (SkillIcon icon in CleanestHud.Main.MyHud.skillIcons)
                    {
                        readyPanel = icon.isReadyPanelObject;
                    }

                    Image skillIcon = readyPanel.GetComponent<Image>();


                    // The main container's Outline child takes the CleanestHud sprite in the
                    // survivor color.
                    GameObject blueOutline = ui.mainContainer.Find("Outline").gameObject;
                    Image blueOImg = blueOutline.GetComponent<Image>();
                    Log.Info("Outline image: " + blueOImg.name + ", cleanest hud outline: " + skillIcon.name);
                    blueOImg.sprite = skillIcon.sprite;
                    blueOImg.color = hudColor;

                    GameObject horizBarContainer = ui.horizontalBars;
                    // Find returns null for a missing path. Each null check below skips that one
                    // piece instead of ending the handler.
                    Transform horizBarRectTransf = horizBarContainer.transform.Find("HorizontalBarContainer/Outline");
                    Transform horizBarLabelTransf = horizBarContainer.transform.Find("HorizontalBarContainer/LabelRect");

                    if (horizBarRectTransf != null)
                    {
                        Image horizBarImg = horizBarRectTransf.GetComponent<Image>();

                        if (horizBarImg != null)
                        {
                            horizBarImg.sprite = skillIcon.sprite;
                            horizBarImg.color = hudColor;
                        }
                    }

                    if (horizBarLabelTransf != null)
                    {
                        Image horizBarLabelImg = horizBarLabelTransf.GetComponent<Image>();

                        if (horizBarLabelImg != null)
                        {
                            horizBarLabelImg.color = new Color(0.102f, 0.0118f, 0.102f, 0.576f);

                        }
                    }


                    // The label container repeats the bar container's pair: its Outline gets the
                    // sprite and survivor color, and its LabelRect gets the dark background.
                    Transform horizLabelBarRectTransf = horizBarContainer.transform.Find("HorizontalLabelContainer/Outline");
                    Transform horizLabelLabelTransf = horizBarContainer.transform.Find("HorizontalLabelContainer/LabelRect");

                    if (horizLabelBarRectTransf != null)
                    {
                        Image horizLabelBarImg = horizLabelBarRectTransf.GetComponent<Image>();

                        if (horizLabelBarImg != null)
                        {
                            horizLabelBarImg.sprite = skillIcon.sprite;
                            horizLabelBarImg.color = hudColor;
                        }
                    }

                    if (horizLabelLabelTransf != null)
                    {
                        Image horizLabelLabelImg = horizLabelLabelTransf.GetComponent<Image>();

                        if (horizLabelLabelImg != null)
                        {
                            horizLabelLabelImg.color = new Color(0.102f, 0.0118f, 0.102f, 0.576f);

                        }
                    }

                    GameObject vertBarContainer = ui.verticalBars;
                    // Vertical bars are optional here. When verticalBars is null, the whole
                    // vertical block is skipped.
                    if (vertBarContainer != null)
                    {
                        // Outline and labels for vertical bar
                        Transform VertLabelOutlineRect = vertBarContainer.transform.Find("VerticalLabelContainer/Outline");
                        Transform VertLabelLabelRect = vertBarContainer.transform.Find("VerticalLabelContainer/LabelRect");

                        if (VertLabelOutlineRect != null)
                        {
                            Image VertLabelOutlineImg = VertLabelOutlineRect.GetComponent<Image>();

                            if (VertLabelOutlineImg != null)
                            {
                                VertLabelOutlineImg.sprite = skillIcon.sprite;
                                VertLabelOutlineImg.color = hudColor;
                            }
                        }

                        if (VertLabelLabelRect != null)
                        {
                            Image VertLabelLabelImage = VertLabelLabelRect.GetComponent<Image>();

                            if (VertLabelLabelImage != null)
                            {
                                VertLabelLabelImage.color = new Color(0.102f, 0.0118f, 0.102f, 0.576f);

                            }
                        }


                        // The vertical bar container is handled the same way as the vertical label
                        // container above.
                        Transform vertLabelBarRectTransf = vertBarContainer.transform.Find("VerticalBarContainer/Outline");
                        Transform vertLabelLabelTransf = vertBarContainer.transform.Find("VerticalBarContainer/LabelRect");

                        if (vertLabelBarRectTransf != null)
                        {
                            Image vertLabelBarImg = vertLabelBarRectTransf.GetComponent<Image>();

                            if (vertLabelBarImg != null)
                            {
                                vertLabelBarImg.sprite = skillIcon.sprite;
                                vertLabelBarImg.color = hudColor;
                            }
                        }

                        if (vertLabelLabelTransf != null)
                        {
                            Image vertLabelLabelImg = vertLabelLabelTransf.GetComponent<Image>();

                            if (vertLabelLabelImg != null)
                            {
                                vertLabelLabelImg.color = new Color(0.102f, 0.0118f, 0.102f, 0.576f);

                            }
                        }
                    }
                }
            }
        }

    }
}
