/*
 * Adds a route map panel, a portal preview panel and stage-modifier icons next to the game's stock
 * HUD, end-of-run report and artifact display. Initialize installs three hooks and creates a
 * persistent overlay canvas in globalCanvas once. HUD_Awake then attaches a ModUIManager to each
 * new HUD, rebuilds both panels from the asset bundle into static fields, and parents them under
 * the HUD's main container. Each frame, Update reads the local player's current interactable and
 * the info button. From these it decides whether to show the portal panel, which
 * RoutePortalPanelUpdateText refills only when the portal changes, and the map, which is redrawn
 * only when the node or map state changes. Modifiers arrive either as ModifierSync records from
 * StageModifierDirector or as "name=stack" strings on a RoutePortalManager, and both paths feed
 * the same icon and stack-label helpers.
 */
using RiskOfRoutes.ModSupport;
using RoR2;
using RoR2.UI;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using RiskOfRoutes.StageModifiers;
using LeTai.Asset.TranslucentImage;
using SamplePlugin;
using System;
using UnityEngine.Networking;

namespace RiskOfRoutes.UI
{
    /// <summary>
    /// One instance is added per HUD in HUD_Awake, while the panels it drives are static, so each
    /// new HUD destroys and replaces the previous HUD's copies.
    /// </summary>
    public class ModUIManager : MonoBehaviour
    {
        /// <summary>
        /// Shared across HUD instances: HUD_Awake destroys any existing copy before instantiating a
        /// new one, and Update returns early while either panel is null.
        /// </summary>
        public static GameObject routePortalPanel;
        public static GameObject routeMapPanel;
        /// <summary>
        /// Created once in Initialize and kept across scene loads; the null check there stops a
        /// second canvas being built if Initialize runs again.
        /// </summary>
        public static GameObject globalCanvas;

        /// <summary>
        /// Filled in HUD_Awake from the HUD's ContextNotification child. Update moves its
        /// contextDisplay while the map is shown, and if the child or component is absent this
        /// stays null and that moving is skipped.
        /// </summary>
        public RoR2.UI.ContextManager contextManager;
        
        /// <summary>
        /// Compared by reference in Update, so the portal panel's text and icons are rebuilt once
        /// per newly hovered portal rather than every frame. It is reset to null whenever nothing
        /// valid is hovered, so hovering the same portal again rebuilds it.
        /// </summary>
        private RoutePortalManager lastViewedManager = null; // Track the one we're showing
        /// <summary>
        /// Last node passed to DrawMap; Update sets it back to (-1, -1) when the map hides so the
        /// next showing redraws.
        /// </summary>
        private Vector2 lastViewedNodeCoords = new Vector2(-1, -1);

        /// <summary>
        /// Last StageModifierDirector mapState that was drawn. Starting at -1 makes the first
        /// Update see the state as changed, which opens and draws the map unless mapState is itself
        /// -1.
        /// </summary>
        private int lastViewedMapState = -1;
        /// <summary>
        /// Must run before HUD.Awake fires, because the HUD_Awake hook is what attaches the per-HUD
        /// manager.
        /// </summary>
        public static void Initialize()
        {
            On.RoR2.UI.HUD.Awake += HUD_Awake;

            On.RoR2.UI.CurrentRunArtifactDisplayDataDriver.Refresh += AddIconsToArtifactDisplay;
            On.RoR2.UI.GameEndReportPanelController.SetDisplayData += AddMapToStats;


            if (globalCanvas == null)
            {
                Log.Warning("Canvas is null creating new one");

                globalCanvas = new GameObject("RoutesMenuCanvas");
                UnityEngine.Object.DontDestroyOnLoad(globalCanvas);

                var canvas = globalCanvas.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // Sorting order 10 draws this overlay above overlay canvases with a lower order.
                canvas.sortingOrder = 10;

                var scaler = globalCanvas.AddComponent<CanvasScaler>();
                // Scaling against 1920x1080 makes sizes on this canvas follow the screen; for
                // example, at 3840x2160 a 100-unit element renders 200 pixels wide.
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920, 1080);
            }
        }

