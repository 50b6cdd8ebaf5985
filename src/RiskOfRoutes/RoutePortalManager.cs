/*
 * Runs a networked route portal or seer station: the server fills the synced fields (portal type,
 * oval shape, destination scene, node coordinates and a list of modifier strings), and clients
 * mirror them and rebuild the portal's look. UpdateBubbles tears down and re-creates one icon
 * bubble per modifier on an arc around the PortalCenter child. UpdatePortalMaterials tints or
 * replaces the Donut and Quad materials from configuration and portal type. Both run from Update
 * while isDirty is set, and sync hooks and list callbacks also call them. On activation the server
 * copies the parsed modifiers into the shared StageModifierDirector instance, records the route
 * node and, for scene-exit portals, sends every scene exit to the destination. The remaining
 * members send the synced fields under a dirty-bit mask.
 */
using RiskOfRoutes.StageModifiers;
using RiskOfRoutes.UI;
using RoR2;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using static SamplePlugin.StageModifierDirector;

namespace RiskOfRoutes
{
    public class RoutePortalManager : NetworkBehaviour
    {
        /// <summary>
        /// Components on the same GameObject, looked up in Awake; Start wires the activation
        /// handlers to them and OnDestroy removes those handlers.
        /// </summary>
        public GenericInteraction genericInteraction;
        public PurchaseInteraction purchaseInteraction;
        public SceneExitController sceneExitController;

        /// <summary>
        /// Portal category as an int cast of RoutePortalType; the hook re-applies the portal
        /// materials whenever a client receives a new value.
        /// </summary>
        [SyncVar(hook = nameof(OnTypeChanged))]
        public int portalType;
        private RouteMap.RouteNode _routeNode;
        /// <summary>
        /// Setting the node also writes its x and y into the synced nodeSync so clients know the
        /// coordinates; null writes (-1, -1), which is the same value nodeSync starts with.
        /// </summary>
        public RouteMap.RouteNode routeNode
        {
            get { return _routeNode; }
            set
            {
                _routeNode = value;
                if(routeNode != null)
                    NetworknodeSync = new Vector2(_routeNode.x, _routeNode.y);
                else
                    NetworknodeSync = new Vector2(-1, -1);
            }
        }

        public bool isObjectiveNode = false;

        [SyncVar]
        public bool isUsingModifiers = false;
        /// <summary>
        /// Oval portals place their bubbles at different scales; the hook rebuilds the bubbles when
        /// the value arrives over the network.
        /// </summary>
        [SyncVar(hook = nameof(OnOvalChanged))]
        public bool isOval = false;
        [SyncVar]
        public bool isSeerStation = false;
        [SyncVar]
        public bool isUsingSceneExit = false;
        /// <summary>
        /// SceneIndex stored as an int; it is cast back for SceneCatalog.GetSceneDef when picking
        /// the portal material and the next stage.
        /// </summary>
        [SyncVar]
        public int destinationSceneIndex;

        /// <summary>
        /// Each entry has the form name=stack=isArtifact, for example "X=2=false". The activation
        /// handlers need all three '='-separated parts, and int.Parse and bool.Parse throw on
        /// anything else. An empty entry still gets a bubble with the placeholder icon.
        /// </summary>
        public SyncListString stageModifiers = new SyncListString();
        /// <summary>
        /// Node coordinates as a Vector2; (-1, -1) means no node.
        /// </summary>
        [SyncVar]
        public Vector2 nodeSync = new Vector2(-1,-1);

        public bool usePositiveNegativeColors;
        public bool usePortalMaterial;
        public bool usePortalColor;

        /// <summary>
        /// Starts true so the first Update builds bubbles and materials from whatever state the
        /// object already had. Later, config changes set it again.
        /// </summary>
        public bool isDirty = true;

        /// <summary>
        /// Message id for the modifier list, registered in the static constructor and passed to
        /// InitializeBehaviour in Awake.
        /// </summary>
        private static int kListstageModifiers;

        public void Awake()
        {
            genericInteraction = GetComponent<GenericInteraction>();
            sceneExitController = GetComponent<SceneExitController>();
            purchaseInteraction = GetComponent<PurchaseInteraction>();
            // Binds the sync list to this behaviour under the registered id so that incoming list
            // messages reach this instance.
            stageModifiers.InitializeBehaviour(this, kListstageModifiers);
        }

