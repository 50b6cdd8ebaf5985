/*
 * Builds a HUD in a scripted run and checks the mod's UI against the director's data: the portal
 * panel shown while looking at a portal, the route map the info key opens, the modifier icons
 * beside the artifact display, the map on the game-end report, the placement and colours used with
 * CleanestHud, and the bubbles and tints on the portals. Helpers read a portal's stageModifiers
 * strings, whose part before '=' names a catalog modifier, and map each to the icon the UI should
 * show. Tests that change shared config or static plug-in state put it back in finally blocks, so
 * later tests see the defaults.
 */
using System;
using System.Linq;
using BepInEx.Bootstrap;
using RiskOfRoutes;
using RiskOfRoutes.StageModifiers;
using RiskOfRoutes.UI;
using RoR2;
using RoR2.UI;
using SamplePlugin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Mod = RiskOfRoutes.RiskOfRoutes;
using Object = UnityEngine.Object;

// The HUD, the CleanestHud compatibility and the portal looks.
public class HudTests
{
    /// <summary>
    /// The colour expected on the nodes of the visited route, compared through Same.
    /// </summary>
    static readonly Color Visited = new Color(0.887f, 0.87f, 0.172f, 1f);
    /// <summary>
    /// Adds up the absolute differences of the four channels, so colours match when the total is
    /// under 0.001; exact equality would fail on float rounding.
    /// </summary>
    static bool Same(Color a, Color b) => Math.Abs(a.r - b.r) + Math.Abs(a.g - b.g) + Math.Abs(a.b - b.b) + Math.Abs(a.a - b.a) < 1e-3f;
    static RoutePortalManager Portal(int i) => Host.Portals()[i].GetComponent<RoutePortalManager>();
    /// <summary>
    /// Only the part before '=' is looked up, and entries with no catalog modifier are dropped, so
    /// the result can be shorter than stageModifiers.
    /// </summary>
    static ModifierDef[] Defs(RoutePortalManager m) => m.stageModifiers.Select(s => StageModifierCatalog.FindModifier(s.Split('=')[0])).Where(d => d != null).ToArray();
    /// <summary>
    /// Doppelganger is shown with the host's sprite rather than its own icon.
    /// </summary>
    static Texture Icon(ModifierDef d) => (d.name == "Doppelganger" ? ModUIManager.GetHostSprite() : d.spriteIcon).texture;
    static string PanelText() => ModUIManager.routePortalPanel.transform.Find("BodyRect (1)/BodyLabel").GetComponent<TMP_Text>().text;
    static Transform Nodes(GameObject map) => map.GetComponent<RouteMapUI>().nodeContainer.Find("Nodes");