        /// <summary>
        /// Calls the original Awake first so the HUD's transforms and scoreboard panel exist before
        /// they are searched.
        /// </summary>
        private static void HUD_Awake(On.RoR2.UI.HUD.orig_Awake orig, RoR2.UI.HUD self)
        {
            orig(self);

            // Returns before adding the manager, so with the expansion off this HUD gets no map,
            // no portal panel and no per-frame logic.
            if (!RoR2.Run.instance.IsExpansionEnabled(RoutesExpansion.routesExpansion))
            {
                Log.Warning("HUD_Awake: Expansion is disabled, map ui is not attached");
                return;
            }



            var _manager = self.gameObject.AddComponent<ModUIManager>();

            // Fixed path inside the stock HUD; if it is not found, contextManager stays null and
            // Update skips moving the context display.
            Transform contextNotification = self.transform.Find("MainContainer/MainUIArea/SpringCanvas/RightCluster/ContextNotification");
            if (contextNotification != null)
            {
                var cont = contextNotification.GetComponent<ContextManager>();
                if (cont != null)
                {
                    _manager.contextManager = cont;
                } else
                {
                    Log.Error("HUD_Awake: Couldnt get contextManager");
                }
            }

            // Destroying the previous HUD's panels keeps a single copy of each; the Setup methods
            // overwrite the static references right after.
            if (routePortalPanel != null) { UnityEngine.Object.Destroy(routePortalPanel); }
            if (routeMapPanel != null) { UnityEngine.Object.Destroy(routeMapPanel); }

            
            //loading and whatnot
            SetupRoutePortalPanel();
            SetupRouteMapPanel();

        

            if (routePortalPanel != null)
            {
                routePortalPanel.transform.SetParent(self.mainContainer.transform, false);
            } else Log.Error("Route portal panel is null");

            if (routeMapPanel != null)
            {
                // Taken before the panel is deactivated and handed to the UIJuice below, so its
                // fades drive this group's alpha.
                var canvasGroup = routeMapPanel.GetComponent<CanvasGroup>();
                // Starts hidden; Update activates it and plays the pan and fade-in when the map
                // should appear.
                routeMapPanel.SetActive(false);

                //# mimic scoreboard
                UIJuice scoreboardPanelJuicer = self.scoreboardPanel.GetComponent<UIJuice>();

                // Added before the scoreboard juice is checked, so the panel gets a UIJuice even
                // when the scoreboard has none; in that case its duration, panning and canvas
                // group keep their defaults.
                UIJuice juicer = routeMapPanel.AddComponent<UIJuice>();



                RouteMapUI ui = routeMapPanel.GetComponent<RouteMapUI>();


               
                

                if (scoreboardPanelJuicer != null) {

                    // A 0.2 second transition; the panning magnitude is copied so the map slides
                    // like the scoreboard, and panningRect targets RouteMapUI's inner container.
                    juicer.transitionDuration = 0.2f;
                    juicer.panningMagnitude = scoreboardPanelJuicer.panningMagnitude;
                    juicer.panningRect = ui.mainContainer;
                    juicer.canvasGroup = canvasGroup;
                }

                // Passing false for worldPositionStays keeps the prefab's local layout instead of
                // its world position.
                routeMapPanel.transform.SetParent(self.mainContainer.transform, false);
            }

            // Hidden until Update finds a hovered portal that uses modifiers.
            routePortalPanel.SetActive(false);

        }