        public void Start()
        {
            // Subscribe to changes
            RiskOfRoutes.usePortalTypeColors.SettingChanged += OnConfigChanged;
            RiskOfRoutes.usePositiveNegativeColors.SettingChanged += OnConfigChanged;
            RiskOfRoutes.usePortalMaterial.SettingChanged += OnConfigChanged;

            // A seer station responds to a purchase, while a normal portal responds to a generic
            // interaction; the two handlers are never wired together.
            if (isSeerStation)
            {
                if (purchaseInteraction)
                {
                    purchaseInteraction.onPurchase.AddListener(OnSeerActivation);
                } else {
                    Log.Error("Error with seer purchase interaction");
                }
            } else {
                if (genericInteraction != null)
                    genericInteraction.onActivation.AddListener(OnPortalActivation);

                if (isUsingSceneExit)
                {
                    // Makes the exit follow Run.nextStageScene until activation, when
                    // OnPortalActivation switches every exit to an explicit destination.
                    if (sceneExitController != null)
                        sceneExitController.useRunNextStageScene = true;
                    else
                        Log.Error("Something went wrong for sceneExitController for: " + gameObject.name);
                }
            }
        }

        /// <summary>
        /// The config events keep their own delegates, so without these removals they would keep
        /// calling OnConfigChanged on a destroyed portal.
        /// </summary>
        public void OnDestroy()
        {
            // Unsubscribe
            RiskOfRoutes.usePortalTypeColors.SettingChanged -= OnConfigChanged;
            RiskOfRoutes.usePositiveNegativeColors.SettingChanged -= OnConfigChanged;
            RiskOfRoutes.usePortalMaterial.SettingChanged -= OnConfigChanged;

            if (genericInteraction != null)
            {
                genericInteraction.onActivation.RemoveListener(OnPortalActivation);
            }

            // Runs whether or not this is a seer station; RemoveListener on a handler that was
            // never added leaves the event unchanged.
            if (purchaseInteraction != null)
            {
                purchaseInteraction.onPurchase.RemoveListener(OnSeerActivation);
            }
        }

        private void OnConfigChanged(object sender, EventArgs e)
        {
            isDirty = true;
        }

        /// <summary>
        /// Batches config changes: several events in one frame cause a single rebuild, after which
        /// the flag is cleared.
        /// </summary>
        protected virtual void Update()
        {
            if (isDirty)
            {
                UpdateBubbles();
                UpdatePortalMaterials();
                isDirty = false;
            }
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            Log.Info("Called method onStartClient");

            // Removing the handler before adding it keeps a single subscription even if
            // OnStartClient runs more than once.
            stageModifiers.Callback -= OnModifiersChanged;
            stageModifiers.Callback += OnModifiersChanged;

            // The list may already hold entries from the initial state, which arrives without list
            // callbacks, so the bubbles are built here once.
            if (enabled && stageModifiers.Count > 0)
            {
                UpdateBubbles();
            }
        }

        /// <summary>
        /// Any list operation (add, remove, clear, set) rebuilds every bubble instead of patching
        /// the one that changed.
        /// </summary>
        private void OnModifiersChanged(SyncList<string>.Operation op, int itemIndex)
        {
            UpdateBubbles();
        }

        /// <summary>
        /// OnDeserialize passes the new value to this hook without storing it, so the hook writes
        /// it through NetworkisOval. On a host, the property setter raises syncVarHookGuard before
        /// calling this hook, so the second assignment does not call the hook again.
        /// </summary>
        private void OnOvalChanged(bool value)
        {
            NetworkisOval = value;
            if (enabled && stageModifiers.Count > 0)
            {
                UpdateBubbles();
            }
        }

        /// <summary>
        /// Same pattern as OnOvalChanged: the value is stored through the property, and then the
        /// materials are re-applied for the new type.
        /// </summary>
        private void OnTypeChanged(int value)
        {
            NetworkportalType = value;
            UpdatePortalMaterials();
        }