    [Fact]
    public void HudShowsPortalPanelRouteMapPunishmentModifierIconsAndTheReportMap()
    {
        Session.Play("run 21", "stage golemplains", "hud", "charge", "frame", "look 0");
        var first = Portal(0);
        Assert.True(ModUIManager.routePortalPanel.activeSelf);
        // The panel lists one '- ' line for each modifier that resolves.
        Assert.Equal(Defs(first).Length, PanelText().Split('\n').Count(l => l.StartsWith("- ")));
        var icons = ModUIManager.routePortalPanel.GetComponentInChildren<GridLayoutGroup>().transform;
        // The icons sit in the grid in the same order as the portal's modifier strings.
        Assert.Equal(Defs(first).Select(Icon), Enumerable.Range(0, icons.childCount).Select(i => icons.GetChild(i).GetComponent<Image>().sprite.texture));
        // The portrait shows the portal material texture of the destination scene.
        Assert.Same(SceneCatalog.GetSceneDef((SceneIndex)first.destinationSceneIndex).portalMaterial.mainTexture,
            ModUIManager.routePortalPanel.transform.Find("PortraitRect/ActualImage").GetComponent<RawImage>().texture);

        // looking away hides the map and panel; the info key opens the map drawn from the synced nodes, with the punishment label
        Session.Play("frame");
        Assert.False(ModUIManager.routePortalPanel.activeSelf);
        Assert.False(ModUIManager.routeMapPanel.activeSelf);
        Session.Play("clock 500", "key Tab");
        var ui = ModUIManager.routeMapPanel.GetComponent<RouteMapUI>();
        Assert.True(ModUIManager.routeMapPanel.activeSelf);
        // Counts the synced nodes the map draws: those with a position (x not -1) whose type is
        // not None, Hardware, Colossus, FalseSon or SolusWing.
        var drawn = StageModifierDirector.instance.routeNodesSynced.Count(n => n.x != -1 && n.portalType != RoutePortalType.None && n.portalType != RoutePortalType.Hardware && n.portalType != RoutePortalType.Colossus && n.portalType != RoutePortalType.FalseSon && n.portalType != RoutePortalType.SolusWing);
        // The Nodes container holds one child more than the drawn nodes.
        Assert.Equal(drawn + 1, Nodes(ModUIManager.routeMapPanel).childCount);
        Assert.True(ui.nodeContainer.Find("Lines").childCount >= drawn);
        Assert.Equal("Punishment: 1", ui.labelHorizontal.GetComponent<TMP_Text>().text);
        // The vertical bar must be neither empty nor full.
        Assert.InRange(ui.barImageVertical.fillAmount, 0.01f, 0.99f);

        // modifiers of the next stage beside the artifact display (enemy items and artifacts excluded), stacks written
        Session.Play("enter 0", "hud", "frame");
        // After the portal is entered and a new HUD is built, the map panel hangs under the new
        // HUD's main container.
        Assert.Same(Object.FindObjectOfType<HUD>().mainContainer.transform, ModUIManager.routeMapPanel.transform.parent);
        var driver = Object.FindObjectOfType<CurrentRunArtifactDisplayDataDriver>();
        var container = driver.artifactDisplayPanelController.iconContainer;
        Assert.True(driver.artifactDisplayPanelController.panelObject.activeSelf);
        // Artifacts and names ending in _EnemyItem are left out of the display beside the
        // artifacts.
        var shown = StageModifierDirector.instance.modifiersSynced.Where(m => !m.isArtifact && !m.name.EndsWith("_EnemyItem")).ToList();
        Assert.NotEmpty(shown);
        foreach (var m in shown)
            Assert.Equal(m.stack > 1 ? $"x{m.stack}" : "", container.Find(m.name + "/StackText").GetComponent<TMP_Text>().text);

        // the game-end report carries the map with the visited route coloured
        Session.Play("gameover");
        var report = Object.FindObjectsOfType<GameEndReportPanelController>().Last();
        var map = report.transform.Find("SafeArea (JUICED)/BodyArea/StatsAndChatArea/StatsContainer/Stats Body/ScrollView/Viewport/Content/RouteMapPanel(Clone)");
        Assert.NotNull(map);
        var nodes = Nodes(map.gameObject);
        // The run visited two nodes, so exactly two node images carry the visited colour.
        Assert.Equal(2, Enumerable.Range(0, nodes.childCount).Count(i => Same(nodes.GetChild(i).GetComponent<Image>().color, Visited)));
        Assert.Equal("0", map.GetComponent<RouteMapUI>().labelVertical.GetComponent<TMP_Text>().text);
    }

    /// <summary>
    /// Looking at a different portal must rewrite the panel for that portal; a run without the
    /// expansion gets no ModUIManager on its HUD.
    /// </summary>
    [Fact]
    public void PortalPanelFollowsAFreshLookAndHudIsBareWithoutTheExpansion()
    {
        Session.Play("run 22", "stage golemplains", "hud", "charge", "frame", "look 0");
        var before = PanelText();
        Session.Play("frame", "look 1");
        Assert.NotEqual(before, PanelText());
        Assert.Equal(Defs(Portal(1)).Length, PanelText().Split('\n').Count(l => l.StartsWith("- ")));

        Session.Play("run 22 noexpansion", "stage golemplains", "hud");
        Assert.Null(Object.FindObjectOfType<HUD>().GetComponent<ModUIManager>());
    }

