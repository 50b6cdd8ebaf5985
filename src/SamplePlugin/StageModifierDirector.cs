/*
 * Runs a route-based stage-modifier system for a networked run, with the server doing the work and
 * clients receiving the results. On run start the server builds the run's ban lists and modifier
 * pools, creates a RouteMap, and spawns an inventory for the monster team. When a route portal is
 * set up, GetNextStageModifiers rolls a set of positive and negative modifiers and stores them on
 * the portal as "name=stack=isArtifact" strings. When players leave, GetRouteNodeFromRandomPortal
 * and GetModifiersFromRandomPortal move that portal's node and modifiers into currentNode and
 * reservedModifiers. The next scene's pre-populate hook turns them into live modifiers, and stage
 * completion ends them. Route-map changes are flagged with isDirty and pushed to clients from
 * FixedUpdate as one full-map RPC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using RiskOfRoutes;
using RiskOfRoutes.Helpers;
using RiskOfRoutes.Items;
using RiskOfRoutes.StageModifiers;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using static RiskOfRoutes.Helpers.SceneHelper;
using SamplePlugin;

namespace SamplePlugin;

public class StageModifierDirector : NetworkBehaviour
{
    /// <summary>
    /// Static handle to the most recently awakened director. Other code and the static request_map
    /// command reach the director through it.
    /// </summary>
    public static StageModifierDirector instance;
    /// <summary>
    /// Static list of the route portals spawned on the current stage. It is emptied at each
    /// pre-populate, so it only ever holds the portals of one stage.
    /// </summary>
    public static List<UnityEngine.GameObject> activePortalInstances;

    /// <summary>
    /// Live modifier instances for the current stage, in the order they were started. Both OnEnd
    /// loops walk it in reverse, so modifiers are torn down in the opposite order to how they were
    /// set up.
    /// </summary>
    public List<StageModifiers.StageModifier> activeModifiers { get; set; }
    /// <summary>
    /// Modifiers picked from the departing portal. The next pre-populate consumes them and then
    /// clears the list.
    /// </summary>
    public List<ModifierSync> reservedModifiers { get; set; }
    /// <summary>
    /// Cached names of the artifacts enabled at run start, as filled by GetArtifactsAppliedThisRun.
    /// The artifact availability checks read this list.
    /// </summary>
    public List<string> runArtifactsApplied;
    /// <summary>
    /// Names excluded for the whole run. Suffixes keep the namespaces apart: "_EnemyItem",
    /// "_Printer" and "_LunarItem" are appended to item names, while artifact and plain modifier
    /// names are stored as they are.
    /// </summary>
    public HashSet<string> bannedModifiersRun { get; set; }
    /// <summary>
    /// Names of the modifiers active this stage. When modifiersCanBeBanned is true they are kept
    /// from being rolled again for the next portal.
    /// </summary>
    public HashSet<string> bannedModifiersStage { get; set; }
    /// <summary>
    /// Replicated copy of the current stage's modifiers. Clients read it through IsModifierActive,
    /// and it uses dirty bit 1 in OnSerialize.
    /// </summary>
    public SyncListModifier modifiersSynced = new SyncListModifier();
    /// <summary>
    /// Flat copy of the route grid, indexed as x * mapHeight + y. The server rebuilds it in
    /// UpdateRouteMap, and each client replaces it when the RPC arrives.
    /// </summary>
    public List<RouteNodeSync> routeNodesSynced = new List<RouteNodeSync>();
    /// <summary>
    /// Counts the full maps received on this client, so a reader can tell that a new map has
    /// arrived by comparing the value with one it saw earlier.
    /// </summary>
    public int mapState = 0;
    [SyncVar] public int mapWidth;
    [SyncVar] public int mapHeight;
    [SyncVar] public bool isMoonVisited;

    /// <summary>
    /// Run-stopwatch time at which the current stage was populated. GetNextStageModifiers measures
    /// the punishment interval from it, and the RPC copies it to clients.
    /// </summary>
    public float stageEnterTime = 0f;

    /// <summary>
    /// Grid coordinates of the player's current route node, with (-1,-1) meaning not set. It is
    /// written through NetworkcurrentNodeSync so that dirty bit 16 is raised.
    /// </summary>
    [SyncVar]
    public Vector2 currentNodeSync = new Vector2(-1, -1);

    /// <summary>
    /// Inventory of the monster team, created and spawned when a run starts and network-destroyed
    /// when the run is torn down.
    /// </summary>
    public Inventory monsterTeamInventory;
    public RouteMap routeMap;
    public RouteMap.RouteNode currentNode;

    /// <summary>
    /// Replicated curse value. Changes are applied through OnBaseCurseSyncedUpdate, which makes
    /// player bodies recalculate their stats.
    /// </summary>
    [SyncVar(hook = nameof(OnBaseCurseSyncedUpdate))] public float syncedBaseCurse = 0f;
    /// <summary>
    /// Stack count of the "SoulCost" modifier for the stage being entered. It is set at
    /// pre-populate through its networked setter.
    /// </summary>
    [SyncVar] public int cursePerStack = 0;
    /// <summary>
    /// Extra punishment stacks that are added on top of the time-based count in
    /// GetNextStageModifiers.
    /// </summary>
    public int punishCommandStack = 0;
    /// <summary>
    /// Number of minutes per punishment stack, or -1 when the negative-stack punishment setting is
    /// off.
    /// </summary>
    [SyncVar] public float punishmentTime = -1f;
    [SyncVar] public bool purifyLunarItemModifier = false;
    [SyncVar] public int doppelStackTime = 30;
    [SyncVar] public bool modifiersCanBeBanned = true;
    /// <summary>
    /// Per-tier default stack sizes, copied from configuration at run start and replicated to
    /// clients.
    /// </summary>
    [SyncVar] public int commonDefaultStack = 5;
    [SyncVar] public int uncommonDefaultStack = 3;
    [SyncVar] public int legendaryDefaultStack = 1;
    [SyncVar] public int bossDefaultStack = 1;
    /// <summary>
    /// Per-tier extra stack ranges, copied from configuration at run start. The chance value below
    /// is copied in the same place.
    /// </summary>
    [SyncVar] public int commonExtraRange = 3;
    [SyncVar] public int uncommonExtraRange = 2;
    [SyncVar] public int legendaryExtraRange = 1;
    [SyncVar] public int bossExtraRange = 1;
    [SyncVar] public int chanceForExtra = 0;

    /// <summary>
    /// Sets up the singleton and the collections on every peer. It also binds modifiersSynced to
    /// its list id, which must match the id the static constructor registers. Only the server
    /// subscribes to the run and stage lifecycle events, so clients never run the selection or map
    /// logic.
    /// </summary>
    public void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        activeModifiers = new List<StageModifiers.StageModifier>();
        reservedModifiers = new List<ModifierSync>();
        bannedModifiersRun = new HashSet<string>();
        bannedModifiersStage = new HashSet<string>();
        activePortalInstances = new List<GameObject>();
        modifiersSynced.InitializeBehaviour(this, kListmodifiersSynced);
        Log.Info("Awake: StageModifierDirector created");

        // Clients stop here. Everything below drives the run on the server only.
        if (!NetworkServer.active)
            return;

        Run.onRunStartGlobal += Run_onRunStartGlobal;
        Run.onRunDestroyGlobal += Run_onRunDestroyGlobal;
        SceneDirector.onPrePopulateSceneServer += SceneDirector_onPrePopulateSceneServer;
        Stage.onServerStageComplete += Stage_onServerStageComplete;
    }

    /// <summary>
    /// Unsubscribes the server lifecycle handlers. Removing a handler that was never added, as on a
    /// client, does nothing.
    /// </summary>
    public void OnDestroy()
    {
        Run.onRunDestroyGlobal -= Run_onRunDestroyGlobal;
        Run.onRunStartGlobal -= Run_onRunStartGlobal;
        SceneDirector.onPrePopulateSceneServer -= SceneDirector_onPrePopulateSceneServer;
        Stage.onServerStageComplete -= Stage_onServerStageComplete;
    }

    /// <summary>
    /// Rebuilds bannedModifiersRun from the enemy-item and printer settings and the item catalog.
    /// It clears the set first, so the lunar, artifact and plain modifier bans added by
    /// CreateRunConfiguration are not in the result.
    /// </summary>
    public void OnConfigUpdated()
    {
        bannedModifiersRun.Clear();
        var bannedPrinters = RiskOfRoutes.RiskOfRoutes.bannedPrinterItems;
        var bannedEnemyItems = RiskOfRoutes.RiskOfRoutes.bannedEnemyItems;
        foreach (var bannedEnemyItem in bannedEnemyItems)
        {
            bannedModifiersRun.Add(bannedEnemyItem + "_EnemyItem");
        }

        foreach (var bannedPrinter in bannedPrinters)
        {
            bannedModifiersRun.Add(bannedPrinter + "_Printer");
        }

        foreach (var itemDef in ItemCatalog.allItemDefs)
        {
            // Hidden items are never offered, either as enemy items or as printer items.
            if (itemDef.hidden)
            {
                bannedModifiersRun.Add(itemDef.name + "_EnemyItem");
                bannedModifiersRun.Add(itemDef.name + "_Printer");
            }

            if (itemDef.ContainsTag(ItemTag.AIBlacklist))
            {
                if (!RiskOfRoutes.RiskOfRoutes.canAppearWithAIBlacklisted.Value)
                {
                    bannedModifiersRun.Add(itemDef.name + "_EnemyItem");
                }
            }

            if (itemDef.tier == ItemTier.Boss)
            {
                if (!RiskOfRoutes.RiskOfRoutes.enemyItemsAllowBoss.Value)
                {
                    bannedModifiersRun.Add(itemDef.name + "_EnemyItem");
                }
            }
            else if (itemDef.tier is ItemTier.VoidTier1 or ItemTier.VoidTier2 or ItemTier.VoidTier3)
            {
                if (!RiskOfRoutes.RiskOfRoutes.enemyItemsAllowVoid.Value)
                {
                    bannedModifiersRun.Add(itemDef.name + "_EnemyItem");
                }
            }

            // An item can appear in a printer only if it is Tier1 or Tier2 and does not carry the
            // PriorityScrap tag. For example, a Tier3 item or any void item gets "_Printer"
            // banned.
            if (itemDef.tier is not (ItemTier.Tier1 or ItemTier.Tier2) || itemDef.ContainsTag(ItemTag.PriorityScrap))
            {
                bannedModifiersRun.Add(itemDef.name + "_Printer");
            }
        }
    }

    /// <summary>
    /// Sets up run state on the server. The order matters: the monster inventory comes first, then
    /// CreateRunConfiguration (which fills the ban lists and calls CreateRunPools), and only then
    /// the route map built from the run RNG. The starting node is marked visited, and isDirty makes
    /// the next FixedUpdate push the whole map to clients.
    /// </summary>
    private void Run_onRunStartGlobal(Run run)
    {
        if (!NetworkServer.active)
            return;

        // The networked inventory prefab is kept across scene loads and tagged as belonging to the
        // Monster team before it is spawned, so clients receive it already set up.
        var inventoryRoot = Instantiate(RiskOfRoutes.RiskOfRoutes.networkedInventoryPrefab);
        DontDestroyOnLoad(inventoryRoot);
        monsterTeamInventory = inventoryRoot.GetComponent<Inventory>();
        inventoryRoot.GetComponent<TeamFilter>().teamIndex = TeamIndex.Monster;

        NetworkServer.Spawn(inventoryRoot);

        CreateRunConfiguration();

        Log.Info($"{nameof(Run_onRunStartGlobal)}: Got punishmentTimeMinutes value - {punishmentTime}");
        Log.Info("Creating route map");
        routeMap = new RouteMap(run.runRNG);
        currentNode = routeMap.GetStartingNode();

        currentNode.visited = true;
        // Goes through the networked setter so that dirty bit 16 is raised and the new position is
        // replicated.
        NetworkcurrentNodeSync = new Vector2(currentNode.x, currentNode.y);
        Log.Info($"Current:{currentNode.x},{currentNode.y} that has {currentNode.GetPaths().Count} paths");
        routeMap.isDirty = true;
    }

    /// <summary>
    /// Tears down the run. It ends the live modifiers in reverse, clears the reserved, artifact,
    /// synced and map lists, destroys this director (OnDestroy then unsubscribes), and
    /// network-destroys the monster inventory. A null entry in activeModifiers is logged and
    /// skipped, so the remaining modifiers still end.
    /// </summary>
    private void Run_onRunDestroyGlobal(Run obj)
    {
        Log.Info($"{nameof(Run_onRunDestroyGlobal)}: Run ended, clearing {activeModifiers.Count} modifiers");
        foreach (var modifier in Enumerable.Reverse(activeModifiers))
        {
            if (modifier == null)
            {
                Log.Error($"{nameof(Run_onRunDestroyGlobal)}: Some active modifier was null");
                continue;
            }

            modifier.OnEnd();
        }

        reservedModifiers.Clear();
        runArtifactsApplied.Clear();
        modifiersSynced.Clear();
        routeNodesSynced.Clear();

        if (gameObject)
        {
            Destroy(gameObject);
            Log.Info($"{nameof(Run_onRunDestroyGlobal)}: StageModifierDirector destroyed");
        }

        if (monsterTeamInventory)
        {
            NetworkServer.Destroy(monsterTeamInventory.gameObject);
        }

        monsterTeamInventory = null;
    }

    /// <summary>
    /// Turns the modifiers reserved from the chosen portal into live modifiers just before the
    /// scene is populated. The portal list is reset and stageEnterTime is stamped every time. With
    /// nothing reserved, the method returns early and leaves the previous stage bans in place.
    /// </summary>
    private void SceneDirector_onPrePopulateSceneServer(SceneDirector obj)
    {
        Log.Info($"{nameof(SceneDirector_onPrePopulateSceneServer)}: Stage started, applying {reservedModifiers.Count} modifiers");

        activePortalInstances.Clear();
        stageEnterTime = Run.instance.GetRunStopwatch();
        if (reservedModifiers.Count == 0) return;

        activeModifiers.Clear();
        bannedModifiersStage.Clear();

        // First pass: build every instance and record its name as a stage ban. A name the catalog
        // cannot resolve is logged and dropped, but the second loop still syncs it.
        foreach (var modifier in reservedModifiers)
        {
            var modifierInstance = StageModifierCatalog.StageModifierFromDef(modifier.name, modifier.stack);
            if (modifierInstance == null)
            {
                Log.Error($"{nameof(SceneDirector_onPrePopulateSceneServer)}: Modifier with def {modifier.name} is null");
                continue;
            }
            
            activeModifiers.Add(modifierInstance);

            if (modifiersCanBeBanned)
                bannedModifiersStage.Add(modifier.name);
        }


        // The SoulCost stack is copied into cursePerStack so clients see it.
        foreach (var modifier in reservedModifiers)
        {
            modifiersSynced.Add(modifier);

            if (modifier.name == "SoulCost")
            {
                NetworkcursePerStack = modifier.stack;
            }
        }

        reservedModifiers.Clear();

        // OnStart runs only after the full set is built and synced, so each modifier starts with
        // the whole stage's list in place.
        foreach (var modifier in activeModifiers)
        {
            if (modifier == null)
                continue;

            modifier.OnStart();
        }
    }

    /// <summary>
    /// Ends the stage's modifiers in reverse order and clears the synced list. It then decides
    /// whether the route map is regenerated. That happens when the finished scene has stageOrder 5,
    /// or when the player is still on node (0,0) in a regular Stage scene other than the bazaar.
    /// Either way, the current node is marked visited and the map is flagged for rebroadcast.
    /// </summary>
    private void Stage_onServerStageComplete(Stage obj)
    {
        Log.Info($"Stage completed, clearing {activeModifiers.Count} modifiers");
        foreach (var modifier in Enumerable.Reverse(activeModifiers))
        {
            if (modifier == null)
            {
                Log.Error("Some of the modifiers is null");
                continue;
            }

            modifier.OnEnd();
        }

        activeModifiers.Clear();
        modifiersSynced.Clear();

        Log.Info($"Scene order:{Stage.instance.sceneDef.stageOrder}");
        if (Stage.instance.sceneDef.stageOrder == 5
            || (currentNode.x == 0 && currentNode.y == 0 
                && Stage.instance.sceneDef.baseSceneName is not "bazaar" 
                && Stage.instance.sceneDef.sceneType is SceneType.Stage))
        {
            Log.Info("Trying to create new map");
            // If the teleporter is charged and heads to moon2, the existing map is kept and only
            // marked as moon-visited. Any other exit builds a fresh map from the run RNG and
            // resets currentNode to its start.
            if (TeleporterInteraction.instance &&
                TeleporterInteraction.instance.sceneExitController.destinationScene.baseSceneName != null &&
                (TeleporterInteraction.instance.sceneExitController.destinationScene.baseSceneName == "moon2" &&
                 TeleporterInteraction.instance.isCharged))
            {
                routeMap.isMoonVisited = true;
            }
            else
            {
                routeMap = new RouteMap(Run.instance.runRNG);
                Log.Info("Created new map");
                currentNode = routeMap.GetStartingNode();
                NetworkcurrentNodeSync = new Vector2(currentNode.x, currentNode.y);
                Log.Info($"Current:{currentNode.x},{currentNode.y} that has {currentNode.GetPaths().Count} paths");
                Log.Info($"Teleporter:{TeleporterInteraction.instance?.sceneExitController.useRunNextStageScene}");
            }
        }
        else
        {
            Log.Info("Not creating new map yet");
            Log.Info($"\t{currentNode.x}:{currentNode.y}");
            Log.Info($"\t{Stage.instance.sceneDef.stageOrder}");
        }

        currentNode.visited = true;
        routeMap.isDirty = true;
    }

    /// <summary>
    /// Copies the run's configuration values into the replicated fields, records the enabled
    /// artifacts, and rebuilds bannedModifiersRun from every ban list. It then calls
    /// CreateRunPools, which has to come last because the pools are built against the finished ban
    /// set.
    /// </summary>
    private void CreateRunConfiguration()
    {
        commonDefaultStack = RiskOfRoutes.RiskOfRoutes.commonDefaultStack.Value;
        uncommonDefaultStack = RiskOfRoutes.RiskOfRoutes.uncommonDefaultStack.Value;
        legendaryDefaultStack = RiskOfRoutes.RiskOfRoutes.legendaryDefaultStack.Value;
        bossDefaultStack = RiskOfRoutes.RiskOfRoutes.bossDefaultStack.Value;

        commonExtraRange = RiskOfRoutes.RiskOfRoutes.commonExtraRange.Value;
        uncommonExtraRange = RiskOfRoutes.RiskOfRoutes.uncommonExtraRange.Value;
        legendaryExtraRange = RiskOfRoutes.RiskOfRoutes.legendaryExtraRange.Value;
        bossExtraRange = RiskOfRoutes.RiskOfRoutes.bossExtraRange.Value;
        chanceForExtra = RiskOfRoutes.RiskOfRoutes.chanceForExtra.Value;

        runArtifactsApplied = GetArtifactsAppliedThisRun();
        
        // With the punishment setting off, punishmentTime becomes -1. That makes the time term in
        // GetNextStageModifiers zero or negative.
        if (RiskOfRoutes.RiskOfRoutes.negativeStackPunishment.Value)
            punishmentTime = RiskOfRoutes.RiskOfRoutes.punishmentTimeMinutes.Value;
        else
            punishmentTime = -1;
        
        purifyLunarItemModifier = RiskOfRoutes.RiskOfRoutes.lunarTurnToPearl.Value;
        doppelStackTime = RiskOfRoutes.RiskOfRoutes.doppelStackTime.Value;
        modifiersCanBeBanned = RiskOfRoutes.RiskOfRoutes.modifiersCanBeBanned.Value;

        bannedModifiersRun.Clear();
        var bannedPrinters = RiskOfRoutes.RiskOfRoutes.bannedPrinterItems;
        var bannedEnemyItems = RiskOfRoutes.RiskOfRoutes.bannedEnemyItems;
        var bannedLunars = RiskOfRoutes.RiskOfRoutes.bannedLunarDefs;
        var bannedArtifacts = RiskOfRoutes.RiskOfRoutes.bannedArtifactDefs;
        var bannedModifiers = RiskOfRoutes.RiskOfRoutes.bannedModifierDefs;
        foreach (var bannedEnemyItem in bannedEnemyItems)
        {
            bannedModifiersRun.Add(bannedEnemyItem + "_EnemyItem");
        }

        foreach (var bannedPrinter in bannedPrinters)
        {
            bannedModifiersRun.Add(bannedPrinter + "_Printer");
        }

        foreach (var bannedLunar in bannedLunars)
        {
            bannedModifiersRun.Add(bannedLunar + "_LunarItem");
        }

        foreach (var bannedArtifact in bannedArtifacts)
        {
            bannedModifiersRun.Add(bannedArtifact);
        }

        foreach (var bannedModifier in bannedModifiers)
        {
            bannedModifiersRun.Add(bannedModifier);
        }

        var moddedArtifactsInfo = RiskOfRoutes.RiskOfRoutes.moddedArtifactsInfo;
        var moddedLunarsInfo = RiskOfRoutes.RiskOfRoutes.moddedLunarsInfo;
        
        // Any artifact that has neither a tier entry in StageModifierCatalog.artifactTiers nor an
        // entry in the modded artifact info is banned by its cached name, so artifacts with no
        // known tier cannot be rolled.
        foreach (var art in ArtifactCatalog.artifactDefs)
        {
            if (StageModifierCatalog.artifactTiers.ContainsKey(art.cachedName))
                continue;
            
            if (!moddedArtifactsInfo.Any(defInfo => defInfo.name == art.cachedName))
                bannedModifiersRun.Add(art.cachedName);
        }
        
        // Lunar definitions are filtered the same way, using lunarItemTiers and the modded lunar
        // info, and are banned with the "_LunarItem" suffix.
        foreach (var lunar in StageModifierCatalog.lunarRegisteredDefs)
        {
            if (StageModifierCatalog.lunarItemTiers.ContainsKey(lunar.name))
                continue;
            
            if (!moddedLunarsInfo.Any(defInfo => defInfo.name == lunar.name))
                bannedModifiersRun.Add(lunar.name + "_LunarItem");
        }
        
        StageModifierCatalog.CreateRunPools();
    }

    /// <summary>
    /// Subscribed on every peer, unlike the server-only hooks in Awake. The handler does nothing on
    /// the server.
    /// </summary>
    private void OnEnable()
    {
        Stage.onStageStartGlobal += OnStageStartClient;
    }

    private void OnDisable()
    {
        Stage.onStageStartGlobal -= OnStageStartClient;
    }

    /// <summary>
    /// When a stage starts on a pure client, asks the server for the route map through the
    /// request_map console command. If there is no local network user yet, no request is sent.
    /// </summary>
    private void OnStageStartClient(Stage obj)
    {
        if (!NetworkServer.active)
        {
            Log.Info($"{nameof(OnStageStartClient)}: on client");
            var user = LocalUserManager.GetFirstLocalUser()?.currentNetworkUser;
            if (user == null)
                return;
            
            RoR2.Console.instance.SubmitCmd(user, "request_map",false);
        }
    }

    /// <summary>
    /// Runs on the server because of ExecuteOnServer. It only sets isDirty, so the map is actually
    /// sent, to every client, by the next server FixedUpdate rather than inside the command.
    /// </summary>
    [ConCommand(commandName = "request_map", flags = ConVarFlags.ExecuteOnServer, helpText = "request map sync for clients")]
    private static void CCRequestMap(ConCommandArgs args)
    {
        if (instance != null && instance.routeMap != null)
        {
            Log.Info($"{nameof(CCRequestMap)}: requested the map");
            instance.routeMap.isDirty = true;
        }
    }

    /// <summary>
    /// Server-only polling point that turns the isDirty flag into a single map broadcast. The flag
    /// is cleared after sending, so several requests within one tick produce one RPC.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        if (NetworkServer.active && routeMap != null && routeMap.isDirty)
        {
            UpdateRouteMap();
            routeMap.isDirty = false;
        }
    }

    /// <summary>
    /// Flattens routeMap.mapGrid into an array in column-major order and sends it to clients
    /// together with the map's size, the moon flag and stageEnterTime. The x loop includes width
    /// itself, so mapGrid's first dimension must be at least width + 1. For example, width 4 and
    /// height 3 give 15 entries, and node (2,1) sits at index 2*3+1 = 7.
    /// </summary>
    private void UpdateRouteMap()
    {
        Log.Info($"{nameof(UpdateRouteMap)}: Updating route map");
        int width = routeMap.width;
        int height = routeMap.height;

        RouteNodeSync[] flatMap = new RouteNodeSync[(width + 1) * height];

        for (int x = 0; x < width + 1; x++)
        {
            for (int y = 0; y < height; y++)
            {
                int index = x * height + y;
                if (routeMap.mapGrid[x, y] != null)
                    flatMap[index] = new RouteNodeSync(routeMap.mapGrid[x, y]);
                else
                    flatMap[index] = new RouteNodeSync(new RouteMap.RouteNode(-1, -1));
            }
        }

        mapWidth = width;
        mapHeight = height;

        isMoonVisited = routeMap.isMoonVisited;

        // The server keeps its own copy as well, so server-side readers see the same flat map the
        // clients get.
        routeNodesSynced = new List<RouteNodeSync>(flatMap);
        CallRpcReceiveFullMap(flatMap, width, height, routeMap.isMoonVisited, stageEnterTime);
    }

    /// <summary>
    /// Client side of the map sync. It replaces the flat map and the map size, copies the host's
    /// stageEnterTime so timers match the server, and bumps mapState.
    /// </summary>
    [ClientRpc]
    void RpcReceiveFullMap(RouteNodeSync[] map, int width, int height, bool moon, float hostStageEnterTime)
    {
        mapWidth = width;
        mapHeight = height;
        isMoonVisited = moon;
        routeNodesSynced = new List<RouteNodeSync>(map);
        mapState++;
        stageEnterTime = hostStageEnterTime;

        Debug.Log("RpcReceiveFullMap: Got map on client");
    }
    
    /// <summary>
    /// Applies a new curse value and makes each player-controlled body recalculate its stats so the
    /// change takes effect. Masters without a player controller are skipped. Writing back through
    /// NetworksyncedBaseCurse does not re-enter this method, because the setter's hook guard is
    /// already set while the hook runs.
    /// </summary>
    private void OnBaseCurseSyncedUpdate(float newValue)
    {
        NetworksyncedBaseCurse = newValue;
        
        foreach (var characterMaster in CharacterMaster.readOnlyInstancesList)
        {
            if (characterMaster.playerCharacterMasterController == null)
            {
                continue;
            }

            if (characterMaster && characterMaster.GetBody())
            {
                characterMaster.GetBody().RecalculateStats();
            }
        }
    }

    /// <summary>
    /// Collects the cached names of the artifacts enabled right now. It returns an empty list when
    /// none are enabled.
    /// </summary>
    public List<string> GetArtifactsAppliedThisRun()
    {
        List<string> artifactsApplied = new List<string>();
        foreach (var artifactDef in RunArtifactManager.enabledArtifactsEnumerable)
        {
            artifactsApplied.Add(artifactDef.cachedName);
            Log.Info("GetArtifactsAppliedThisRun: Added " + artifactDef.cachedName);
        }

        return artifactsApplied;
    }

    /// <summary>
    /// Rolls the modifiers for one route portal and stores them on its RoutePortalManager. The run
    /// and stage bans are merged into a local set that grows with every pick, along with each
    /// pick's conflict list, so a portal never gets the same modifier or conflicting ones twice.
    /// Forced rewards come first, then the positive and negative slots from GetModifierSlots, and
    /// then punishment stacks. If any selected name cannot be resolved by FindModifier at the end,
    /// the method returns without changing the portal's list.
    /// </summary>
    public void GetNextStageModifiers(GameObject portal)
    {
        var portalManager = portal.GetComponent<RoutePortalManager>();
        if (portalManager?.routeNode == null)
        {
            Log.Error($"{nameof(GetNextStageModifiers)}: Portal doesn't have routePortalManager or RouteNode, couldn't get modifiers.");
            return;
        }

        // For objective nodes the boss pool is only written to the log; it does not affect what
        // gets selected.
        if (portalManager.isObjectiveNode)
        {
            List<string> bossPool = StageModifierCatalog.GetPool(RoutePortalType.MoonTeleporter, false, false);
            Log.Info("Boss modifiers pool: ");
            foreach (var entry in bossPool)
            {
                Log.Info("\t" + entry);
            }
        }

        HashSet<string> banned = new HashSet<string>(bannedModifiersRun);
        banned.UnionWith(bannedModifiersStage);

        var selectedStageModifiers = new Dictionary<string, int>();
        ModifierSlotConfiguration config = GetModifierSlots(Run.instance.stageRng, portalManager.routeNode.portalType, banned);

        // Aurelionite is added when the destination is a colossus scene or when any player holds
        // the false son bless item. This forced reward checks only the run bans.
        if (RiskOfRoutes.Helpers.SceneHelper.IsSceneColossus((SceneIndex)portalManager.destinationSceneIndex, false) ||
            CheckPlayersHaveFalseSonHeart() > 0)
        {
            if (!bannedModifiersRun.Contains("Aurelionite"))
            {
                selectedStageModifiers.Add("Aurelionite", 1);
                Log.Info($"{nameof(GetNextStageModifiers)}: Added aurelionite modifier to colossus portal");
            }
            else
                Log.Warning("Not adding aurelionite reward to collosus portal because modifier is banned");
        }

        // The hardware destination always receives one of the two drone modifiers, chosen
        // uniformly and not checked against any ban set.
        if (portalManager.destinationSceneIndex == (int)SceneCatalog.FindSceneIndex("conduitcanyon"))
        {
            List<string> selectBoss = new List<string>() { "UpgradeDrones", "DroneBossRed" };
            selectedStageModifiers.Add(Run.instance.stageRng.NextElementUniform(selectBoss), 1);
            Log.Info($"{nameof(GetNextStageModifiers)}: Added rare drone modifier to hardware portal");
        }

        if (portalManager.routeNode.portalType == RoutePortalType.ChefType)
        {
            if (!bannedModifiersRun.Contains("WanderingChef"))
            {
                selectedStageModifiers.Add("WanderingChef", 1);
                Log.Info($"{nameof(GetNextStageModifiers)}: Added chef modifier to route portal");
            }
            else
                Log.Warning("Not adding wandering chef to chef portal because modifier is banned");
        }

        // The Mountain modifier has a 50% chance when a mountain shrine is active, and its stack
        // equals the teleporter's shrineBonusStacks.
        if (CheckMountainShrine())
        {
            if (Run.instance.stageRng.nextNormalizedFloat > 0.5f)
            {
                if (!bannedModifiersRun.Contains("Mountain"))
                    selectedStageModifiers.Add("Mountain", TeleporterInteraction.instance.shrineBonusStacks);
            }
        }

        // Repair has a 20% chance (the roll must be above 0.8) when players hold a qualifying
        // consumed item.
        if (CheckRepairAvailable())
        {
            if (Run.instance.stageRng.nextNormalizedFloat > 0.8f)
            {
                if(!bannedModifiersRun.Contains("Repair"))
                    selectedStageModifiers.Add("Repair", 1);
            }
        }

        // config.positive maps a tier to a number of slots. Each slot draws from the portal type's
        // positive pool at that tier, and CalculateStack turns any mismatch between the slot tier
        // and the pick's tier into extra stacks.
        foreach (var pair in config.positive)
        {
            for (int i = 0; i < pair.Value; i++)
            {
                List<string> pool = StageModifierCatalog.GetPool(portalManager.routeNode.portalType, false, false);
                
                var modifier = StageModifierCatalog.SelectModifier(banned, portalManager.routeNode.portalType, pair.Key, pool);
                if (modifier == null)
                    continue;
                
                var stack = CalculateStack(modifier, pair.Key);
                
                // A printer modifier is never added under its own name. It expands into `stack`
                // distinct items from its category pool, each added with stack 1. For example, a
                // Tier1 printer drawn for a Tier3 slot gets stack 3 and adds up to three different
                // items.
                if (modifier.name == "DamagePrinterModifier" || 
                    modifier.name == "HealingPrinterModifier" || 
                    modifier.name == "UtilityPrinterModifier" ||
                    modifier.name == "FoodRelatedPrinterModifier")
                {
                    Log.Info($"{nameof(GetNextStageModifiers)}: got printer modifier");
                    // Damage items are the default pool, and the chain below overrides it by
                    // printer category.
                    List<string> itemPool = StageModifierCatalog.damageItems;
                        
                    if(modifier.name == "DamagePrinterModifier"){
                        itemPool = StageModifierCatalog.damageItems;
                    }else if(modifier.name == "HealingPrinterModifier"){
                        itemPool = StageModifierCatalog.healingItems;
                    }else if(modifier.name == "UtilityPrinterModifier"){
                        itemPool = StageModifierCatalog.utilityItems;
                    }else if(modifier.name == "FoodRelatedPrinterModifier"){
                        itemPool = StageModifierCatalog.foodRelatedItems;
                    }
                        
                    // we need to get stack for each item individually, since number of items is defined by the stack
                    for (int j = 0; j < stack; j++)
                    {
                        var item = StageModifierCatalog.SelectModifier(banned, portalManager.routeNode.portalType, ModifierTier.Tier1, itemPool);
                        if (item == null)
                        {
                            Log.Error($"{nameof(GetNextStageModifiers)}: got null printer modifier from item pool");
                            // An exhausted item pool ends the expansion early, so a printer can
                            // yield fewer items than its stack.
                            break;
                        }
                        banned.Add(item.name);
                        if (item.conflictList != null)
                        {
                            foreach (var conflict in item.conflictList)
                                banned.Add(conflict);
                        }

                        if (selectedStageModifiers.ContainsKey(item.name))
                            continue;

                        selectedStageModifiers.Add(item.name, 1);
                    }
                }
                else
                {
                    // An ordinary positive pick is banned along with its conflicts. If the name is
                    // already selected, for example by a forced reward, its stack grows instead of
                    // a second entry being added.
                    banned.Add(modifier.name);
                    if (modifier.conflictList != null)
                    {
                        foreach (var conflict in modifier.conflictList)
                            banned.Add(conflict);
                    }

                    if (selectedStageModifiers.ContainsKey(modifier.name))
                        selectedStageModifiers[modifier.name] += stack;
                    else
                        selectedStageModifiers.Add(modifier.name, stack);
                }
            }
        }

        // Holds the negative modifiers that were first added in this loop. Only these can receive
        // punishment stacks later.
        List<ModifierDef> newModifiersOnly = new List<ModifierDef>();
        foreach (var pair in config.negative)
        {
            for (int i = 0; i < pair.Value; i++)
            {
                List<string> pool = StageModifierCatalog.GetPool(portalManager.routeNode.portalType, true, false);
                var modifier = StageModifierCatalog.SelectModifier(banned, portalManager.routeNode.portalType, pair.Key, pool);
                if (modifier == null)
                    continue;

                var stack = CalculateStack(modifier, pair.Key);

                // EnemyItemModifier is a placeholder. It is swapped for one specific enemy item
                // drawn at the same tier from the enemy-item pool, while keeping the stack
                // computed from the placeholder's tier.
                if (modifier.name == "EnemyItemModifier")
                {

                    Log.Info($"Enemy item stack: {stack}");
                    List<string> itemPool = StageModifierCatalog.GetPool(portalManager.routeNode.portalType, true, true);
                    modifier = StageModifierCatalog.SelectModifier(banned, portalManager.routeNode.portalType, pair.Key, itemPool);
                    if (modifier == null)
                    {
                        Log.Error($"{nameof(GetNextStageModifiers)}: Item is null");
                        continue;
                    }

                    Log.Info("Selected " + modifier.name + " as enemy item modifier");
                }

                banned.Add(modifier.name);
                if (modifier.conflictList != null)
                {
                    foreach (var conflict in modifier.conflictList)
                        banned.Add(conflict);
                }

                if (selectedStageModifiers.ContainsKey(modifier.name))
                    selectedStageModifiers[modifier.name] += stack;
                else
                {
                    selectedStageModifiers.Add(modifier.name, stack);
                    newModifiersOnly.Add(modifier);
                }
            }
        }

        // Counts the whole punishment intervals spent on this stage, plus the stacks from
        // punishCommandStack. For example, punishmentTime 10 and 1500 seconds since entering give
        // 1500 / 600 = 2.5, which truncates to 2 stacks.
        int curseAdd = (int)((Run.instance.GetRunStopwatch() - stageEnterTime) / (punishmentTime * 60f));
        curseAdd += punishCommandStack;

        if (curseAdd > 0)
            Log.Info($"{nameof(GetNextStageModifiers)}: Adding {curseAdd} punishment stacks");

        // Deferred LINQ query; it is enumerated again each time Count or ToArray is called below.
        var stackableNegatives = newModifiersOnly.Where(s => s.isStackable);
        if (curseAdd > 0)
        {
            // With no stackable negative to receive the punishment, new negatives are added until
            // the curse budget is spent or nothing more can be picked.
            if (stackableNegatives.Count() == 0)
            {
                Log.Warning($"{nameof(GetNextStageModifiers)}: There are no stackable negative modifiers to apply punish, adding new");
                List<string> pool = StageModifierCatalog.GetPool(portalManager.routeNode.portalType, true, false);
                
                while (curseAdd > 0)
                {
                    // Each new modifier costs its tier in curse points, capped at 3. The roll is
                    // cast straight to ModifierTier, so this depends on the enum's numeric values.
                    // If nothing is available at the rolled tier, lower tiers are tried down to 1.
                    // For example, with curseAdd 4 the roll falls in 1..3.
                    var clampedCurse = Mathf.Min(curseAdd, 3);

                    var tempRoll = Run.instance.stageRng.RangeInt(1, clampedCurse + 1);
                    ModifierTier roll = (ModifierTier)tempRoll;

                    ModifierDef modifier =
                        StageModifierCatalog.SelectModifier(banned, portalManager.routeNode.portalType, roll, pool);
                    while(modifier == null && tempRoll > 1)
                    {
                        tempRoll--;
                        roll = (ModifierTier)tempRoll;
                        modifier = StageModifierCatalog.SelectModifier(banned, portalManager.routeNode.portalType, roll,
                            pool);
                    }

                    if (modifier?.name == "EnemyItemModifier")
                        modifier = StageModifierCatalog.SelectModifier(banned, portalManager.routeNode.portalType, roll, StageModifierCatalog.GetPool(portalManager.routeNode.portalType, true, true));

                    if (modifier == null)
                    {
                        Log.Warning($"{nameof(GetNextStageModifiers)}: Couldnt add new negative modifiers");
                        break;
                    }

                    banned.Add(modifier.name);
                    if (modifier.conflictList != null)
                    {
                        foreach (var conflict in modifier.conflictList)
                            banned.Add(conflict);
                    }

                    // After the cost is paid, a stackable pick may soak up a random 0..remaining
                    // extra stacks. For example, curseAdd 4 and a roll of 2 leave 2, and an extra
                    // roll of 1 adds the modifier with stack 2 and leaves 1 for the next
                    // iteration.
                    curseAdd -= tempRoll;

                    int extraStack = 0;
                    if (curseAdd > 0 && modifier.isStackable)
                    {
                        extraStack = Run.instance.stageRng.RangeInt(0, curseAdd + 1);
                        curseAdd -= extraStack;
                    }

                    selectedStageModifiers.Add(modifier.name, 1 + extraStack);
                    Log.Info($"{nameof(GetNextStageModifiers)}: Punish added new modifier {modifier.name} with stack {1 + extraStack}");
                }
            }
            else
            {
                // Otherwise each punishment point adds one stack to a uniformly chosen stackable
                // negative from this roll, so repeats can pile onto the same modifier.
                for (int i = 0; i < curseAdd; i++)
                {
                    var modifier = Run.instance.stageRng.NextElementUniform(stackableNegatives.ToArray());
                    if (selectedStageModifiers.ContainsKey(modifier.name))
                    {
                        selectedStageModifiers[modifier.name]++;
                        Log.Info($"{nameof(GetNextStageModifiers)}: Added 1 additional stack to " + modifier.name);
                    }
                }
            }
        }

        // Resolves each selected name to its definition so the isArtifact flag can be encoded with
        // the name.
        List<ModifierSync> modifierSyncs = new List<ModifierSync>();

        foreach (var pair in selectedStageModifiers)
        {
            var def = StageModifierCatalog.FindModifier(pair.Key);
            if (def == null)
                return;

            modifierSyncs.Add(new ModifierSync(def, pair.Value));
        }

        // The portal's previous list is replaced. GetModifiersFromRandomPortal splits these
        // strings on '=' and reads the name and stack, so a name must not contain '='.
        portalManager.stageModifiers.Clear();
        foreach (var modifier in modifierSyncs)
        {
            portalManager.stageModifiers.Add($"{modifier.name}={modifier.stack}={modifier.isArtifact}");
        }
    }

    /// <summary>
    /// Converts a tier gap into a stack count, so a cheaper modifier filling a higher slot is
    /// scaled up. Tier1 in a Tier2 slot or Tier2 in a Tier3 slot gives 2, Tier1 in a Tier3 slot
    /// gives 3, and every other pairing, including a pick above the slot tier, gives 1.
    /// </summary>
    private int CalculateStack(ModifierDef def, ModifierTier targetTier)
    {
        var tempTier = def.tier;
        if (tempTier == targetTier)
        {
            return 1;
        }
        else if ((tempTier == ModifierTier.Tier1 && targetTier == ModifierTier.Tier2)
                 || (tempTier == ModifierTier.Tier2 && targetTier == ModifierTier.Tier3))
        {
            return 2;
        }
        else if (tempTier == ModifierTier.Tier1 && targetTier == ModifierTier.Tier3)
        {
            return 3;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Chooses how many positive and negative slots of each tier a portal gets. Non-Rare portals
    /// have three configurations of weight 1 and two Tier3 configurations of weight 0.5, so Tier3
    /// comes up 1/4 of the time. Rare portals only have the two Tier3 configurations, at 50% each.
    /// Every call builds fresh dictionaries, so the fallback can change the result without
    /// affecting later calls.
    /// </summary>
    public ModifierSlotConfiguration GetModifierSlots(Xoroshiro128Plus rng, RoutePortalType type, HashSet<string> banned)
    {
        WeightedSelection<ModifierSlotConfiguration> weightedSelection = new WeightedSelection<ModifierSlotConfiguration>(8);

        if (type != RoutePortalType.Rare)
        {
            weightedSelection.AddChoice(new ModifierSlotConfiguration()
            {
                positive = new Dictionary<ModifierTier, int>()
                {
                    { ModifierTier.Tier1, 2 }
                },
                negative = new Dictionary<ModifierTier, int>()
                {
                    { ModifierTier.Tier1, 1 }
                }
            }, 1f);
            weightedSelection.AddChoice(new ModifierSlotConfiguration()
            {
                positive = new Dictionary<ModifierTier, int>()
                {
                    { ModifierTier.Tier1, 2 }
                },
                negative = new Dictionary<ModifierTier, int>()
                {
                    { ModifierTier.Tier2, 1 }
                }
            }, 1f);
            weightedSelection.AddChoice(new ModifierSlotConfiguration()
            {
                positive = new Dictionary<ModifierTier, int>()
                {
                    { ModifierTier.Tier2, 1 }
                },
                negative = new Dictionary<ModifierTier, int>()
                {
                    { ModifierTier.Tier1, 2 }
                }
            }, 1f);
        }

        weightedSelection.AddChoice(new ModifierSlotConfiguration()
        {
            positive = new Dictionary<ModifierTier, int>()
            {
                { ModifierTier.Tier3, 1 }
            },
            negative = new Dictionary<ModifierTier, int>()
            {
                { ModifierTier.Tier3, 1 }
            }
        }, 0.5f);
        weightedSelection.AddChoice(new ModifierSlotConfiguration()
        {
            positive = new Dictionary<ModifierTier, int>()
            {
                { ModifierTier.Tier3, 1 }
            },
            negative = new Dictionary<ModifierTier, int>()
            {
                { ModifierTier.Tier2, 1 },
                { ModifierTier.Tier1, 1 },
            }
        }, 0.5f);

        // If no unbanned Tier3 positive exists for this portal type, the Tier3 slot is swapped for
        // Tier2. Both Tier3 configurations have only the Tier3 positive, so in practice the result
        // is two Tier2 positive slots.
        var config = weightedSelection.Evaluate(rng.nextNormalizedFloat);

        // Fallback logic: check if there's any valid Tier3 modifier available
        if (config.positive.ContainsKey(ModifierTier.Tier3))
        {
            var pool = StageModifierCatalog.GetPool(type, false, false);
            bool hasTier3 = StageModifierCatalog.SelectModifier(banned, type, ModifierTier.Tier3, pool) != null;
        
            if (!hasTier3)
            {
                Log.Warning($"{nameof(GetModifierSlots)}: Couldnt get Tier3 modifier for node type {type}, using Tier2");
                config.positive.Remove(ModifierTier.Tier3);
            
                if (config.positive.ContainsKey(ModifierTier.Tier2))
                    config.positive[ModifierTier.Tier2]++;
                else
                    config.positive.Add(ModifierTier.Tier2, 2);
            }
        }

        return config;
    }

    /// <summary>
    /// Works on clients as well, because it reads the replicated modifiersSynced list rather than
    /// the server-only activeModifiers.
    /// </summary>
    public bool IsModifierActive(string name)
    {
        foreach (var modifier in modifiersSynced)
        {
            if (modifier.name == name)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Registers a spawned portal so it can later be picked for route and modifier transfer. Null
    /// portals and portals without a RoutePortalManager are logged and not added.
    /// </summary>
    public void AddRoutePortalInstance(GameObject portal)
    {
        if (portal == null)
        {
            Log.Error($"{nameof(AddRoutePortalInstance)}: Route portal is null, cant add instance");
            return;
        }

        RoutePortalManager routePortalManager = portal.GetComponent<RoutePortalManager>();
        if (routePortalManager == null)
        {
            Log.Error($"{nameof(AddRoutePortalInstance)}: Route portal manager is null, cant add instance");
            return;
        }
                
        activePortalInstances.Add(portal);
    }

    /// <summary>
    /// Despite its name, this picks the portal whose routeNode is the current node, so
    /// GetRouteNodeFromRandomPortal, or some other step that sets currentNode, has to run first. It
    /// copies that portal's encoded modifiers into reservedModifiers for the next pre-populate and
    /// disables interaction on every registered portal.
    /// </summary>
    public void GetModifiersFromRandomPortal()
    {
        if (activePortalInstances == null || activePortalInstances.Count == 0)
        {
            Log.Warning($"{nameof(GetModifiersFromRandomPortal)}: There are no portal instances to get modifiers from");
            return;
        }

        GameObject portal = activePortalInstances.Find(p => p.GetComponent<RoutePortalManager>().routeNode == currentNode);
        RoutePortalManager routePortalManager = portal.GetComponent<RoutePortalManager>();

        if (routePortalManager == null)
        {
            Log.Warning($"{nameof(GetModifiersFromRandomPortal)}: Route portal manager is null, cant get modifiers");
            return;
        }

        reservedModifiers.Clear();
        foreach (var modifier in routePortalManager.stageModifiers)
        {
            string[] parts = modifier.Split('=');
            instance.reservedModifiers.Add(new ModifierSync()
            {
                name = parts[0],
                stack = int.Parse(parts[1])
            });
        }

        foreach (var portalInstance in activePortalInstances)
        {
            var genericInteraction = portalInstance.GetComponent<GenericInteraction>();
            if (genericInteraction != null)
            {
                genericInteraction.enabled = false;
            }
        }
    }

    /// <summary>
    /// Picks one of the registered portals uniformly with the stage RNG, moves currentNode and its
    /// replicated coordinates to that portal's node, and disables interaction on all portals so no
    /// other route can be taken.
    /// </summary>
    public void GetRouteNodeFromRandomPortal()
    {
        if (activePortalInstances == null || activePortalInstances.Count == 0)
        {
            Log.Warning($"{nameof(GetRouteNodeFromRandomPortal)}: There are no portal active instances to get routeNode from");
            return;
        }
        
        Log.Info($"{nameof(GetRouteNodeFromRandomPortal)}: Trying to get routeNode from {activePortalInstances.Count} portal instances");

        GameObject portal = Run.instance.stageRng.NextElementUniform(activePortalInstances);
        RoutePortalManager routePortalManager = portal.GetComponent<RoutePortalManager>();

        if (routePortalManager == null)
        {
            Log.Warning($"{nameof(GetRouteNodeFromRandomPortal)}: Selected portal instance missing RoutePortalManager");
            return;
        }

        currentNode = routePortalManager.routeNode;
        NetworkcurrentNodeSync = new Vector2(currentNode.x, currentNode.y);
        
        foreach (var portalInstance in activePortalInstances)
        {
            var genericInteraction = portalInstance.GetComponent<GenericInteraction>();
            if (genericInteraction != null)
            {
                genericInteraction.enabled = false;
            }
        }
    }

    /// <summary>
    /// Sums the stacks of Tier3 items held by player-controlled masters. It returns true as soon as
    /// the total is positive, and only logs the count.
    /// </summary>
    [Server]
    public bool CheckPlayersRedItem()
    {
        int redItemFound = 0;
        foreach (var characterMaster in CharacterMaster.readOnlyInstancesList)
        {
            if (characterMaster.playerCharacterMasterController == null)
            {
                continue;
            }

            foreach (var itemIndex in characterMaster.inventory.itemAcquisitionOrder)
            {
                ItemDef itemDef = ItemCatalog.GetItemDef(itemIndex);

                if (itemDef != null)
                {
                    if (itemDef.tier == ItemTier.Tier3)
                    {
                        redItemFound += characterMaster.inventory.GetItemCount(itemIndex);
                        Log.Info($"{nameof(CheckPlayersRedItem)}: Found red item:{itemDef}");
                    }
                }
            }
        }

        Log.Info($"{nameof(CheckPlayersRedItem)}: Players have {redItemFound} red items right now");
        return redItemFound > 0;
    }

    /// <summary>
    /// Same scan as the red-item check but for Boss-tier items, with masters that have no inventory
    /// skipped.
    /// </summary>
    [Server]
    public bool CheckPlayersYellowItem()
    {
        int yellowItemFound = 0;
        foreach (var characterMaster in CharacterMaster.readOnlyInstancesList)
        {
            if (characterMaster.playerCharacterMasterController == null)
            {
                continue;
            }

            if (!characterMaster.inventory)
            {
                continue;
            }

            foreach (var itemIndex in characterMaster.inventory.itemAcquisitionOrder)
            {
                ItemDef itemDef = ItemCatalog.GetItemDef(itemIndex);

                if (itemDef != null)
                {
                    if (itemDef.tier == ItemTier.Boss)
                    {
                        yellowItemFound += characterMaster.inventory.GetItemCount(itemIndex);
                        Log.Info($"{nameof(CheckPlayersYellowItem)}: Found yellow item:{itemDef}");
                    }
                }
            }
        }

        Log.Info($"{nameof(CheckPlayersYellowItem)}: Players have {yellowItemFound} yellow items right now");
        return yellowItemFound > 0;
    }

    /// <summary>
    /// Counts distinct consumed item types per player, not their stack counts, leaving out three
    /// consumed items from the check. Repair is only offered when at least one remains.
    /// </summary>
    [Server]
    public bool CheckRepairAvailable()
    {
        int consumedFound = 0;
        foreach (var characterMaster in CharacterMaster.readOnlyInstancesList)
        {
            if (characterMaster.playerCharacterMasterController == null)
            {
                continue;
            }

            if (!characterMaster.inventory)
            {
                continue;
            }

            foreach (var itemIndex in characterMaster.inventory.itemAcquisitionOrder)
            {
                ItemDef itemDef = ItemCatalog.GetItemDef(itemIndex);

                if (itemDef != null)
                {
                    if (itemDef.isConsumed && itemDef != DLC1Content.Items.RegeneratingScrapConsumed &&
                        itemDef != DLC2Content.Items.LowerPricedChestsConsumed &&
                        itemDef != DLC2Content.Items.TeleportOnLowHealthConsumed)
                    {
                        consumedFound++;
                    }
                }
            }
        }
        
        Log.Info($"Players have {consumedFound} consumed items right now");

        return consumedFound > 0;
    }

    /// <summary>
    /// True only while a teleporter exists and has at least one mountain shrine bonus stack.
    /// </summary>
    [Server]
    public bool CheckMountainShrine()
    {
        if (TeleporterInteraction.instance)
        {
            return TeleporterInteraction.instance.shrineBonusStacks > 0;
        }

        return false;
    }

    /// <summary>
    /// Offers the TeamDeath artifact only in multiplayer runs where it is not already enabled.
    /// </summary>
    [Server]
    public bool CheckArtifactOfDeathAvailable()
    {
        return Run.instance.participatingPlayerCount > 1 && !runArtifactsApplied.Contains("TeamDeath");
    }
    
    [Server]
    public bool CheckArtifactAvailable(string name)
    {
        return !runArtifactsApplied.Contains(name);
    }

    /// <summary>
    /// Sums the stacks of a fixed list of healing and food items across all players and returns the
    /// total rather than a flag.
    /// </summary>
    [Server]
    public int CheckPlayersHaveFoodItems()
    {
        List<ItemDef> items = new List<ItemDef>()
        {
            RoR2Content.Items.FlatHealth,
            RoR2Content.Items.Mushroom,
            RoR2Content.Items.Infusion,
            RoR2Content.Items.HealWhileSafe,
            DLC1Content.Items.MushroomVoid,
                
        };

        int itemFound = 0;
        foreach (var characterMaster in CharacterMaster.readOnlyInstancesList)
        {
            if (characterMaster.playerCharacterMasterController == null)
            {
                continue;
            }

            if (!characterMaster.inventory)
            {
                continue;
            }

            foreach (var itemIndex in characterMaster.inventory.itemAcquisitionOrder)
            {
                ItemDef itemDef = ItemCatalog.GetItemDef(itemIndex);

                if (itemDef != null)
                {
                    if(items.Contains(itemDef))
                    {
                        itemFound += characterMaster.inventory.GetItemCount(itemDef);
                    }

                }
            }
        }

        Log.Info($"Players have {itemFound} food related items right now");
        return itemFound;
    }

    /// <summary>
    /// Sums the false son bless stacks across players, matching by item index. A positive result
    /// forces the Aurelionite reward in GetNextStageModifiers.
    /// </summary>
    public int CheckPlayersHaveFalseSonHeart()
    {
        int itemFound = 0;
        foreach (var characterMaster in CharacterMaster.readOnlyInstancesList)
        {
            if (characterMaster.playerCharacterMasterController == null)
            {
                continue;
            }

            if (!characterMaster.inventory)
            {
                continue;
            }

            foreach (var itemIndex in characterMaster.inventory.itemAcquisitionOrder)
            {
                ItemDef itemDef = ItemCatalog.GetItemDef(itemIndex);

                if (itemDef != null)
                {
                    if (itemDef.itemIndex == ModItemsManager.falseSonBless.itemIndex)
                    {
                        itemFound += characterMaster.inventory.GetItemCount(itemDef);
                    }
                }
            }
        }

        Log.Info($"Players have {itemFound} false son bless right now");
        return itemFound;
    }

    /// <summary>
    /// Returns the nodes reachable from the current node, or null before any node is set.
    /// </summary>
    public List<RouteMap.RouteNode> GetAvailableNodes()
    {
        if (currentNode != null)
            return currentNode.GetPaths();

        Log.Error($"{nameof(GetAvailableNodes)}: Current node is null");
        return null;
    }

    /// <summary>
    /// Networked setter for currentNodeSync. SetSyncVar raises dirty bit 16, which OnSerialize uses
    /// for this field.
    /// </summary>
    public Vector2 NetworkcurrentNodeSync
    {
        get
        {
            return this.currentNodeSync;
        }
        set
        {
            base.SetSyncVar<Vector2>(value, ref this.currentNodeSync, 16U);
        }
    }

    public float NetworksyncedBaseCurse
    {
        get
        {
            return this.syncedBaseCurse;
        }
        // On a host, the hook runs locally before the value is stored, because the host does not
        // deserialize its own updates. syncVarHookGuard stops the hook's own write-back from
        // calling it again. Dirty bit 32 matches OnSerialize.
        set
        {
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                this.OnBaseCurseSyncedUpdate(value);
                base.syncVarHookGuard = false;
            }
            base.SetSyncVar<float>(value, ref this.syncedBaseCurse, 32U);
        }
    }

    public int NetworkcursePerStack
    {
        get
        {
            return this.cursePerStack;
        }
        // Raises dirty bit 64, the bit OnSerialize uses for cursePerStack.
        set
        {
            base.SetSyncVar<int>(value, ref this.cursePerStack, 64U);
        }
    }

    /// <summary>
    /// Network ids for the synced list and the map RPC, assigned in the static constructor. Awake
    /// passes the list id to InitializeBehaviour, and the RPC id is written into every map message.
    /// </summary>
    private static int kListmodifiersSynced;
    private static int kRpcRpcReceiveFullMap;

    /// <summary>
    /// Routes incoming list-change messages to modifiersSynced on clients, and refuses them when no
    /// client is active.
    /// </summary>
    protected static void InvokeSyncListmodifiersSynced(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("SyncList modifiersSynced called on server.");
            return;
        }
        ((StageModifierDirector)obj).modifiersSynced.HandleMsg(reader);
    }

    /// <summary>
    /// Reads the RPC arguments in exactly the order CallRpcReceiveFullMap writes them. C# evaluates
    /// arguments left to right, so the reads inside the call happen in sequence.
    /// </summary>
    protected static void InvokeRpcRpcReceiveFullMap(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcReceiveFullMap called on server.");
            return;
        }
        SyncListRouteNode map = new SyncListRouteNode();
        SyncListRouteNode.ReadReference(reader, map);
        ((StageModifierDirector)obj).RpcReceiveFullMap(map.ToArray(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean(), reader.ReadSingle());
    }

    /// <summary>
    /// Builds the map RPC by hand on the server. It writes two header shorts, the RPC id and this
    /// object's netId, then the map as a SyncListRouteNode followed by the width, height, moon flag
    /// and stage time, and sends it on channel 0. Any change to the argument order must be mirrored
    /// in InvokeRpcRpcReceiveFullMap.
    /// </summary>
    public void CallRpcReceiveFullMap(RouteNodeSync[] map, int width, int height, bool moon, float hostStageEnterTime)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcReceiveFullMap called on client.");
            return;
        }
        NetworkWriter writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)2);
        writer.WritePackedUInt32((uint)kRpcRpcReceiveFullMap);
        writer.Write(base.GetComponent<NetworkIdentity>().netId);
        SyncListRouteNode items = new SyncListRouteNode();
        foreach (RouteNodeSync node in map)
            items.Add(node);
        SyncListRouteNode.WriteInstance(writer, items);
        writer.WritePackedUInt32((uint)width);
        writer.WritePackedUInt32((uint)height);
        writer.Write(moon);
        writer.Write(hostStageEnterTime);
        this.SendRPCInternal(writer, 0, "RpcReceiveFullMap");
    }

    /// <summary>
    /// Registers the list and RPC handlers with the networking layer under the ids above. Both
    /// peers must register identical ids for messages to be dispatched.
    /// </summary>
    static StageModifierDirector()
    {
        StageModifierDirector.kListmodifiersSynced = 1730990879;
        NetworkBehaviour.RegisterSyncListDelegate(typeof(StageModifierDirector), StageModifierDirector.kListmodifiersSynced, new NetworkBehaviour.CmdDelegate(StageModifierDirector.InvokeSyncListmodifiersSynced));
        StageModifierDirector.kRpcRpcReceiveFullMap = -468066856;
        NetworkBehaviour.RegisterRpcDelegate(typeof(StageModifierDirector), StageModifierDirector.kRpcRpcReceiveFullMap, new NetworkBehaviour.CmdDelegate(StageModifierDirector.InvokeRpcRpcReceiveFullMap));
        NetworkCRC.RegisterBehaviour("StageModifierDirector", 0);
    }

    // All members when initial, otherwise the dirty bits then the dirty members (one bit each, in declaration order).
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // A full send uses all bits and writes no mask. A delta send writes syncVarDirtyBits
        // first, so the reader knows which fields follow. Bits 1 to 524288 map, in order, to
        // modifiersSynced, the map fields, the curse fields and the configuration fields, and must
        // stay aligned with OnDeserialize and with the bits used by the setters.
        uint dirty = forceAll ? uint.MaxValue : base.syncVarDirtyBits;
        if (!forceAll)
            writer.WritePackedUInt32(dirty);
        if ((dirty & 1U) != 0U) SyncListModifier.WriteInstance(writer, this.modifiersSynced);
        if ((dirty & 2U) != 0U) writer.WritePackedUInt32((uint)this.mapWidth);
        if ((dirty & 4U) != 0U) writer.WritePackedUInt32((uint)this.mapHeight);
        if ((dirty & 8U) != 0U) writer.Write(this.isMoonVisited);
        if ((dirty & 16U) != 0U) writer.Write(this.currentNodeSync);
        if ((dirty & 32U) != 0U) writer.Write(this.syncedBaseCurse);
        if ((dirty & 64U) != 0U) writer.WritePackedUInt32((uint)this.cursePerStack);
        if ((dirty & 128U) != 0U) writer.Write(this.punishmentTime);
        if ((dirty & 256U) != 0U) writer.Write(this.purifyLunarItemModifier);
        if ((dirty & 512U) != 0U) writer.WritePackedUInt32((uint)this.doppelStackTime);
        if ((dirty & 1024U) != 0U) writer.Write(this.modifiersCanBeBanned);
        if ((dirty & 2048U) != 0U) writer.WritePackedUInt32((uint)this.commonDefaultStack);
        if ((dirty & 4096U) != 0U) writer.WritePackedUInt32((uint)this.uncommonDefaultStack);
        if ((dirty & 8192U) != 0U) writer.WritePackedUInt32((uint)this.legendaryDefaultStack);
        if ((dirty & 16384U) != 0U) writer.WritePackedUInt32((uint)this.bossDefaultStack);
        if ((dirty & 32768U) != 0U) writer.WritePackedUInt32((uint)this.commonExtraRange);
        if ((dirty & 65536U) != 0U) writer.WritePackedUInt32((uint)this.uncommonExtraRange);
        if ((dirty & 131072U) != 0U) writer.WritePackedUInt32((uint)this.legendaryExtraRange);
        if ((dirty & 262144U) != 0U) writer.WritePackedUInt32((uint)this.bossExtraRange);
        if ((dirty & 524288U) != 0U) writer.WritePackedUInt32((uint)this.chanceForExtra);
        // Reports whether anything was written, so an update with no dirty fields can be skipped.
        return dirty != 0U;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // On the initial state, -1 sets every bit so all fields are read. Otherwise the packed
        // mask written by OnSerialize selects the fields.
        int num = initialState ? -1 : (int)reader.ReadPackedUInt32();
        if ((num & 1) != 0) SyncListModifier.ReadReference(reader, this.modifiersSynced);
        if ((num & 2) != 0) this.mapWidth = (int)reader.ReadPackedUInt32();
        if ((num & 4) != 0) this.mapHeight = (int)reader.ReadPackedUInt32();
        if ((num & 8) != 0) this.isMoonVisited = reader.ReadBoolean();
        if ((num & 16) != 0) this.currentNodeSync = reader.ReadVector2();
        // Later curse updates go through the hook so that player stats are recalculated, while the
        // initial state just stores the value.
        if ((num & 32) != 0)
        {
            if (initialState)
                this.syncedBaseCurse = reader.ReadSingle();
            else
                this.OnBaseCurseSyncedUpdate(reader.ReadSingle());
        }
        if ((num & 64) != 0) this.cursePerStack = (int)reader.ReadPackedUInt32();
        if ((num & 128) != 0) this.punishmentTime = reader.ReadSingle();
        if ((num & 256) != 0) this.purifyLunarItemModifier = reader.ReadBoolean();
        if ((num & 512) != 0) this.doppelStackTime = (int)reader.ReadPackedUInt32();
        if ((num & 1024) != 0) this.modifiersCanBeBanned = reader.ReadBoolean();
        if ((num & 2048) != 0) this.commonDefaultStack = (int)reader.ReadPackedUInt32();
        if ((num & 4096) != 0) this.uncommonDefaultStack = (int)reader.ReadPackedUInt32();
        if ((num & 8192) != 0) this.legendaryDefaultStack = (int)reader.ReadPackedUInt32();
        if ((num & 16384) != 0) this.bossDefaultStack = (int)reader.ReadPackedUInt32();
        if ((num & 32768) != 0) this.commonExtraRange = (int)reader.ReadPackedUInt32();
        if ((num & 65536) != 0) this.uncommonExtraRange = (int)reader.ReadPackedUInt32();
        if ((num & 131072) != 0) this.legendaryExtraRange = (int)reader.ReadPackedUInt32();
        if ((num & 262144) != 0) this.bossExtraRange = (int)reader.ReadPackedUInt32();
        if ((num & 524288) != 0) this.chanceForExtra = (int)reader.ReadPackedUInt32();
    }
}