        /// <summary>
        /// Seer stations show no bubbles, so the method leaves them as they are.
        /// </summary>
        public void UpdateBubbles()
        {
            if (isSeerStation) return;

            var portalCenter = transform.Find("PortalCenter");
            if (portalCenter == null)
            {
                Log.Error("Portal center is null");
                return;
            }

            // Clean up existing bubbles
            for (int i = portalCenter.childCount - 1; i >= 0; i--)
            {
                Transform child = portalCenter.GetChild(i);
                if (child.name.Contains("Bubble"))
                {
                    // Destroy materials for all renderers first
                    Renderer[] renderers = child.GetComponentsInChildren<Renderer>(true);
                    foreach (Renderer rend in renderers)
                    {
                        Material[] mats = rend.materials;
                        for (int m = 0; m < mats.Length; m++)
                        {
                            if (mats[m] != null)
                                Destroy(mats[m]);
                        }
                    }

                    Destroy(child.gameObject);
                }
            }

            // Attach new bubbles
            AttachBubblesToPortal();
        }

        public void UpdatePortalMaterials()
        {
            // Applies only to objects whose name contains "Route"; any other portal keeps its
            // materials.
            if (!name.Contains("Route")) return;

            Transform portalCenterTransform = transform.Find("PortalCenter");
            if (portalCenterTransform == null)
                Log.Error("Portal center is null");
            Transform donutTransform = portalCenterTransform.Find("Donut");
            Transform quadTransform = portalCenterTransform.Find("Quad");

            Renderer donutRenderer = donutTransform.GetComponent<Renderer>();
            Renderer quadRenderer = quadTransform.GetComponent<Renderer>();

            Texture2D edgeTexture = null;
            Texture2D centerTexture = null;

            // The remap textures depend only on whether type colours are on; the tint below
            // depends on the portal type.
            if (RiskOfRoutes.usePortalTypeColors.Value)
            {
                edgeTexture = AssetManager.bundle.LoadAsset<Texture2D>("bwCenter");
                centerTexture = AssetManager.bundle.LoadAsset<Texture2D>("bwEdge");
            }
            else
            {
                edgeTexture = AssetManager.bundle.LoadAsset<Texture2D>("darkerBlueEdge");
                centerTexture = AssetManager.bundle.LoadAsset<Texture2D>("darkerBlueCenter");
            }

            // The map is only checked for null here; if it is missing, nothing is recoloured.
            List<SamplePlugin.RouteNodeSync> map = SamplePlugin.StageModifierDirector.instance.routeNodesSynced;
            if (map == null)
            {
                Log.Error("UpdatePortalMaterials: Map is null, couldnt get portal type to update material");
                return;
            }

            // The Donut and Quad renderers are handled in turn, and each one's material name
            // decides whether it takes the centre or the edge treatment. Each early return below
            // also skips any renderer not yet handled.
            foreach (Renderer renderer in new Renderer[] { donutRenderer, quadRenderer })
            {
                if (renderer.material.name.Contains("Center"))
                {
                    if (RiskOfRoutes.usePortalMaterial.Value)
                    {
                        // With the portal-material option on, the centre takes the destination
                        // scene's own portal material and the type tint is not applied.
                        Material material = SceneCatalog.GetSceneDef((SceneIndex)destinationSceneIndex).portalMaterial;
                        if (material == null)
                        {
                            Log.Error("UpdatePortalMaterials: Couldnt set scene material because mat is null");
                            return;
                        }
                        renderer.material = material;
                    }
                    else
                    {
                        // Renderer.material gives this renderer its own copy, so the texture and
                        // tint change only this portal.
                        renderer.material.SetTexture("_RemapTex", centerTexture);
                        // A type of None has no colour, so the method stops after setting the
                        // texture and leaves the tint as it was.
                        if (portalType == (int)RoutePortalType.None) {
                            Log.Error("UpdatePortalMaterials: Couldnt set color for portal because route node is null");
                            return;
                        }
                        if (RiskOfRoutes.usePortalTypeColors.Value)
                        {
                            // Color multiplication is per component, so this keeps RGB and raises
                            // alpha from 1 to 1.2, making the centre stronger than the edge.
                            renderer.material.SetColor("_TintColor", GetPortalTypeColor((RoutePortalType)portalType) * new Color(1f, 1f, 1f, 1.2f));
                        } else
                        {
                            renderer.material.SetColor("_TintColor", Color.white);
                        }
                    }
                }
                else if (renderer.material.name.Contains("Edge"))
                {
                    renderer.material.SetTexture("_RemapTex", edgeTexture); 
                    if(portalType == (int)RoutePortalType.None)
                    {
                        Log.Error("UpdatePortalMaterials: Couldnt set color for portal because route node is null");
                        return;
                    }
                    if (RiskOfRoutes.usePortalTypeColors.Value)
                    {
                        renderer.material.SetColor("_TintColor", GetPortalTypeColor((RoutePortalType)portalType));
                    } else
                    {
                        renderer.material.SetColor("_TintColor", Color.white);
                    }
                }
            }
        }