        //background for the end of game stats
        private static void AddMapToStats(On.RoR2.UI.GameEndReportPanelController.orig_SetDisplayData orig, RoR2.UI.GameEndReportPanelController self, RoR2.UI.GameEndReportPanelController.DisplayData newDisplayData)
        {
            orig(self, newDisplayData);

            // statscontainer/Stats Body scrollview/Viewport/Content/Top Row
            Transform content = self.transform.Find("SafeArea (JUICED)/BodyArea/StatsAndChatArea/StatsContainer/Stats Body/ScrollView/Viewport/Content");

            if (content != null) Log.Info("Found it");
            // Skips the hook when the stats content is not found or when it already holds a
            // RouteMapUI, so repeated SetDisplayData calls add only one map.
            if (content == null || content.GetComponentInChildren<RouteMapUI>()) return;

            // Loads a fresh copy from the bundle instead of reusing routeMapPanel, so the report's
            // map is independent of the HUD panel.
            GameObject origMap = AssetManager.bundle.LoadAsset<GameObject>("RouteMapPanel");

            if (origMap == null)
            {
                Log.Error("SetupRouteMapPanel: Couldn't load RouteMapPanel");
                return;
            }

            GameObject map = GameObject.Instantiate(origMap);

            var ui = map.GetComponent<RouteMapUI>();

            // Add TooltipProvider
            ui.barImageHorizontal.gameObject.AddComponent<TooltipProvider>();
            ui.barImageVertical.gameObject.AddComponent<TooltipProvider>();

            // Same tooltip setup as SetupRouteMapPanel, except that a missing label here returns
            // from the whole hook instead of only ending the loop.
            var labels = new GameObject[] { ui.labelHorizontal, ui.labelVertical };
            foreach (var label in labels)
            {
                if (label == null)
                {
                    Log.Error("SetupRouteMapPanel: No label found");
                    return; // This is shit
                }

                label.gameObject.AddComponent<TooltipProvider>();
            }

            if (StageModifierDirector.instance != null)
            {
                
                // Draws the map at the director's current node with isObjective false.
                ui.DrawMap(StageModifierDirector.instance.currentNodeSync, false);
            } else {
                Log.Error("it is null cant draw");
            }

            // Called without a worldPositionStays argument, so the world position is kept; the
            // LayoutElement below then gives the content's layout a preferred height of 300.
            map.transform.SetParent(content);
            var layout = map.AddComponent<LayoutElement>();
            layout.preferredHeight = 300;

            // same as in the portal map
            var tint = map.AddComponent<LeTai.Asset.TranslucentImage.TranslucentImage>();
            // The same translucent black tint with alpha 0.7 as the HUD panels, on a new material
            // built from the UI/TranslucentImage shader.
            var blurShader = Shader.Find("UI/TranslucentImage");
            tint.material = new Material(blurShader);
            tint.color = new Color(0, 0, 0, 0.7f);

            map.SetActive(true);


        }

        // Custom patch for artifact icons
        private static void AddIconsToArtifactDisplay(On.RoR2.UI.CurrentRunArtifactDisplayDataDriver.orig_Refresh orig, RoR2.UI.CurrentRunArtifactDisplayDataDriver self) { 
        
            // A single MoveNext on the enumerator tells whether at least one artifact is enabled
            // without walking the rest; only then does the stock refresh run here.
            if (RunArtifactManager.enabledArtifactsEnumerable.GetEnumerator().MoveNext())
            {
                orig(self);
            }

            // With no director or no synced modifiers, the stock refresh runs and the hook
            // returns. Otherwise dirty is cleared and the modifier icons are appended to the same
            // icon container.
            if (self.artifactDisplayPanelController && self.artifactDisplayPanelController.iconContainer)
            {
                if (StageModifierDirector.instance == null || StageModifierDirector.instance.modifiersSynced.Count == 0)
                {
                    orig(self);
                    return;
                } else
                {
                    self.dirty = false;
                    AddCustomIcon(self.artifactDisplayPanelController);

                    // Forced visible so the modifier icons show even if the stock refresh left the
                    // panel inactive.
                    if (!self.artifactDisplayPanelController.panelObject.activeSelf)
                    {
                        self.artifactDisplayPanelController.panelObject.SetActive(true);
                    }
                }
                
            }


        }

