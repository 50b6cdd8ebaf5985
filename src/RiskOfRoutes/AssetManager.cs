/*
 * Loads and builds the shared assets the mod uses when the plugin starts: textures and sprites
 * from the mod's own AssetBundle, game prefabs and spawn cards fetched synchronously through
 * Addressables, and several prefabs assembled by cloning game objects and rewiring them.
 * Initialize stores everything in public static fields, so callers should read them only after it
 * has run. It must build chefPrefab before CreateChefSpawnCard, which decorates that same object
 * and wraps it in a spawn card. The route portal, icon bubble, popout panel and popout choice
 * builders each clone a game prefab, strip or move parts of it, and attach the mod's controllers
 * with their references filled in. CreateRoutePortalSpawnCard runs later, once per destination,
 * and writes into the one shared portal prefab.
 */
using BepInEx;
using HG;
using R2API;
using RiskOfRoutes.UI;
using RoR2;
using RoR2.Navigation;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace RiskOfRoutes
{
    /// <summary>
    /// Static holder whose fields are read from elsewhere; the ones Initialize fills stay null
    /// until it has run.
    /// </summary>
    public class AssetManager
    {
        /// <summary>
        /// The mod's AssetBundle, passed into Initialize; the portal builder reads it through this
        /// field, so it has to be set before any builder runs.
        /// </summary>
        public static AssetBundle bundle;
        /// <summary>
        /// Template that every spawn card from CreateRoutePortalSpawnCard points to; that method
        /// writes the destination index onto it.
        /// </summary>
        public static GameObject routePortalPrefab;
        public static GameObject iconBubblePrefab;
        /// <summary>
        /// Clone of the game's MealPrep prefab; CreateChefSpawnCard parents extra props onto this
        /// object, so it holds those children after Initialize.
        /// </summary>
        public static GameObject chefPrefab;
        public static GameObject popoutPrefab;
        public static GameObject popoutChoicePrefab;
        public static GameObject falseSonHeartPrefab;
        public static Sprite falseSonHeartIcon;
        public static Texture2D droneSymbolTexture;
        public static Texture2D rewardSymbolTexture;
        public static Texture2D aurelioniteSymbolTexture;
        /// <summary>
        /// The game's duplicator spawn cards, one per tier plus the boss version, held as
        /// references to the loaded assets rather than as clones.
        /// </summary>
        public static InteractableSpawnCard tier1Printer;
        public static InteractableSpawnCard tier2Printer;
        public static InteractableSpawnCard tier3Printer;
        public static InteractableSpawnCard bossPrinter;
        public static InteractableSpawnCard wanderingChefSpawnCard;
        public static TMP_FontAsset bomb;
        public static Sprite placeholderIcon;
        public static Sprite expansionIcon;
        public static Sprite modIcon;
        public static Sprite lockedIcon;
        public static Sprite mysteryEnabled;
        public static Sprite mysteryDisabled;
        /// <summary>
        /// Scale curve component taken from the game's ping indicator prefab and held by reference.
        /// </summary>
        public static ObjectScaleCurve pingCurve;
        public static Animator progressBarAnimator;
        /// <summary>
        /// Runs all loading in a set order. Each Addressables load ends in WaitForCompletion, so it
        /// blocks until the asset is ready. bundle must be assigned first because
        /// CreateRoutePortalPrefab reads it. chefPrefab must be assigned before
        /// CreateChefSpawnCard, which modifies it. The RiskOfRoutes config entries must already be
        /// bound, because the portal builder reads them.
        /// </summary>
        public static void Initialize(AssetBundle assetBundle)
        {
            bundle = assetBundle;
            routePortalPrefab = CreateRoutePortalPrefab();
            iconBubblePrefab = CreateIconBubblePrefab();
            // Built here rather than inside CreateChefSpawnCard because that method reads this
            // field and adds its props to it.
            chefPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC3/MealPrep/MealPrep.prefab").WaitForCompletion(), "mealPrep");
            popoutPrefab = CreatePopoutPrefab();
            popoutChoicePrefab = CreatePopoutChoicePrefab();
            // Names must match asset names inside the bundle. LoadAsset returns null for a missing
            // name, and CheckAssetsLoaded reports that null later.
            droneSymbolTexture = bundle.LoadAsset<Texture2D>("teleporterDrone");
            rewardSymbolTexture = bundle.LoadAsset<Texture2D>("teleporterReward");
            aurelioniteSymbolTexture = bundle.LoadAsset<Texture2D>("teleporterAurelionite");
            tier1Printer = Addressables.LoadAssetAsync<InteractableSpawnCard>("RoR2/Base/Duplicator/iscDuplicator.asset").WaitForCompletion();
            tier2Printer = Addressables.LoadAssetAsync<InteractableSpawnCard>("RoR2/Base/DuplicatorLarge/iscDuplicatorLarge.asset").WaitForCompletion();
            tier3Printer = Addressables.LoadAssetAsync<InteractableSpawnCard>("RoR2/Base/DuplicatorMilitary/iscDuplicatorMilitary.asset").WaitForCompletion();
            bossPrinter = Addressables.LoadAssetAsync<InteractableSpawnCard>("RoR2/Base/DuplicatorWild/iscDuplicatorWild.asset").WaitForCompletion();
            // Must follow the chefPrefab assignment above; this call fills wanderingChefSpawnCard.
            CreateChefSpawnCard();

            mysteryEnabled = bundle.LoadAsset<Sprite>("texArtifactMysteryEnabled");
            mysteryDisabled = bundle.LoadAsset<Sprite>("texArtifactMysteryDisabled");
            // The heart prefab is used straight from the bundle, so the material swap below
            // changes the loaded asset itself rather than a clone.
            falseSonHeartPrefab = bundle.LoadAsset<GameObject>("PickupFalseSonHeart");
            Material falsSonMaterial = Addressables.LoadAssetAsync<Material>("RoR2/DLC2/FalseSon/matFalseSon.mat").WaitForCompletion();
            // The prefab and its mdlFalseSonHeart child are dereferenced without checks, so both
            // must exist. Only the renderer and the game material are null-checked before the
            // swap.
            Transform _heartModelTransform = falseSonHeartPrefab.transform.Find("mdlFalseSonHeart");
            MeshRenderer _heartMeshRenderer = _heartModelTransform.gameObject.GetComponent<MeshRenderer>();
            if (_heartMeshRenderer != null && falsSonMaterial != null) { _heartMeshRenderer.material = falsSonMaterial; }
            falseSonHeartIcon = bundle.LoadAsset<Sprite>("falseSonHeartIcon");
            bomb = Addressables.LoadAssetAsync<TMP_FontAsset>("RoR2/Base/Common/Fonts/Bombardier/tmpBombDropShadow.asset").WaitForCompletion();
            placeholderIcon = Addressables.LoadAssetAsync<Sprite>("RoR2/Base/Common/MiscIcons/texMysteryIcon.png").WaitForCompletion();
            expansionIcon = bundle.LoadAsset<Sprite>("routesExpansionIcon");
            modIcon = bundle.LoadAsset<Sprite>("modIcon");
            lockedIcon = Addressables.LoadAssetAsync<Sprite>("RoR2/Base/Common/MiscIcons/texUnlockIcon.png").WaitForCompletion();

            //ping
            GameObject pingPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Common/PingIndicator.prefab").WaitForCompletion();
            // The game's ping indicator prefab must carry a PingIndicator component. Only its
            // scale curve is kept; the prefab is neither cloned nor stored.
            PingIndicator pingIndicator = pingPrefab.GetComponent<PingIndicator>();
            pingCurve = pingIndicator.pingObjectScaleCurve;

            // Only logs; a null asset does not stop initialization here.
            CheckAssetsLoaded();
        }

        /// <summary>
        /// Turns a clone of the game's shop portal into the route portal template. It adjusts the
        /// light and the center texture according to config, swaps in new interaction and exit
        /// components, and attaches a RoutePortalManager wired to them. The config values are read
        /// once, so a config change after Initialize does not reach the prefab already built.
        /// </summary>
        private static GameObject CreateRoutePortalPrefab()
        {
            GameObject routePortalPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/PortalShop/PortalShop.prefab").WaitForCompletion(), "RoutePortal");

            // Remove components we don't need
            UnityEngine.Object.Destroy(routePortalPrefab.GetComponent<GenericInteraction>());
            // Object.Destroy is deferred to the end of the frame, so these existing components
            // still exist while the new GenericInteraction and SceneExitController are added
            // further down. The manager is handed the new instances directly instead of looking
            // them up.
            UnityEngine.Object.Destroy(routePortalPrefab.GetComponent<SceneExitController>());

            

            // Both factors are 1, so the scale assignment leaves the portal at unit size; changing
            // portalHeight alone would stretch it along Y only.
            float portalScale = 1;
            float portalHeight = 1;
            routePortalPrefab.name = "RoutePortal";
            routePortalPrefab.transform.localScale = new Vector3(portalScale, portalHeight, portalScale);
            // Each lookup down to the Light is checked and only logs when a level is missing. A
            // changed game prefab therefore still yields a portal, just without the light change.
            Transform _portalCenter = routePortalPrefab.transform.Find("PortalCenter");
            if (_portalCenter != null)
            {
                Transform _pointLightTransform = _portalCenter.Find("Point Light");
                if (_pointLightTransform != null)
                {
                    Light _portalPointLight = _pointLightTransform.GetComponent<Light>();
                    if (_portalPointLight != null)
                    {
                        _portalPointLight.intensity = 2;
                    }
                    else
                    {
                        Log.Error("Not ifound lighthh");
                    }
                }
                else
                {
                    Log.Info("Not found poitn lignt");
                }
            
            }
            else
            {
                Log.Info("Not found center");
            }
            // Collected before the new components are added, so only renderers already in the
            // clone are candidates for the texture change below.
            Renderer[] renderers = routePortalPrefab.GetComponentsInChildren<Renderer>();
            
            RoutePortalManager routePortalManager = routePortalPrefab.AddComponent<RoutePortalManager>();

            Texture2D _edgeTex;
            // Picks one remap texture for all matching renderers. It only takes effect when
            // usePortalMaterial is off.
            if (RiskOfRoutes.usePortalTypeColors.Value)
            {
                _edgeTex = AssetManager.bundle.LoadAsset<Texture2D>("bwEdge");
            }
            else
            {
                _edgeTex = AssetManager.bundle.LoadAsset<Texture2D>("darkerBlueCenter");
            }
            

            foreach (var _renderer in renderers)
            {
                // Renderer.material returns a per-renderer material instance, so the texture
                // change stays on this clone and leaves the game's shop portal material alone.
                // Matching is by substring, so any material whose name contains Center qualifies.
                if (_renderer.material.name.Contains("Center"))
                {
                    if (!RiskOfRoutes.usePortalMaterial.Value)
                    {
                        _renderer.material.SetTexture("_RemapTex", _edgeTex);
                    }
                }
            }

            // New components take the place of the ones destroyed above; the display name and
            // inspect info providers are added with their default values.
            GenericInteraction genericInteractionPortal = routePortalPrefab.AddComponent<GenericInteraction>();
            SceneExitController sceneExitControllerPortal = routePortalPrefab.AddComponent<SceneExitController>();
            routePortalPrefab.AddComponent<GenericDisplayNameProvider>();
            routePortalPrefab.AddComponent<GenericInspectInfoProvider>();
            routePortalManager.genericInteraction = genericInteractionPortal;
            routePortalManager.sceneExitController = sceneExitControllerPortal;
            // Language.GetString resolves the token when the prefab is built, so contextToken
            // holds text in the language active during Initialize rather than the token itself.
            genericInteractionPortal.contextToken = Language.GetString("ENTER_ROUTE_PORTAL");
            return routePortalPrefab;
        }

        /// <summary>
        /// Moves the active portal display out of a Seer Station clone into its own inactive,
        /// scene-persistent holder, then shrinks, turns and restyles it. The display is reparented
        /// before the Seer clone is destroyed, which is what lets it survive. If
        /// PortalActiveDisplay is absent, the whole Seer clone is returned instead, so callers get
        /// either the holder or the full station object.
        /// </summary>
        public static GameObject CreateIconBubblePrefab()
        {
            // Clone Seer Station to grab its visual model
            GameObject _seerClone = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/bazaar/SeerStation.prefab").WaitForCompletion(), "seer");

            // Navigate down to the DisplayPivot transform inside the clone
            Transform _displayPivot = _seerClone.transform.Find("Model").Find("DisplayPivot");

            // Model and DisplayPivot are chained without null checks, so they must exist; only the
            // display itself is tested.
            Transform _portalModel = _displayPivot.Find("PortalActiveDisplay");
            if (_portalModel) 
            {
                
                // The holder starts inactive and persists across scene loads, so it serves as a
                // template that is not itself live and is not unloaded with a scene.
                GameObject _bubbleHolder = new GameObject("IconBubblePrefab");
                UnityEngine.Object.DontDestroyOnLoad(_bubbleHolder);
                _bubbleHolder.SetActive(false);
                // Must happen before the DestroyImmediate below, because anything still under the
                // Seer clone at that point is destroyed with it.
                _portalModel.SetParent(_bubbleHolder.transform);
                _portalModel.transform.localPosition = new Vector3(0, 0, 0);
                // Turned 180 degrees about Y and scaled to a quarter, so a display 4 units across
                // becomes 1 unit.
                _portalModel.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                _portalModel.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
                

                // Point Light is fetched without a null check, so the display must contain a child
                // with that name.
                Transform _pointLightTransform = _portalModel.transform.Find("Point Light");
                Light _portalPointLight = _pointLightTransform.GetComponent<Light>();
                _portalPointLight.intensity = 1;


                // Materials change
                Renderer[] renderers = _portalModel.GetComponentsInChildren<Renderer>();
                // Only renderers named exactly Portal are restyled; the others keep the Seer look.
                foreach (Renderer _rend in renderers)
                {
                    if (_rend.name == "Portal")
                    {
                        // Renderer.materials returns instanced copies, so these edits do not reach
                        // the game's shared material.
                        Material _m = _rend.materials[0];
                        // texture stuff
                        _m.SetTexture("_Cloud1Tex", null);
                        _m.SetTexture("_Cloud2Tex", null);
                        // With both cloud textures cleared and distortion at 0, the main texture
                        // is the only layer left; the two boosts are set to 1.
                        _m.SetFloat("_Boost", 1f);
                        _m.SetFloat("_AlphaBoost", 1f);
                        _m.SetFloat("_DistortionStrength", 0);

                        // A tiling of 1.75 with an offset of -0.4 maps UV 0..1 onto -0.4..1.35 of
                        // the texture. The center at 0.5 samples 0.475, and the texture shows
                        // smaller across the surface.
                        _m.SetTextureScale("_MainTex", new Vector2(1.75f, 1.75f));
                        _m.SetTextureOffset("_MainTex", new Vector2(-.4f, -.4f));

                        

                        // Two entries of the same material: Unity draws the last submesh again for
                        // each extra material, so the portal surface is rendered twice with
                        // identical settings.
                        _rend.materials = new Material[] { _m, _m };
                    }
                }

                // DestroyImmediate rather than Destroy, so the Seer clone is gone before returning
                // instead of lingering until the end of the frame.
                UnityEngine.Object.DestroyImmediate(_seerClone);
                return _bubbleHolder;
            }

            // Reached only when PortalActiveDisplay was not found.
            return _seerClone;
        }

        /// <summary>
        /// Builds the popout window template from the popout panel in the game's character select
        /// UI. HGPopoutPanel is replaced by RoutesPopoutController, which receives its title,
        /// subtitle and content container. The content container moves into a new scrolling
        /// viewport laid out as a flexible grid, and a scrollbar is copied from the rule book
        /// viewer. The random button row becomes Default, All and None buttons stored on the
        /// controller. DestroyImmediate removes parts at once, so later Find calls and layout setup
        /// never see them.
        /// </summary>
        public static GameObject CreatePopoutPrefab()
        {
            // Only read: the popout subtree and a scrollbar are copied out of it, and the shown
            // code makes no change to the source prefab itself.
            GameObject cloneSource = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/UI/CharacterSelectUI.prefab").WaitForCompletion();

            // The panel path is used without a null check, so a missing panel throws here.
            Transform _ruleBookViewer = cloneSource.transform.Find("SafeArea/RightHandPanel/PopoutPanelContainer/PopoutPanelPrefab");
            
            GameObject _ruleBookViewerGameobject = _ruleBookViewer.gameObject;
            GameObject popout = PrefabAPI.InstantiateClone(_ruleBookViewerGameobject, "routesPopout");

            HGPopoutPanel _hgppCopy = popout.GetComponent<HGPopoutPanel>();

            RoutesPopoutController _ruleBookViewerCopy = popout.AddComponent<RoutesPopoutController>();
            GameObject _gameObject = _hgppCopy.popoutPanelContentContainer.gameObject;
            RectTransform _popoutPanelContentContainerGO = _gameObject.GetComponent<RectTransform>();

            // The references are copied before HGPopoutPanel is destroyed; after that, only
            // RoutesPopoutController holds them.
            _ruleBookViewerCopy.container = _popoutPanelContentContainerGO;
            _ruleBookViewerCopy.title = _hgppCopy.popoutPanelTitleText;
            _ruleBookViewerCopy.subtitle = _hgppCopy.popoutPanelSubtitleText;

            UnityEngine.Object.DestroyImmediate(_hgppCopy);

            
            // Removed when present, so it takes no part in the vertical layout set up below.
            Transform _dynamicText = popout.transform.Find("Canvas/Main/DynamicText");
            if (_dynamicText != null)
            {
                UnityEngine.Object.DestroyImmediate(_dynamicText.gameObject);
            }

            // RectTransform of popout
            RectTransform _popoutRect = popout.GetComponent<RectTransform>();
            if (_popoutRect != null)
            {
                // Centered on its parent at a set size of 860 by 650, at scale 1.
                _popoutRect.anchorMin = new Vector2(0.5f, 0.5f);
                _popoutRect.anchorMax = new Vector2(0.5f, 0.5f);
                _popoutRect.pivot = new Vector2(0.5f, 0.5f);
                _popoutRect.sizeDelta = new Vector2(860f, 650f);
                _popoutRect.anchoredPosition = Vector2.zero;
                _popoutRect.localScale = Vector3.one;
            }

           

            Transform _mainCanvas = popout.transform.Find("Canvas/Main");
            // Main's ContentSizeFitter is removed so that Main's size comes from the stretched
            // anchors below instead of from its content.
            ContentSizeFitter _contentFitter = _mainCanvas.GetComponent<ContentSizeFitter>();
            if (_contentFitter != null) UnityEngine.Object.DestroyImmediate(_contentFitter);

            RectTransform _mainRect = _mainCanvas.GetComponent<RectTransform>();
            // Full anchors with zero offsets make Main fill its parent exactly.
            _mainRect.anchorMin = Vector2.zero;
            _mainRect.anchorMax = Vector2.one;
            _mainRect.offsetMin = Vector2.zero;
            _mainRect.offsetMax = Vector2.zero;

            // layout
            VerticalLayoutGroup _vLayout = _mainCanvas.GetComponent<VerticalLayoutGroup>()
                                        ?? _mainCanvas.gameObject.AddComponent<VerticalLayoutGroup>();
            // Children take the full width, while heights follow each child's LayoutElement. The
            // padding values are left, right, top and bottom.
            _vLayout.childControlWidth = true;
            _vLayout.childControlHeight = true;
            _vLayout.childForceExpandWidth = true;
            _vLayout.childForceExpandHeight = false;
            _vLayout.padding = new RectOffset(24, 24, 20, 20);
            _vLayout.spacing = 10f;

            // ignore these 
            string[] _ignored = { "BlurPanel", "Background", "BorderImage", "CancelButton" };
            // Background and frame pieces are marked ignoreLayout, so the vertical layout does not
            // stack them and they keep their own rects.
            foreach (string _name in _ignored)
            {
                Transform _t = _mainCanvas.Find(_name);
                if (_t != null)
                {
                    LayoutElement _le = _t.GetComponent<LayoutElement>()
                                       ?? _t.gameObject.AddComponent<LayoutElement>();
                    _le.ignoreLayout = true;
                }
            }

            Transform _titleSubtitle = _mainCanvas.Find("Title and Subtitle");
            if (_titleSubtitle != null)
            {
                LayoutElement _le = _titleSubtitle.GetComponent<LayoutElement>()
                                   ?? _titleSubtitle.gameObject.AddComponent<LayoutElement>();
                // A 75 px title band that never grows.
                _le.preferredHeight = 75f;
                _le.flexibleHeight = 0f;
            }

            // the viewport
            Transform _randomButtonContainer = _mainCanvas.Find("RandomButtonContainer");

            GameObject _scrollViewGO = new GameObject("ScrollView", typeof(RectTransform));
            _scrollViewGO.transform.SetParent(_mainCanvas, false);
            // The scroll view takes the RandomButtonContainer's sibling slot and pushes that
            // container one place down, so the vertical layout orders them scroll view first, then
            // buttons.
            if (_randomButtonContainer != null)
            {
                _scrollViewGO.transform.SetSiblingIndex(_randomButtonContainer.GetSiblingIndex());
            }

            LayoutElement _scrollLE = _scrollViewGO.AddComponent<LayoutElement>();
            // Prefers 440 px, never drops below 350 px, and with flexibleHeight 1 absorbs leftover
            // height. If Main gets the full 650 px and title, scroll view and buttons are its only
            // laid-out children, it receives 650 - 40 - 75 - 50 - 20 = 465 px.
            _scrollLE.minHeight = 350f;
            _scrollLE.preferredHeight = 440f;
            _scrollLE.flexibleHeight = 1f;
            _scrollLE.flexibleWidth = 1f;

            // add the viewport
            GameObject _viewportGO = new GameObject("Viewport", typeof(RectTransform), typeof(RectMask2D));
            // RectMask2D clips grid cells that scroll outside the viewport.
            _viewportGO.transform.SetParent(_scrollViewGO.transform, false);

            // The viewport fills the scroll view except for a 22 px strip on the right. The 18 px
            // scrollbar added below sits in that strip, leaving a 4 px gap.
            RectTransform _viewportRect = _viewportGO.GetComponent<RectTransform>();
            _viewportRect.anchorMin = Vector2.zero; //bottom left
            _viewportRect.anchorMax = Vector2.one; // top right
            _viewportRect.offsetMin = Vector2.zero; //position of bottom left relative to anchormin
            _viewportRect.offsetMax = new Vector2(-22f, 0f); // position of top right relative to anchormax

            // add the grid
            RectTransform _gridRect = _gameObject.GetComponent<RectTransform>();
            // move the existing popoutPanelContentContainer into the viewport
            _gridRect.transform.SetParent(_viewportGO.transform, false);

            // set anchors
            _gridRect.anchorMin = new Vector2(0f, 1f); // left, top
            _gridRect.anchorMax = new Vector2(1f, 1f); // right, top
            _gridRect.pivot = new Vector2(0.5f, 1f);   // pivot at top-center
            // Top anchors, a top pivot and full width make the content hang from the viewport's
            // top edge and grow downward, which is where ScrollRect expects vertical content to
            // start.
            _gridRect.anchoredPosition = Vector2.zero;
            _gridRect.sizeDelta = new Vector2(0f, 0f);

            // setup the gridlayout
            GridLayoutGroup _grid = _gameObject.GetComponent<GridLayoutGroup>()
                                  ?? _gameObject.AddComponent<GridLayoutGroup>();
            // The Flexible constraint fits as many 72 px columns as the width allows. For example,
            // with 790 px of viewport width the inner width is 790 - 12 = 778. Nine cells need
            // 9*72 + 8*8 = 712 px, while ten need 792, so rows hold nine cells.
            _grid.cellSize = new Vector2(72f, 72f);
            _grid.spacing = new Vector2(8f, 8f);
            _grid.startCorner = GridLayoutGroup.Corner.UpperLeft;
            _grid.startAxis = GridLayoutGroup.Axis.Horizontal;
            _grid.childAlignment = TextAnchor.UpperCenter;
            _grid.constraint = GridLayoutGroup.Constraint.Flexible;
            
            _grid.padding = new RectOffset(6, 6, 6, 6);

            // ContentSizeFitter to allow endless expansion
            ContentSizeFitter _csf = _gameObject.GetComponent<ContentSizeFitter>()
                                    ?? _gameObject.AddComponent<ContentSizeFitter>();
            _csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            // Vertical PreferredSize makes the content exactly as tall as its rows, and the
            // ScrollRect can only scroll when that height exceeds the viewport. Width is left
            // unconstrained so the anchors above decide it.
            _csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // ScrollRect
            ScrollRect _scrollRect = _scrollViewGO.AddComponent<ScrollRect>();
            _scrollRect.content = _gridRect;

            _scrollRect.viewport = _viewportRect;
            _scrollRect.horizontal = false;
            _scrollRect.vertical = true;
            // Clamped stops movement at the content ends with no elastic bounce; horizontal
            // scrolling is off because the grid wraps by width.
            _scrollRect.movementType = ScrollRect.MovementType.Clamped;
            _scrollRect.scrollSensitivity = 35f;

         

            // The scrollbar comes from the rule book viewer in the source prefab. If either lookup
            // fails, the scroll view simply has no scrollbar.
            Transform _copyOfLeft = cloneSource.transform.Find("SafeArea/RightHandPanel/RuleVerticalLayout/RuleBookViewerVertical");
            if (_copyOfLeft != null)
            {
                Transform _copyScrollbar = _copyOfLeft.Find("Scrollbar Vertical");
                if (_copyScrollbar != null)
                {
                    GameObject _scrollBarClone = UnityEngine.Object.Instantiate(_copyScrollbar.gameObject, _scrollViewGO.transform, false);
                    _scrollBarClone.name = "Scrollbar Vertical";

                    RectTransform _cloneRect = _scrollBarClone.GetComponent<RectTransform>();
                    _cloneRect.anchorMin = new Vector2(1f, 0f); // right, bottom
                    _cloneRect.anchorMax = new Vector2(1f, 1f); // right, top
                    _cloneRect.pivot = new Vector2(1f, 0.5f);
                    _cloneRect.offsetMin = Vector2.zero;
                    _cloneRect.offsetMax = Vector2.zero;
                    // sizeDelta is applied after the offsets. With both X anchors at 1 and the
                    // pivot at the right, the bar ends up 18 px wide against the right edge while
                    // its height still spans the scroll view.
                    _cloneRect.sizeDelta = new Vector2(18f, 0f); // slim vertical width

                    // Wire it to the ScrollRect
                    Scrollbar _bar = _scrollBarClone.GetComponent<MPScrollbar>()
                                   ?? _scrollBarClone.GetComponent<Scrollbar>();
                    // MPScrollbar is tried first and plain Scrollbar second. The bar is wired, and
                    // made permanently visible, only when one is found.
                    if (_bar != null)
                    {
                        _scrollRect.verticalScrollbar = _bar;
                        _scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
                    }
                }
            }

            

            // Configure RandomButtonContainer
            if (_randomButtonContainer != null)
            {
                // A 50 px row that does not flex. If the container is missing, none of the three
                // buttons is created and the controller's button fields stay unset.
                LayoutElement _le = _randomButtonContainer.GetComponent<LayoutElement>()
                                  ?? _randomButtonContainer.gameObject.AddComponent<LayoutElement>();
                _le.preferredHeight = 50f;
                _le.flexibleHeight = 0f; // fix height

                // remove random button
                Transform _randomButtonChild = _randomButtonContainer.transform.Find("RandomButton");
                // The game's random button is removed first, so the horizontal layout splits the
                // row among the new buttons only.
                if (_randomButtonChild != null) UnityEngine.Object.DestroyImmediate(_randomButtonChild.gameObject);

                // horizontal layout to _randomButtonContainer
                HorizontalLayoutGroup _hLayout = _randomButtonContainer.gameObject.GetComponent<HorizontalLayoutGroup>()
                                               ?? _randomButtonContainer.gameObject.AddComponent<HorizontalLayoutGroup>();
                // With equal preferred widths, the three buttons share the row evenly. In a row W
                // px wide with 12 px spacing, each gets (W - 24) / 3 px.
                _hLayout.childControlWidth = true;
                _hLayout.childControlHeight = true;
                _hLayout.childForceExpandWidth = true;
                _hLayout.childForceExpandHeight = true;
                _hLayout.spacing = 12f;

                // Each button below is a separate instance of the game's GenericMenuButton,
                // parented to the container.
                GameObject _genericMenuButtonPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/UI/GenericMenuButton.prefab").WaitForCompletion();


                // add default button
                GameObject _defaultButtonObj = UnityEngine.Object.Instantiate(_genericMenuButtonPrefab, _randomButtonContainer);

                LanguageTextMeshController _languageTextMeshControllerDefault = _defaultButtonObj.GetComponent<LanguageTextMeshController>();
                // The label is set through the token rather than the text field, so
                // LanguageTextMeshController drives what ButtonText shows. ButtonText must exist
                // on the button prefab.
                _languageTextMeshControllerDefault.token = "Default";
                HGTextMeshProUGUI _hgDefault = _defaultButtonObj.transform.Find("ButtonText").GetComponent<HGTextMeshProUGUI>();

                _hgDefault.m_textAlignment = TextAlignmentOptions.Center;
                // Stored so RoutesPopoutController can reach the button; All and None are stored
                // the same way below.
                _ruleBookViewerCopy.defaultButton = _defaultButtonObj;

                // add all button
                GameObject _allButtonObj = UnityEngine.Object.Instantiate(_genericMenuButtonPrefab, _randomButtonContainer);

                LanguageTextMeshController _languageTextMeshControllerAll = _allButtonObj.GetComponent<LanguageTextMeshController>();
                _languageTextMeshControllerAll.token = "All";
                HGTextMeshProUGUI _hgAll = _allButtonObj.transform.Find("ButtonText").GetComponent<HGTextMeshProUGUI>();
                

                _hgAll.m_textAlignment = TextAlignmentOptions.Center;
                _ruleBookViewerCopy.allButton = _allButtonObj;

                // add none button
                GameObject _noneButtonObj =UnityEngine.Object.Instantiate(_genericMenuButtonPrefab, _randomButtonContainer);

                LanguageTextMeshController _languageTextMeshControllerNone = _noneButtonObj.GetComponent<LanguageTextMeshController>();
                _languageTextMeshControllerNone.token = "None";
                HGTextMeshProUGUI _hgNone = _noneButtonObj.transform.Find("ButtonText").GetComponent<HGTextMeshProUGUI>();


                _hgNone.m_textAlignment = TextAlignmentOptions.Center;
                _ruleBookViewerCopy.noneButton = _noneButtonObj;
            }



            return popout;
            
        }

        /// <summary>
        /// Builds one choice cell template from the rule choice in the character select rule book.
        /// The clone's own highlight, disable, locked and vote label children are replaced by seven
        /// checkbox copies taken from the source prefab: three green Positive tiers, three red
        /// Negative tiers, each tier with a Tier label, and a DefaultEnabled box. The
        /// RuleChoiceController's button, image and tooltip references move to a new
        /// PopoutChoiceController along with the seven boxes. The old controller, draw-order
        /// refreshers and raycasters are then removed.
        /// </summary>
        public static GameObject CreatePopoutChoicePrefab()
        {
            
            GameObject cloneSource = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/UI/CharacterSelectUI.prefab").WaitForCompletion();
            // Neither the rule choice path nor the checkbox child used by Instantiate below is
            // null-checked; the vote label is optional.
            Transform _ruleBookViewer = cloneSource.transform.Find("SafeArea/RightHandPanel/RuleVerticalLayout/RuleBookViewerVertical/RuleChoicePrefab");
            
            GameObject _ruleBookViewerGameobject = _ruleBookViewer.gameObject;
            Transform _voteLabel = _ruleBookViewerGameobject.transform.Find("VoteLabel");
            // Found in the source prefab rather than the clone, so the copies made below do not
            // depend on the clone children deleted later.
            Transform _ruleChoiceCheckbox = _ruleBookViewerGameobject.transform.Find("ButtonSelectionHighlight, Checkbox");
            
            GameObject _popoutChoice = PrefabAPI.InstantiateClone(_ruleBookViewerGameobject, "popoutChoiceRoutes");


            // The clone's own counterparts, collected now and destroyed only after the copies
            // exist.
            Transform _ruleChoice = _popoutChoice.transform.Find("ButtonSelectionHighlight, Checkbox");

            Transform _checkBoxDisable = _popoutChoice.transform.Find("ButtonSelectionHighlight, Disable");
            Transform _checkBoxLocked = _popoutChoice.transform.Find("ButtonSelectionHighlight, Locked");
            Transform _copiedVoteLabel = _popoutChoice.transform.Find("VoteLabel");


            // Order sets the checkboxStates indices: 0-2 are Positive Tier1..3, 3-5 are Negative
            // Tier1..3, and 6 is DefaultEnabled.
            List<GameObject> _replacementOrder = new List<GameObject>();
            
            
            for (int j = 0; j < 2; j++)
            {
                // Green for j = 0, replaced by red for j = 1. The red Color call omits alpha,
                // which then defaults to 1. As a worked value, 155/255 is about 0.608.
                Color _chosenColor = new Color(155/255f, 229/255f, 96/255f, 1f);
                if (j == 1) _chosenColor = new Color(1f, 122/ 255f, 122/255f); // red color
                for (int i = 1; i <= 3; i++)
                {
                    // Parented directly under the cell root, beside the clone's existing children.
                    Transform _tierCheckbox = GameObject.Instantiate(_ruleChoiceCheckbox, _popoutChoice.transform);

                    Transform _findHighlight = _tierCheckbox.transform.Find("Highlight");
                    if (_findHighlight != null)
                    {
                        Image _img = _findHighlight.GetComponent<Image>();
                        if (_img != null) _img.color = _chosenColor;
                    }

                    Transform _findCheckbox = _tierCheckbox.transform.Find("Checkbox/CheckboxImage");
                    if (_findCheckbox != null)
                    {
                        Image _img = _findCheckbox.GetComponent<Image>();
                        if (_img != null) _img.color = _chosenColor;
                    }
                    
                    // For example, j = 1 and i = 2 give the name Negative_Tier2.
                    _tierCheckbox.name = string.Format("{0}_Tier{1}", (j == 1 ? "Negative" : "Positive"), i);    
                    if (_voteLabel != null)
                    {
                        // Each tier box gets its own copy of the vote label as a child, colored to
                        // match and reading Tier 1, Tier 2 or Tier 3 in its bottom right corner.
                        Transform _voteScreenheader = GameObject.Instantiate(_voteLabel, _tierCheckbox.transform);


                        if (_voteScreenheader != null)
                        {
                            HGTextMeshProUGUI _tmp = _voteScreenheader.GetComponent<HGTextMeshProUGUI>();
                            if (_tmp != null)
                            {
                                _tmp.color = _chosenColor;
                                _tmp.text = string.Format("Tier {0}", i);
                                _tmp.alignment = TextAlignmentOptions.BottomRight;
                                _tmp.m_textAlignment = TextAlignmentOptions.BottomRight;
                            }
                            
                        }
                        
                    }
                    
                    _replacementOrder.Add(_tierCheckbox.gameObject);
                }
            }
            // DefaultEnabled keeps the checkbox's own colors and gets no label.
            Transform _defaultEnabled = GameObject.Instantiate(_ruleChoiceCheckbox, _popoutChoice.transform);
            _defaultEnabled.name = "DefaultEnabled";
            _replacementOrder.Add(_defaultEnabled.gameObject);

            // Only the clone's own children are destroyed here; the copies came from the source
            // prefab and remain.
            if (_ruleChoice != null) UnityEngine.Object.DestroyImmediate(_ruleChoice.gameObject);
            if (_checkBoxDisable != null) UnityEngine.Object.DestroyImmediate(_checkBoxDisable.gameObject);
            if (_checkBoxLocked != null) UnityEngine.Object.DestroyImmediate(_checkBoxLocked.gameObject);
            if (_copiedVoteLabel != null) UnityEngine.Object.DestroyImmediate(_copiedVoteLabel.gameObject);


            // The true argument includes inactive children, so disabled parts lose these
            // components as well.
            RefreshCanvasDrawOrder[] _refreshDraws = _popoutChoice.GetComponentsInChildren<RefreshCanvasDrawOrder>(true);
            foreach (var _draw in _refreshDraws)
            {
                UnityEngine.Object.DestroyImmediate(_draw);
            }


            GraphicRaycaster[] _casters = _popoutChoice.GetComponentsInChildren<GraphicRaycaster>(true);
            foreach (var _caster in _casters)
            {
                UnityEngine.Object.DestroyImmediate(_caster); 
            }

            // References are copied before the RuleChoiceController is destroyed. If the clone has
            // no such controller, hgButton, image and tooltipProvider stay unset on the new
            // controller, while checkboxStates is still filled.
            RuleChoiceController ruleChoiceControllerCopy = _popoutChoice.GetComponent<RuleChoiceController>();
            PopoutChoiceController popoutChoiceController = _popoutChoice.AddComponent<PopoutChoiceController>();
            if (ruleChoiceControllerCopy != null)
            {
                
                popoutChoiceController.hgButton = ruleChoiceControllerCopy.hgButton;
                popoutChoiceController.image = ruleChoiceControllerCopy.image;
                popoutChoiceController.tooltipProvider = ruleChoiceControllerCopy.tooltipProvider;
            }
            // ToArray keeps the seven-entry order built above.
            popoutChoiceController.checkboxStates = _replacementOrder.ToArray();
            if (ruleChoiceControllerCopy != null) UnityEngine.Object.DestroyImmediate(ruleChoiceControllerCopy);

            return _popoutChoice;

            
        }

        /// <summary>
        /// Decorates chefPrefab with cloned props (a lunar table, three steaks, a seed, a cleaver
        /// ghost and a wok) at set local poses. It then wraps that object in a zero-cost
        /// interactable spawn card stored in wanderingChefSpawnCard. The props are parented
        /// straight onto the shared chefPrefab, so Initialize must assign it first, and each call
        /// adds another set.
        /// </summary>
        private static void CreateChefSpawnCard()
        {
            Log.Info("Trying to create CHEF");
            InteractableSpawnCard wanderingChefSpawnCard = ScriptableObject.CreateInstance<InteractableSpawnCard>();

            // meal prep prefab with the lunar table, steaks, seed, cleaver and wok
            // added as its children
            GameObject lunarTable = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/bazaar/Bazaar_LunarTable.prefab").WaitForCompletion(), "lunarTable");
            // This local shadows the field but refers to the same object, so the props end up on
            // AssetManager.chefPrefab itself.
            GameObject chefPrefab = AssetManager.chefPrefab;
            GameObject steak1 = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/FlatHealth/DisplaySteakFlat.prefab").WaitForCompletion(), "steak1"); 
            GameObject steak2 = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/FlatHealth/DisplaySteakFlat.prefab").WaitForCompletion(), "steak2");
            GameObject steak3 = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/FlatHealth/DisplaySteakFlat.prefab").WaitForCompletion(), "steak3");
            GameObject seed = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Seed/PickupSeed.prefab").WaitForCompletion(), "seed");
            GameObject cleaverGhost = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC2/Chef/meshChefCleaverGhost1.FBX").WaitForCompletion(), "cleaverGhost");
            GameObject wok = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC2/lemuriantemple/Assets/LTWok.prefab").WaitForCompletion(), "wok");
            
            // With worldPositionStays false, each clone keeps its local values, which the poses
            // below then overwrite.
            steak1.transform.SetParent(chefPrefab.transform, false);
            steak2.transform.SetParent(chefPrefab.transform, false);
            steak3.transform.SetParent(chefPrefab.transform, false);
            seed.transform.SetParent(chefPrefab.transform, false);
            cleaverGhost.transform.SetParent(chefPrefab.transform, false);
            wok.transform.SetParent(chefPrefab.transform, false);
            lunarTable.transform.SetParent(chefPrefab.transform, false);
            // Poses are relative to the MealPrep root. The steaks share scale 0.4, and the wok is
            // enlarged to about 3.1 times.
            steak1.transform.localPosition = new Vector3(0.806f, -0.061f, 1.474f);
            steak1.transform.localRotation = Quaternion.Euler(272.0293f, 356.7472f, 66.6001f);
            steak1.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);

            steak2.transform.localPosition = new Vector3(-0.522f, -0.061f, 2.164f);
            steak2.transform.localRotation = Quaternion.Euler(272.0291f, 245.6929f, 66.6f);
            steak2.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);

            steak3.transform.localPosition = new Vector3(-0.492f, 0.088f, 2.209f);
            steak3.transform.localRotation = Quaternion.Euler(274.538f, 270.5f, 90.0001f);
            steak3.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);

            seed.transform.localPosition = new Vector3(0.366f, -0.162f, 1.872f);
            seed.transform.localRotation = Quaternion.Euler(48.0785f, 327.5262f, 319.4f);
            seed.transform.localScale = new Vector3(0.1043f, 0.1043f, 0.1043f);

            cleaverGhost.transform.localPosition = new Vector3(0.922f, -0.7f, -0.01f);
            cleaverGhost.transform.localRotation = Quaternion.Euler(0f, 205.2114f, 127.0116f);
            cleaverGhost.transform.localScale = new Vector3(1f, 1f, 1f);

            wok.transform.localPosition = new Vector3(-0.28f, 0.7f, -1.79f);
            wok.transform.localRotation = Quaternion.Euler(270, 302.2861f, 0f);
            wok.transform.localScale = new Vector3(3.1129f, 3.1129f, 3.1129f);

            lunarTable.transform.localPosition = new Vector3(-0.289f, -1.256f, 0.01f);
            lunarTable.transform.localRotation = Quaternion.Euler(270, 90f, 0f);
            lunarTable.transform.localScale = new Vector3(0.9041f, 0.9041f, 0.9041f);

            // Only the first renderer found under the cleaver clone gets the chef cleaver
            // material; any other renderers keep theirs.
            Material mt = Addressables.LoadAssetAsync<Material>("RoR2/DLC2/Chef/matChef_Cleaver.mat").WaitForCompletion();
            Renderer _cleaverRenderer = cleaverGhost.GetComponentInChildren<Renderer>();
            if (_cleaverRenderer != null)
            {
                _cleaverRenderer.material = mt;
            }
            wanderingChefSpawnCard.prefab = AssetManager.chefPrefab;
            // A director credit cost of 0 means placing it takes nothing from the director's
            // budget.
            wanderingChefSpawnCard.directorCreditCost = 0;
            wanderingChefSpawnCard.sendOverNetwork = true;
            wanderingChefSpawnCard.hullSize = HullClassification.Human;
            wanderingChefSpawnCard.orientToFloor = true;
            wanderingChefSpawnCard.nodeGraphType = MapNodeGroup.GraphType.Ground;

            AssetManager.wanderingChefSpawnCard = wanderingChefSpawnCard;
        }

        /// <summary>
        /// Makes a new spawn card on every call, but every card points at the single
        /// routePortalPrefab. The destination is written onto that prefab's RoutePortalManager, so
        /// the prefab carries the destination from the latest call.
        /// </summary>
        public static InteractableSpawnCard CreateRoutePortalSpawnCard(SceneDef destination)
        {
           
            RoutePortalManager routePortalManager = AssetManager.routePortalPrefab.GetComponent<RoutePortalManager>();
            // sceneDefIndex is cast to int for the manager's network field; destination must not
            // be null.
            routePortalManager.NetworkdestinationSceneIndex = (int)destination.sceneDefIndex;


            // Create new spawn card
            InteractableSpawnCard routePortalSpawncard = ScriptableObject.CreateInstance<InteractableSpawnCard>();

            routePortalSpawncard.name = "iscRoutePortal";
            routePortalSpawncard.prefab = AssetManager.routePortalPrefab;
            routePortalSpawncard.sendOverNetwork = true;
            routePortalSpawncard.hullSize = HullClassification.Human;
            routePortalSpawncard.nodeGraphType = MapNodeGroup.GraphType.Ground;
            routePortalSpawncard.requiredFlags = NodeFlags.None;
            // Nodes flagged NoShrineSpawn are excluded, and no flag is required.
            routePortalSpawncard.forbiddenFlags = NodeFlags.NoShrineSpawn;
            routePortalSpawncard.directorCreditCost = 0;
            // occupyPosition marks the chosen node as taken, so other spawns do not reuse it.
            routePortalSpawncard.occupyPosition = true;
            routePortalSpawncard.orientToFloor = false;
            // Still spawns while the Sacrifice artifact is enabled.
            routePortalSpawncard.skipSpawnWhenSacrificeArtifactEnabled = false;

            return routePortalSpawncard;
        }

        /// <summary>
        /// Null-checks fifteen of the static fields and logs a warning naming each one that is
        /// missing, then one summary line. It returns nothing, so callers learn of gaps only from
        /// the log.
        /// </summary>
        public static void CheckAssetsLoaded()
        {
            bool anyMissing = false;

            if (AssetManager.bundle == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load bundle"); }
            if (AssetManager.routePortalPrefab == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load routePortalPrefab"); }
            if (AssetManager.iconBubblePrefab == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load iconBubblePrefab"); }
            if (AssetManager.chefPrefab == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load chefPrefab"); }
            if (AssetManager.droneSymbolTexture == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load droneSymbolTexture"); }
            if (AssetManager.rewardSymbolTexture == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load rewardSymbolTexture"); }
            if (AssetManager.aurelioniteSymbolTexture == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load aurelioniteSymbolTexture"); }
            if (AssetManager.tier1Printer == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load tier1Printer"); }
            if (AssetManager.tier2Printer == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load tier2Printer"); }
            if (AssetManager.tier3Printer == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load tier3Printer"); }
            if (AssetManager.bossPrinter == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load bossPrinter"); }
            if (AssetManager.wanderingChefSpawnCard == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load wanderingChefSpawnCard"); }
            if (AssetManager.bomb == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load bomb"); }
            if (AssetManager.placeholderIcon == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load placeholderIcon"); }
            if (AssetManager.pingCurve == null) { anyMissing = true; Log.Warning("CheckAssetsLoaded Failed to load pingCurve"); }


            // anyMissing gathers all the checks, so the summary is an error only when at least one
            // of them failed.
            if (anyMissing) Log.Error("CheckAssetsLoaded: One or more assets failed to load");
            else Log.Info("CheckAssetsLoaded: All assets loaded");

        }

    }
}