        /// <summary>
        /// Maps each portal type to an HDR tint. For example, Combat is (191, 77, 0) at intensity
        /// 1.4, which GetHDRColor turns into about (1.98, 0.80, 0, 1). ItemType, None and any other
        /// value share the blue default at intensity 1, a multiplier of 2.
        /// </summary>
        private Color GetPortalTypeColor(RoutePortalType type)
        {
            switch (type)
            {
                case RoutePortalType.Combat:
                    return GetHDRColor(191, 77, 0, 1.4f);
                case RoutePortalType.Utility:
                    return GetHDRColor(22, 0, 191, 2f);
                case RoutePortalType.Heal:
                    return GetHDRColor(34, 191, 0, 1.5f);
                case RoutePortalType.ChefType:
                    return GetHDRColor(121, 191, 10, 1.5f);
                case RoutePortalType.Rare:
                    return GetHDRColor(191, 8, 0, 2f);
                case RoutePortalType.DroneType:
                    return GetHDRColor(27, 66, 191, 2f);
                case RoutePortalType.ItemType:
                case RoutePortalType.None:
                default:
                    return GetHDRColor(10, 64, 191,1f);
            }
        }

        // Helper: converts 0-255 RGB with intensity multiplier into HDR color
        private Color GetHDRColor(int r, int g, int b, float intensity)
        {
            // The intensity works as an exponent: 1 doubles the colour and 2 quadruples it. Each
            // channel is first scaled to 0–1, so values above 1 come only from the multiplier, and
            // alpha stays at 1.
            float multiplier = Mathf.Pow(2, intensity);
            return new Color(r / 255f * multiplier, g / 255f * multiplier, b / 255f * multiplier, 1f);
        }