        // Function to add the modifier icon to the artifact display panel
        private static void AddCustomIcon(ArtifactDisplayPanelController controller)
        {
            // Each synced modifier becomes one 32x32 icon unless it is an artifact, an _EnemyItem
            // entry, unknown to the catalog, or already present. Icons are named after the
            // modifier so repeated refreshes find and skip them instead of duplicating them.
            foreach (ModifierSync mod in StageModifierDirector.instance.modifiersSynced)
            {
                if (mod.isArtifact)
                {
                    continue;
                }

                if (mod.name.EndsWith("_EnemyItem")){
                    continue;
                }

                // Get the modifier def from the name
                var def = StageModifierCatalog.FindModifier(mod.name);
                if (def == null)
                {
                    continue;
                }

                var modName = mod.name;


                var iconContainerTransform = controller.iconContainer;
                

                // Check if the modifier is already in the container as currently icons are created with the same name
                if (iconContainerTransform.Find(modName))
                {
                    continue;
                }

                // We are adding an custom icon to the the container
                var modIconObj = new GameObject(modName);
                modIconObj.transform.SetParent(iconContainerTransform, false);


                // Add image component and set the sprite
                var modIconImg = modIconObj.AddComponent<Image>();

                // The "Doppelganger" modifier shows the host's portrait with a fixed tint; other
                // modifiers without a sprite fall back to the placeholder icon.
                if (def.name != "Doppelganger")
                {
                    modIconImg.sprite = def.spriteIcon != null ? def.spriteIcon : AssetManager.placeholderIcon;
                } else
                {
                    modIconImg.sprite = GetHostSprite();
                    modIconImg.color = new Color(0.63921569f, 0.23921569f, 0.8039216f, 1F);
                }

                var modIconLayoutElement = modIconObj.AddComponent<LayoutElement>();
                modIconLayoutElement.preferredHeight = 32;
                modIconLayoutElement.preferredWidth = 32;
                modIconLayoutElement.flexibleHeight = 0;
                modIconLayoutElement.flexibleWidth = 0;


                // Both the LayoutElement and sizeDelta are set, so the icon is 32x32 whether or
                // not the container's layout controls child size.
                var rectTransform = modIconObj.GetComponent<RectTransform>();
                rectTransform.sizeDelta = new Vector2(32f, 32f);

                // Add the stack count to the modifier icon
                AddStackTextToImage(mod.stack, modIconImg);


                //see source of artifact for this
                TooltipProvider provider = modIconObj.AddComponent<TooltipProvider>();
                // The title gets the already translated name and the body a description built from
                // the synced stack, both fixed at the moment the icon is created.
                provider.titleToken = Language.GetString(def.nameToken);
                provider.bodyToken = StageModifierCatalog.GetModifierDescriptionFormatted(mod, def);
                provider.titleColor = new Color(0.9647059f, 0.3529412f, 0.22745098f);

                // Inside the loop, so the panel is activated only if at least one modifier passed
                // the filters.
                if (controller.panelObject && !controller.panelObject.activeSelf)
                {
                    controller.panelObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Adds a label stretched over the image with text in its top-right corner. The label
        /// object is created for every stack, but text is set only above 1: a stack of 3 shows
        /// "x3", and a stack of 1 shows nothing.
        /// </summary>
        public static void AddStackTextToImage(int modStack, Image img)
        {
            GameObject stackTextObj = new GameObject("StackText");
            stackTextObj.transform.SetParent(img.transform, false);

            var textMeshProUGUI = stackTextObj.AddComponent<HGTextMeshProUGUI>();
            var rectTransform = textMeshProUGUI.GetComponent<RectTransform>();

            // Make it stretch to exactly the bounds of its parent
            rectTransform.anchorMin = Vector2.zero;                 // Bottom-left
            rectTransform.anchorMax = Vector2.one;                  // Top-right
            // A zero sizeDelta with anchors at 0 and 1 makes the label exactly the size of its
            // parent.
            rectTransform.sizeDelta = Vector2.zero;  

            textMeshProUGUI.font = AssetManager.bomb;
            textMeshProUGUI.fontSize = 12;
            textMeshProUGUI.alignment = TextAlignmentOptions.TopRight;


            if (modStack > 1) textMeshProUGUI.text = string.Format("x{0}", modStack);
        }

        // Method to add an icon to an image (you dont even need to call this as you can call an image another image as an component)
        public static void AddIconToImage(string spritePath, Image img)
        {
            // Overlays a child image using the Pearl pickup sprite; anchors from the parent's
            // centre to its top-right place it over the upper-right quarter.
            GameObject stackTextObj = new GameObject("StackText");
            stackTextObj.transform.SetParent(img.transform, false);

            var img2 = stackTextObj.AddComponent<Image>();

            img2.sprite = RoR2.RoR2Content.Items.Pearl.pickupIconSprite;

            var rectTransform = img2.GetComponent<RectTransform>();

            // Make it stretch to exactly the bounds of its parent
            rectTransform.anchorMin = new Vector2(0.5f, 0.5f); // Center
            rectTransform.anchorMax = Vector2.one;                  // Top-right
            rectTransform.sizeDelta = Vector2.zero;
        }

    
        /// <summary>
        /// Instantiates the portal preview prefab into routePortalPanel, adds the translucent tint,
        /// and sets the first TextMeshProUGUI found to placeholder text in the bomb font;
        /// RoutePortalPanelUpdateText later fills in the real content.
        /// </summary>
        private static void SetupRoutePortalPanel()
        {
            GameObject origPortalPanel = AssetManager.bundle.LoadAsset<GameObject>("RoutePortalPortraitPanel");

            if (origPortalPanel == null)
            {
                Log.Error("What?");
            }

            routePortalPanel = GameObject.Instantiate(origPortalPanel);

            var tint = routePortalPanel.AddComponent<LeTai.Asset.TranslucentImage.TranslucentImage>();
    
            var blurShader = Shader.Find("UI/TranslucentImage");
            tint.material = new Material(blurShader);
            tint.color = new Color(0, 0, 0, 0.7f);

            var textMeshProGUI = routePortalPanel.GetComponentInChildren<TextMeshProUGUI>(); //use first placeholder

            if (textMeshProGUI == null)
            {
                Log.Error("No text meshprougui");
            }

            if (textMeshProGUI == null) Log.Error("Not found");

            textMeshProGUI.text = "Placeholder";
            textMeshProGUI.font = AssetManager.bomb;
        }
        /// <summary>
        /// Builds routeMapPanel from the bundle. If loading fails, routeMapPanel stays null after
        /// HUD_Awake destroyed the old one, so HUD_Awake skips the map setup and Update returns
        /// every frame.
        /// </summary>
        private static void SetupRouteMapPanel()
        {
            GameObject origMapPanel = AssetManager.bundle.LoadAsset<GameObject>("RouteMapPanel");

            if (origMapPanel == null)
            {
                Log.Error("SetupRouteMapPanel: Couldn't load RouteMapPanel");
                return;
            }

            routeMapPanel = GameObject.Instantiate(origMapPanel);

            var tint = routeMapPanel.AddComponent<LeTai.Asset.TranslucentImage.TranslucentImage>();
            var blurShader = Shader.Find("UI/TranslucentImage");
            tint.material = new Material(blurShader);
            tint.color = new Color(0, 0, 0, 0.7f);

            var ui = routeMapPanel.GetComponent<RouteMapUI>();

            ui.barImageHorizontal.gameObject.AddComponent<TooltipProvider>();
            ui.barImageVertical.gameObject.AddComponent<TooltipProvider>();

            var labels = new GameObject[] { ui.labelHorizontal, ui.labelVertical };
            foreach (var label in labels)
            {
                // Break ends only the loop; tooltips already added stay, and later labels get
                // none.
                if (label == null)
                {
                    Log.Error("SetupRouteMapPanel: No label found");
                    break; // This is shit
                }

                label.gameObject.AddComponent<TooltipProvider>();
            }
        }

        /// <summary>
        /// Rebuilds the portal panel for one portal. It finds the BodyLabel text and ActualImage
        /// raw image by name, shows the destination scene's portal texture, clears the icon grid,
        /// then writes a text line and adds an icon with its stack for each modifier entry. Update
        /// calls it only when the hovered portal changes, and OnRoutePortalPanelUpdated handlers
        /// run last.
        /// </summary>
        void RoutePortalPanelUpdateText(GameObject routePortalPanel, RoutePortalManager mg)
        {
            Log.Info("Huy");
            var textMeshes = routePortalPanel.GetComponentsInChildren<TextMeshProUGUI>();
            TextMeshProUGUI textToChange = null;
            foreach (var text in textMeshes)
            {
                if (text.name == "BodyLabel")
                {
                    textToChange = text; 
                    break;
                }
            }


            Log.Info("2");

            var rawImages = routePortalPanel.GetComponentsInChildren<RawImage>();
            RawImage image = null;
            foreach (var img in rawImages)
            {
                if (img.name == "ActualImage")
                {
                    image = img;
                    break;
                }
            }
            Log.Info("3");
            // Returns before changing anything if either named child is missing, so the panel
            // keeps the previous portal's contents.
            if (textToChange == null || image == null)
            {
                Log.Error("SMTH");
                return;
            }

            Log.Info("4");

            // An invalid destination leaves the previous image in place.
            if (mg.destinationSceneIndex != (int)SceneIndex.Invalid)
            {
                var scenedef = SceneCatalog.GetSceneDef((SceneIndex)mg.destinationSceneIndex);

                if (scenedef != null && scenedef.portalMaterial != null)
                {
                    Log.Info("Changin");

                    image.texture = scenedef.portalMaterial.mainTexture; //trust me this works
                }
                else
                {
                    if (scenedef == null) Log.Error("sceneDef is null"); else { Log.Error("portalMaterial is null"); }
                }
            }
            else
            {
                Log.Error("Destination scene index is none");
            }



            // Both headings are built up front, but each is emitted only if at least one modifier
            // of that sign was added; for example, two positive entries and no negative ones give
            // the positive heading with two lines.
            string posText = "<style=cIsHealing>" + Language.GetString("POSITIVE") + "</style>\n";
            string negText = "<style=cDeath>" + Language.GetString("NEGATIVE") + "</style>\n";

            bool addedPos = false;
            bool addedNeg = false;

            Log.Info("Imagae was replaced");


            var containerLayout = routePortalPanel.GetComponentInChildren<GridLayoutGroup>(); //I know its flawed and probably screws up cause of placeholders

            // Children are destroyed back to front with DestroyImmediate, so the indices stay
            // valid during the loop and the old icons are gone before new ones are added.
            for (int i = containerLayout.transform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.DestroyImmediate(containerLayout.transform.GetChild(i).gameObject);
            }

     
            
            routePortalPanel.gameObject.SetActive(true);
            foreach (var entry in mg.stageModifiers)
            {
                // Entries have the form "name=stack": "Foo=2" gives defName "Foo" and stack 2.
                // Entries without "=" are skipped, and a non-numeric stack makes int.Parse throw
                // out of this method.
                var split = entry.Split('=');
                if (split.Length < 2)
                {
                    continue;
                }

                string defName = split[0];
                int stack = int.Parse(split[1]);

                var modDef = StageModifierCatalog.FindModifier(defName);
                if (modDef == null)
                {
                    continue;
                }

                // A temporary ModifierSync carries the name and stack into the catalog formatters,
                // the same shape used for synced modifiers.
                ModifierSync modifier = new ModifierSync()
                {
                    name = defName,
                    stack = stack
                };

                string currText = "";
                // The config option chooses between the short name and the full description for
                // each line.
                if (RiskOfRoutes.routePanelShowsOnlyNames.Value)
                {
                    currText = "- " + StageModifierCatalog.GetModifierNameFormatted(modifier, modDef);
                } else
                {
                    currText = "- " + StageModifierCatalog.GetModifierDescriptionFormatted(modifier, modDef);
                }

                // The line's sign comes from the modifier definition, not from the entry string.
                if (!modDef.isNegative)
                {
                    posText += currText + "\n";
                    addedPos = true;
                }
                else
                {
                    negText += currText + "\n";
                    addedNeg = true;
                }


                //adding the icon
                var modIconObj = new GameObject("ModifierIcon");

                var modIconImg = modIconObj.AddComponent<Image>();

                // Same "Doppelganger" special case as AddCustomIcon, with a different fixed tint.
                if (modDef.name != "Doppelganger")
                {
                    modIconImg.sprite = modDef.spriteIcon != null ? modDef.spriteIcon : AssetManager.placeholderIcon;
                }
                else
                {
                    modIconImg.sprite = GetHostSprite();
                    modIconImg.color = new Color(0.4f, 0.15f, 0.5f, 1F);
                }


                // Parented without keeping world position so the grid layout places it; the
                // LayoutElement asks for 16 at minimum and 64 preferred.
                modIconImg.transform.SetParent(containerLayout.transform, false);

                var modIconLayoutElement = modIconObj.AddComponent<LayoutElement>();
                modIconLayoutElement.minWidth = 16;
                modIconLayoutElement.minHeight = 16;
                modIconLayoutElement.preferredWidth = 64;
                modIconLayoutElement.preferredHeight = 64;


                AddStackTextToImage(stack, modIconImg);
            }



            // If no entry resolved to a known modifier, the body text becomes empty.
            textToChange.text = (addedPos ? posText : "") + (addedNeg ? negText : "");

            // Raised after the panel is fully rebuilt, so handlers can adjust or extend it.
            OnRoutePortalPanelUpdated?.Invoke(routePortalPanel, mg);

        }

        /// <summary>
        /// Static, so handlers receive updates from whichever ModUIManager instance is live, along
        /// with the panel and the portal it now describes.
        /// </summary>
        public static event Action<GameObject, RoutePortalManager> OnRoutePortalPanelUpdated;

        /// <summary>
        /// Treats the first CharacterMaster in instancesList as the host and wraps its portrait
        /// texture in a new sprite pivoted at its centre. A missing master, body or portrait, or a
        /// portrait that is not a Texture2D, gives the placeholder icon instead. A new Sprite is
        /// created on every call.
        /// </summary>
        public static Sprite GetHostSprite()
        {
            if (CharacterMaster.instancesList != null && CharacterMaster.instancesList.Count > 0)
            {
                var host = CharacterMaster.instancesList[0];
                CharacterBody hostBody = host.GetBody();
                if (hostBody != null && hostBody.portraitIcon != null)
                {
                    // portraitIcon can be Texture2D -> convert to Sprite
                    if (hostBody.portraitIcon is Texture2D tex)
                    {
                        return Sprite.Create(
                            tex,
                            new Rect(0, 0, tex.width, tex.height),
                            new Vector2(0.5f, 0.5f)
                        );
                    }
                }
            }
            return AssetManager.placeholderIcon;
        }

        /// <summary>
        /// Each frame picks the portal panel from what the local body is interacting with, and the
        /// map from the info button, portal hover or a changed mapState; cached values limit
        /// DrawMap and the panel rebuild to actual changes.
        /// </summary>
        void Update()
        {
            // Exit early if UI isn't ready
            if (routePortalPanel == null || routeMapPanel == null)
                return;

            if (!Run.instance)
                return;

            if (!Run.instance.IsExpansionEnabled(RoutesExpansion.routesExpansion))
                return;

            LocalUser localUser = LocalUserManager.GetFirstLocalUser();

            // Nothing is shown or hidden while there is no local body, so the panels keep whatever
            // state they had.
            if (localUser != null && localUser.cachedBody != null)
            {
                //Modifier stuff
                bool infoKeyPressed = localUser.inputPlayer != null &&
                                      localUser.inputPlayer.GetButton("info");

                bool hoveringOverPortal = false;
                RoutePortalManager portalManager = null;

       
                InteractionDriver interactionDriver = localUser.cachedBody.GetComponent<InteractionDriver>();
                if (interactionDriver != null && interactionDriver.currentInteractable != null)
                {
                    // The portal manager may sit on a child or a parent of the interactable, so
                    // both directions are searched.
                    portalManager = interactionDriver.currentInteractable.GetComponentInChildren<RoutePortalManager>();
                    if (!portalManager) portalManager = interactionDriver.currentInteractable.GetComponentInParent<RoutePortalManager>();
                

                    // Portals that are not using modifiers count as no portal: the panel hides and
                    // the cache resets.
                    if (portalManager != null && portalManager.isUsingModifiers)
                    {
                        hoveringOverPortal = true;
                        if (!routePortalPanel.activeSelf) routePortalPanel.SetActive(true);
                        // Only update panel if this is a new portal we're looking at
                        if (lastViewedManager != portalManager)
                        {
                            lastViewedManager = portalManager;
                            RoutePortalPanelUpdateText(routePortalPanel, portalManager);
                        }

                    }
                    else
                    {
                        // No portal found or not using modifiers to hide panels if active
                        if (routePortalPanel.activeSelf) routePortalPanel.SetActive(false);
                        lastViewedManager = null; // Reset
                    }
                } else
                {
                    // Hide panel if not hovering
                    if (routePortalPanel.activeSelf) routePortalPanel.SetActive(false);
                    lastViewedManager = null; // Reset
                }


                //Map find stuff
                bool mapStateChanged = lastViewedMapState != StageModifierDirector.instance.mapState;
                // The map shows while info is held, while a modifier portal is hovered, or on a
                // frame where mapState changed. That frame's redraw stores the new state, so
                // without input the map hides again on the next frame.
                bool updateMap = infoKeyPressed || hoveringOverPortal || mapStateChanged;

                if (updateMap)
                {
                    Vector2 nodeCoords;
                    bool isObjective;

                    // A hovered portal previews its own node and objective flag; otherwise the map
                    // shows the current node with no objective.
                    nodeCoords = hoveringOverPortal ? portalManager.nodeSync : StageModifierDirector.instance.currentNodeSync;
                    isObjective = hoveringOverPortal ? portalManager.isObjectiveNode : false;

                    // DrawBar runs on every shown frame while punishmentTime is not -1,
                    // independent of the redraw check below.
                    RouteMapUI ui = routeMapPanel.GetComponent<RouteMapUI>();

                    //drawConvoy if punish
                    if (StageModifierDirector.instance.punishmentTime != -1) ui.DrawBar(); //idk how to call once at start so ill just refresh every time

                    //update text only when checked
                    if (nodeCoords != lastViewedNodeCoords || !routeMapPanel.activeSelf || mapStateChanged)
                    {
                        // Redraws when the node changed, the panel was hidden, or mapState
                        // changed; for example, holding info on the same node redraws once and
                        // then only DrawBar repeats.
                        ui.DrawMap(nodeCoords, isObjective);
                        lastViewedNodeCoords = nodeCoords;
                        lastViewedMapState = StageModifierDirector.instance.mapState;
                    }


                    // The pan from the top and the fade-in play only on the change from hidden to
                    // shown.
                    if (!routeMapPanel.activeSelf)
                    {
                        routeMapPanel.SetActive(true);

                        UIJuice newJuice = routeMapPanel.GetComponent<UIJuice>();

                        if (newJuice != null)
                        {
                            newJuice.TransitionPanFromTop();
                            newJuice.TransitionAlphaFadeIn();
                        }
                    }


                    // With CleanestHudCompat enabled, the context prompt moves to a fixed local
                    // position while the map is up; comparing first avoids writing the transform
                    // every frame.
                    if (contextManager != null && contextManager.contextDisplay != null && CleanestHudCompat.enabled)
                    {
                        Vector3 targetPos = new Vector3(-250f, 60f, 0f);

                        // Only update if it's actually different
                        if (contextManager.contextDisplay.transform.localPosition != targetPos)
                        {
                            contextManager.contextDisplay.transform.localPosition = targetPos;
                        }
                    }
                } else
                {
                    //hide map
                    if (routeMapPanel.activeSelf)
                    {
                        routeMapPanel.SetActive(false);
                        lastViewedNodeCoords = new Vector2(-1, -1); //Reset to send an update towards the map next time its shown

                        if (contextManager != null && contextManager.contextDisplay != null)
                        {
                            // Puts the context prompt back at a fixed local position when the map
                            // hides; this runs whether or not CleanestHudCompat is enabled.
                            Vector3 origPos = new Vector3(172.8f, 0f, 0f);

                            // Only update if it's actually different
                            if (contextManager.contextDisplay.transform.localPosition != origPos)
                            {
                                contextManager.contextDisplay.transform.localPosition = origPos;
                            }
                        }
                    }
                    else
                    {
                        // Also checked while the map stays hidden, so the prompt is held at that
                        // position every frame.
                        if (contextManager != null && contextManager.contextDisplay != null)
                        {
                            Vector3 origPos = new Vector3(172.8f, 0f, 0f);

                            // Only update if it's actually different
                            if (contextManager.contextDisplay.transform.localPosition != origPos)
                            {
                                contextManager.contextDisplay.transform.localPosition = origPos;
                            }
                        }
                    }
                }
            }
        }
    }
}