    /// <summary>
    /// Makes CleanestHud look installed through the chainloader list and the compat class's private
    /// cache, then checks the map's position, outline sprite and colour for each placement setting
    /// and with compatibility off.
    /// </summary>
    [Fact]
    public void CleanestHudPlacesAndColoursTheMapPerSetting()
    {
        // The compat class and its _enabled cache are reached by reflection; setting the cache to
        // null makes the next enabled read start afresh.
        var compat = typeof(Mod).Assembly.GetType("RiskOfRoutes.ModSupport.CleanestHudCompat");
        var cache = compat.GetField("_enabled", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        var colour = CleanestHud.HudChanges.HudColor.SurvivorColor;
        try
        {
            // as when CleanestHud is installed: the plug-in reads the chainloader list and hooks in at load
            Chainloader.PluginInfos["LordVGames.CleanestHud"] = new BepInEx.PluginInfo();
            cache.SetValue(null, null);
            // The static hooked flag keeps repeated runs of this test in one process from
            // installing the hooks again.
            if (!hooked) { hooked = true; compat.GetMethod("Hooks").Invoke(null, null); }
            // A distinct survivor colour lets the outline check tell the mod's tint apart from the
            // default.
            CleanestHud.HudChanges.HudColor.SurvivorColor = new Color(0.2f, 0.4f, 0.6f, 1f);
            Session.Play("run 23", "stage golemplains", "hud", "charge", "frame", "key Tab");
            Assert.True((bool)compat.GetProperty("enabled").GetValue(null));
            var map = ModUIManager.routeMapPanel;
            var ui = map.GetComponent<RouteMapUI>();
            // The outline sprite is expected to be the ready-panel sprite of CleanestHud's last
            // skill icon.
            var ready = CleanestHud.Main.MyHud.skillIcons.Last().isReadyPanelObject.GetComponent<Image>().sprite;
            Assert.Equal(RouteMapUI.CleanestHUDCenterPos, map.transform.localPosition);
            // The context display moves as well, to (-250, 60).
            Assert.Equal(new Vector3(-250f, 60f, 0f), map.GetComponentInParent<ModUIManager>().contextManager.contextDisplay.transform.localPosition);
            var outline = ui.mainContainer.Find("Outline").GetComponent<Image>();
            Assert.Same(ready, outline.sprite);
            Assert.True(Same(CleanestHud.HudChanges.HudColor.SurvivorColor, outline.color));
            Assert.Same(ready, ui.verticalBars.transform.Find("VerticalLabelContainer/Outline").GetComponent<Image>().sprite);

            Session.Play("frame", "look 1");
            var portalOutline = ModUIManager.routePortalPanel.transform.Find("Outline").GetComponent<Image>();
            Assert.Same(ready, portalOutline.sprite);
            Assert.False(Same(Color.white, portalOutline.color));

            // After the placement option changes, reopening the map with Tab moves it to the
            // bottom-right position.
            Mod.cleanestHudOption.Value = Mod.CleanestHUDOptions.BottomRight;
            Session.Play("frame", "key Tab");
            Assert.Equal(RouteMapUI.CleanestHUDBottomRightPos, map.transform.localPosition);
            // With compatibility off the map goes back to DefaultPos even though CleanestHud still
            // appears installed.
            Mod.cleanestHudCompat.Value = false;
            Session.Play("frame", "key Tab");
            Assert.Equal(RouteMapUI.DefaultPos, map.transform.localPosition);
        }
        finally
        {
            // Puts back what the other tests expect: BottomCenter placement, compatibility on, the
            // original survivor colour, no CleanestHud entry and an empty cache.
            Mod.cleanestHudOption.Value = Mod.CleanestHUDOptions.BottomCenter;
            Mod.cleanestHudCompat.Value = true;
            CleanestHud.HudChanges.HudColor.SurvivorColor = colour;
            Chainloader.PluginInfos.Remove("LordVGames.CleanestHud");
            cache.SetValue(null, null);
        }
    }
    /// <summary>
    /// Static so it lasts across test instances, since xUnit creates a new class instance for each
    /// test.
    /// </summary>
    static bool hooked;

    /// <summary>
    /// Each portal gets one bubble per modifier, carrying that modifier's icon and a red or green
    /// donut for negative or positive; each portal type has its own quad tint. After both colour
    /// settings are turned off, the tints fall back.
    /// </summary>
    [Fact]
    public void PortalsWearModifierBubblesAndNodeColoursRefreshedOnSettingChange()
    {
        Material Mat(Transform t, string path) => t.Find(path).GetComponent<Renderer>().material;
        try
        {
            Session.Play("run 24", "stage golemplains", "charge", "frame");
            var tints = new System.Collections.Generic.Dictionary<RoutePortalType, Color>();
            foreach (var go in Host.Portals())
            {
                var m = go.GetComponent<RoutePortalManager>();
                var center = go.transform.Find("PortalCenter");
                var bubbles = Enumerable.Range(0, center.childCount).Select(center.GetChild).Where(c => c.name.Contains("Bubble")).ToList();
                var defs = m.stageModifiers.Select(s => StageModifierCatalog.FindModifier(s.Split('=')[0])).ToList();
                Assert.Equal(defs.Count, bubbles.Count);
                for (int i = 0; i < defs.Count; i++)
                {
                    Assert.Same(Icon(defs[i]), Mat(bubbles[i], "PortalActiveDisplay/Portal").GetTexture("_MainTex"));
                    // Negative bubbles use a red whose channels go above 1, positive bubbles a
                    // plain green.
                    Assert.True(Same(defs[i].isNegative ? new Color(2.8f, 0, 0, 2.8f) : new Color(36f / 255f, 191f / 255f, 0, 1), Mat(bubbles[i], "PortalActiveDisplay/Donut").GetColor("_TintColor")));
                }
                var tint = Mat(center, "Quad").GetColor("_TintColor");
                Assert.False(Same(Color.white, tint));
                // A type seen before must reuse its tint, and a new type must not share any
                // earlier tint.
                if (tints.TryGetValue(m.routeNode.portalType, out var seen)) Assert.True(Same(seen, tint));
                else Assert.DoesNotContain(tints.Values, c => Same(c, tint));
                tints[m.routeNode.portalType] = tint;
            }

            Mod.usePortalTypeColors.Value = false;
            Mod.usePositiveNegativeColors.Value = false;
            // One frame is enough for the setting change to reach the existing portals.
            Session.Play("frame");
            var portal = Host.Portals()[0].transform.Find("PortalCenter");
            Assert.True(Same(Color.white, Mat(portal, "Quad").GetColor("_TintColor")));
            Assert.True(Same(Color.white, Mat(portal, "Donut").GetColor("_TintColor")));
            var bubble = Enumerable.Range(0, portal.childCount).Select(portal.GetChild).First(c => c.name.Contains("Bubble"));
            // With positive and negative colours off, the bubble donut takes the default colour
            // with every channel zero.
            Assert.True(Same(default, Mat(bubble, "PortalActiveDisplay/Donut").GetColor("_TintColor")));
            // The bubbles stay in place; only their colours change.
            Assert.Equal(Portal(0).stageModifiers.Count, Enumerable.Range(0, portal.childCount).Count(i => portal.GetChild(i).name.Contains("Bubble")));
        }
        finally
        {
            Mod.usePortalTypeColors.Value = true;
            Mod.usePositiveNegativeColors.Value = true;
        }
    }
}