        /// <summary>
        /// Creates one bubble for each stageModifiers entry, so an empty list adds nothing.
        /// </summary>
        private void AttachBubblesToPortal()
        {
            if (isSeerStation) return;

            float xScale = 1f;  // scaling bubbles based on portal circle VS oval
            float zScale = 1f;
            // Oval portals use x 0.7 and z 1.26. The bubble scale below uses their inverses, for
            // example 1/0.7 ≈ 1.43 on x and 1/1.26 ≈ 0.79 on y.
            if (isOval)
            {
                xScale = 0.7f;
                zScale = 1.26f;
            }

            float radius = 5f;

            for (int i = 0; i < stageModifiers.Count; i++)
            {
                if (AssetManager.iconBubblePrefab == null)
                {
                    Log.Warning("AttachBubblesToPortal: Bubble prefab is missing");
                    AssetManager.iconBubblePrefab = AssetManager.CreateIconBubblePrefab();
                }

                // A new instance is made from CreateIconBubblePrefab on every pass. SetParent with
                // false keeps the local values, so the scale, rotation and position set next are
                // relative to PortalCenter.
                GameObject iconBubble = Instantiate(AssetManager.CreateIconBubblePrefab());
                iconBubble.SetActive(true);
                iconBubble.transform.SetParent(transform.Find("PortalCenter").transform, false);  // Attach to portal instance
                iconBubble.transform.localScale = new Vector3(1/xScale, 1/zScale, 1/xScale); // dynamic size maybe needed in the future
                iconBubble.transform.localRotation = Quaternion.identity;

                // Compute arc position
                float angleStep = 20f;
                // Bubbles sit on a radius-5 arc that starts left of centre and climbs 20° per
                // entry. Entry 0 sits at (-5, 0), entry 1 at about (-4.70, 1.71) and entry 4 at
                // about (-0.87, 4.92).
                float angleRad = (angleStep * i) * Mathf.Deg2Rad; // Convert to radians
                float x = -(Mathf.Cos(angleRad) * radius);
                float y = Mathf.Sin(angleRad) * radius;  // 20 spacing per icon
                iconBubble.transform.localPosition = new Vector3(x, y, 0f);

                // The child names used here come from the bubble prefab; Find returns null for a
                // missing Portal, Donut or PortalEdges, and the checks below skip that part.
                var activeDisplay = iconBubble.transform.Find("PortalActiveDisplay");
                Transform portalTransform = activeDisplay.Find("Portal");
                Transform donutTransform = activeDisplay.Find("Donut");
                Transform portalEdgesTransform = activeDisplay.Find("PortalEdges");
                if (portalTransform != null)
                {
                    portalTransform.localScale = new Vector3(5f, 5f, 5f);

                    Renderer renderer = portalTransform.GetComponent<Renderer>();
                    Material material = renderer.material;

                    // Disable cloud textures
                    material.SetTexture("_Cloud1Tex", null);
                    material.SetTexture("_Cloud2Tex", null);

                    // Enable modifier icon
                    material.SetFloat("_Boost", 1f);
                    material.SetFloat("_AlphaBoost", 1f);
                    material.SetFloat("_DistortionStrength", 0f);

                    // Scroll text
                    material.SetTextureScale("_MainTex", new Vector2(1f, 1f));
                    material.SetTextureOffset("_MainTex", new Vector2(0f, 0f));

                    // Replace Main Tex with icon
                    Texture2D texture = null;
                    // The icon is chosen from the part before the first '='. A catalogue entry
                    // with a sprite uses that sprite's texture, except "Doppelganger", which shows
                    // the host's sprite. A name with no entry or no sprite, and an empty entry,
                    // fall back to the placeholder icon.
                    if(stageModifiers[i] != "")
                    {
                        string[] currentParts = stageModifiers[i].Split('=');
                        string name = currentParts[0];
                        ModifierDef def = StageModifierCatalog.FindModifier(name);
                        if (def != null && def.spriteIcon != null)
                        {
                            if (def.name != "Doppelganger")
                            {
                                texture = def.spriteIcon.texture;
                            } else
                            {
                                texture = ModUIManager.GetHostSprite().texture;
                            }
                            
                        }
                        else
                        {
                            Log.Info("Uing placehdolde");
                            texture = AssetManager.placeholderIcon.texture;
                        }
                    }
                    else
                    {
                        texture = AssetManager.placeholderIcon.texture;
                    }
                    material.SetTexture("_MainTex", texture);

                    // Assign it back
                    renderer.materials = new Material[] {material, material};

                }

                // Runs only with the positive/negative colour option on; a name missing from the
                // catalogue and an empty entry leave the default tint.
                if (portalEdgesTransform && donutTransform != null && RiskOfRoutes.usePositiveNegativeColors.Value)
                {
                    Color positive = new Color(36f/255f, 191f/255f, 0f, 1f);
                    // Scaling a Color multiplies all four components, so this gives (2.8, 0, 0,
                    // 2.8), an HDR red. The positive colour stays around (0.14, 0.75, 0, 1).
                    Color negative = new Color(1f, 0f, 0f, 1f) * 2.8f;

                    Renderer donutRenderer = donutTransform.GetComponent<Renderer>();
                    Renderer edgeRenderer = portalEdgesTransform.GetComponent<Renderer>();

                    Material donutMat = donutRenderer.materials[0];
                    Material edgeMat = edgeRenderer.materials[0];

                    string[] currentParts = stageModifiers[i].Split('=');
                    string name = currentParts[0];

                    if (name != "")
                    {
                        ModifierDef def = StageModifierCatalog.FindModifier(name);
                        if (def != null)
                        {
                            donutMat.SetColor("_TintColor", def.isNegative ? negative : positive);
                            edgeMat.SetColor("_TintColor", def.isNegative ? negative : positive);
                        }
                    }
                }
            }
        }

        private Texture2D SpriteToTexture(Sprite sprite)
        {
            return null;
        }

        public void OnPortalActivation(Interactor interactor)
        {

            // Only the server acts, and only when the routes expansion is on for this run; clients
            // and runs without the expansion fall through with no effect.
            if (!Run.instance.IsExpansionEnabled(RoutesExpansion.routesExpansion)) return;
            if (!NetworkServer.active) return;

            // Interaction is turned off first so the portal cannot be used twice while the stage
            // change starts.
            if (genericInteraction != null)
                genericInteraction.interactability = Interactability.Disabled;

            // The director's reserved and banned lists are replaced only when this portal has
            // modifiers. A portal with none leaves whatever an earlier activation put there.
            if (stageModifiers != null && stageModifiers.Count > 0)
            {
                SamplePlugin.StageModifierDirector.instance.reservedModifiers.Clear();
                SamplePlugin.StageModifierDirector.instance.bannedModifiersStage.Clear();

                foreach (string item in stageModifiers)
                {
                    string[] parts = item.Split('=');
                    SamplePlugin.StageModifierDirector.instance.reservedModifiers.Add(
                        new SamplePlugin.ModifierSync()
                        {
                            name = parts[0],
                            stack = int.Parse(parts[1]),
                            isArtifact = bool.Parse(parts[2])
                        });
                    // The same names also go into the stage ban list alongside their reservation.
                    SamplePlugin.StageModifierDirector.instance.bannedModifiersStage.Add(parts[0]);
                }

                Log.Info($"OnPortalActivation: Initialized {SamplePlugin.StageModifierDirector.instance.reservedModifiers.Count} modifiers");
            }

            // Disable the portal's interaction after use
            if (genericInteraction != null)
                genericInteraction.enabled = false;


            // A null node marks a portal that is not on the route map; it does not update the
            // director's node or start the scene exit.
            if (routeNode != null)
            {
                Log.Info("OnPortalActivation: Interacted with portal: " + routeNode.x + ", " + routeNode.y);
                SamplePlugin.StageModifierDirector.instance.currentNode = routeNode;
                // Writing through the director's Network property lets clients receive the
                // coordinates of the node just entered.
                SamplePlugin.StageModifierDirector.instance.NetworkcurrentNodeSync = nodeSync;

                if (isUsingSceneExit)
                {
                    SceneDef dest = SceneCatalog.GetSceneDef((SceneIndex)destinationSceneIndex);
                    // Run.nextStageScene changes only for a destination of type Stage, but the
                    // loop below assigns dest to the exits whatever its type.
                    if (dest != null && dest.sceneType == SceneType.Stage)
                    {
                        Run.instance.nextStageScene = dest;
                    }

                    // Every tracked exit in the scene is pointed at this destination and stops
                    // using nextStageScene, so any exit that fires afterwards leads to the same
                    // place.
                    foreach(SceneExitController pair in InstanceTracker.GetInstancesList<SceneExitController>())
                    {
                        pair.destinationScene = dest;
                        pair.useRunNextStageScene = false;
                    }

                    // Begin runs on this portal's own controller after all exits have been
                    // redirected.
                    sceneExitController.Begin();
                }
            } else
            {
                Log.Info("OnPortalActivation: Interacting with vanilla portal");
            }
            // Just in case, for other scenes added through traverse. its spaghettified already
            if (sceneExitController != null && routeNode != null)
            {
                Log.Info(SceneCatalog.GetSceneDef(sceneExitController.destinationScene.sceneDefIndex).cachedName ?? "");
                if (SceneCatalog.GetSceneDef(sceneExitController.destinationScene.sceneDefIndex).cachedName == "bazaar") routeNode.shopVisited = true;
                if (SceneCatalog.GetSceneDef(sceneExitController.destinationScene.sceneDefIndex).cachedName == "goldshores") routeNode.goldshoresVisited = true;
                if (SceneCatalog.GetSceneDef(sceneExitController.destinationScene.sceneDefIndex).cachedName == "arena") routeNode.voidFieldsVisited = true;
            }

        }

        /// <summary>
        /// The server-side purchase path for seer stations. Unlike OnPortalActivation, it fills
        /// only the reserved list, does not touch the ban list, interaction state or route node,
        /// and starts no scene exit.
        /// </summary>
        public void OnSeerActivation(Interactor interactor)
        {
            if(!NetworkServer.active)
                return;

            // A seer with no modifiers changes nothing, not even the next stage scene.
            if (stageModifiers != null && stageModifiers.Count > 0)
            {
                SamplePlugin.StageModifierDirector.instance.reservedModifiers.Clear();

                foreach (string item in stageModifiers)
                {
                    string[] parts = item.Split('=');
                    SamplePlugin.StageModifierDirector.instance.reservedModifiers.Add(
                        new SamplePlugin.ModifierSync()
                        {
                            name = parts[0],
                            stack = int.Parse(parts[1]),
                            isArtifact = bool.Parse(parts[2])
                        });
                }

                SceneDef dest = SceneCatalog.GetSceneDef((SceneIndex)destinationSceneIndex);
                if (dest != null && dest.sceneType == SceneType.Stage)
                {
                    Run.instance.nextStageScene = dest;
                }

                Log.Info($"OnSeerActivation: Seer got modifiers");
            }
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Each synced property stores its value through SetSyncVar under one bit: 1 for this
        /// field, then 2, 4, 8, 16, 64 and 128 for the ones below. Bit 32 belongs to stageModifiers
        /// in OnSerialize.
        /// </summary>
        public bool NetworkisUsingModifiers
        {
            get
            {
                return this.isUsingModifiers;
            }
            [param: In]
            set
            {
                base.SetSyncVar<bool>(value, ref this.isUsingModifiers, 1U);
            }
        }

        public bool NetworkisOval
        {
            get
            {
                return this.isOval;
            }
            [param: In]
            set
            {
                // On a host the local client never deserializes its own changes, so the hook is
                // called directly. The guard stops the hook's own write to this property from
                // calling it again.
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    this.OnOvalChanged(value);
                    base.syncVarHookGuard = false;
                }
                base.SetSyncVar<bool>(value, ref this.isOval, 2U);
            }
        }

        public int NetworkportalType
        {
            get
            {
                return this.portalType;
            }
            [param: In]
            set
            {
                // Same host-side hook call as NetworkisOval, so a host also re-applies materials
                // when the type changes.
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    this.OnTypeChanged(value);
                    base.syncVarHookGuard = false;
                }
                base.SetSyncVar<int>(value, ref this.portalType, 4U);
            }
        }

        public bool NetworkisSeerStation
        {
            get
            {
                return this.isSeerStation;
            }
            [param: In]
            set
            {
                base.SetSyncVar<bool>(value, ref this.isSeerStation, 8U);
            }
        }

        public bool NetworkisUsingSceneExit
        {
            get
            {
                return this.isUsingSceneExit;
            }
            [param: In]
            set
            {
                base.SetSyncVar<bool>(value, ref this.isUsingSceneExit, 16U);
            }
        }
        /// <summary>
        /// Bit 64 is the one OnSerialize and OnDeserialize test for nodeSync.
        /// </summary>
        public Vector2 NetworknodeSync
        {
            get
            {
                return this.nodeSync;
            }
            [param: In]
            set
            {
                base.SetSyncVar<Vector2>(value, ref this.nodeSync, 64U);
            }
        }

        public int NetworkdestinationSceneIndex
        {
            get
            {
                return this.destinationSceneIndex;
            }
            [param: In]
            set
            {
                base.SetSyncVar<int>(value, ref this.destinationSceneIndex, 128U);
            }
        }

        /// <summary>
        /// Handles a modifier-list message on clients only and hands it to that instance's list,
        /// whose callback then rebuilds the bubbles.
        /// </summary>
        protected static void InvokeSyncListstageModifiers(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("SyncList stageModifiers called on server.");
                return;
            }
            ((RoutePortalManager)obj).stageModifiers.HandleMsg(reader);
        }
        /// <summary>
        /// Runs once per type: it registers the list message handler under kListstageModifiers and
        /// registers the class name with NetworkCRC on channel 0.
        /// </summary>
        static RoutePortalManager()
        {
            RoutePortalManager.kListstageModifiers = 1176189144;
            NetworkBehaviour.RegisterSyncListDelegate(typeof(RoutePortalManager), RoutePortalManager.kListstageModifiers, new NetworkBehaviour.CmdDelegate(RoutePortalManager.InvokeSyncListstageModifiers));
            NetworkCRC.RegisterBehaviour("RoutePortalManager", 0);
        }

        /// <summary>
        /// A full write sends every field in a fixed order that OnDeserialize's initial-state
        /// branch reads back in the same order; changing one side means changing the other.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.Write(this.isUsingModifiers);
                writer.Write(this.isOval);
                writer.WritePackedUInt32((uint)this.portalType);
                writer.Write(this.isSeerStation);
                writer.Write(this.isUsingSceneExit);
                SyncListString.WriteInstance(writer, this.stageModifiers);
                writer.Write(this.nodeSync);
                writer.WritePackedUInt32((uint)this.destinationSceneIndex);
                return true;
            }
            // A delta write sends the dirty mask once, just before the first changed field, and
            // then each changed value in bit order. For example, mask 68 (4 | 64) writes 68, then
            // portalType, then nodeSync.
            bool flag = false;
            if ((base.syncVarDirtyBits & 1U) != 0U)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(this.isUsingModifiers);
            }
            if ((base.syncVarDirtyBits & 2U) != 0U)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(this.isOval);
            }
            if ((base.syncVarDirtyBits & 4U) != 0U)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.WritePackedUInt32((uint)this.portalType);
            }
            if ((base.syncVarDirtyBits & 8U) != 0U)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(this.isSeerStation);
            }
            if ((base.syncVarDirtyBits & 16U) != 0U)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(this.isUsingSceneExit);
            }
            if ((base.syncVarDirtyBits & 32U) != 0U)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                SyncListString.WriteInstance(writer, this.stageModifiers);
            }
            if ((base.syncVarDirtyBits & 64U) != 0U)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(this.nodeSync);
            }
            if ((base.syncVarDirtyBits & 128U) != 0U)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.WritePackedUInt32((uint)this.destinationSceneIndex);
            }
            // With nothing dirty, the mask is still written so the reader always finds one, and
            // false reports that nothing changed.
            if (!flag)
                writer.WritePackedUInt32(base.syncVarDirtyBits);

            return flag;
        }

        /// <summary>
        /// The initial state sets the fields directly without hooks; the isDirty flag in Update and
        /// the list check in OnStartClient apply those values to the visuals.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                this.isUsingModifiers = reader.ReadBoolean();
                this.isOval = reader.ReadBoolean();
                this.portalType = (int)reader.ReadPackedUInt32();
                this.isSeerStation = reader.ReadBoolean();
                this.isUsingSceneExit = reader.ReadBoolean();
                SyncListString.ReadReference(reader, this.stageModifiers);
                this.nodeSync = reader.ReadVector2();
                this.destinationSceneIndex = (int)reader.ReadPackedUInt32();
                return;
            }
            // Reads the mask that OnSerialize wrote and then each flagged value in the same bit
            // order. isOval and portalType go through their hooks, which store the value and
            // refresh the visuals.
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                this.isUsingModifiers = reader.ReadBoolean();
            }
            if ((num & 2) != 0)
            {
                this.OnOvalChanged(reader.ReadBoolean());
            }
            if ((num & 4) != 0)
            {
                this.OnTypeChanged((int)reader.ReadPackedUInt32());
            }
            if ((num & 8) != 0)
            {
                this.isSeerStation = reader.ReadBoolean();
            }
            if ((num & 16) != 0)
            {
                this.isUsingSceneExit = reader.ReadBoolean();
            }
            if ((num & 32) != 0)
            {
                SyncListString.ReadReference(reader, this.stageModifiers);
            }
            if ((num & 64) != 0)
            {
                this.nodeSync = reader.ReadVector2();
            }
            if ((num & 128) != 0)
            {
                this.destinationSceneIndex = (int)reader.ReadPackedUInt32();
            }
        }
    }
}
