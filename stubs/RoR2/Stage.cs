// Stand-in for Risk of Rain 2: stages (begin/complete events in the game's order), scene exits, the teleporter and its charge, bazaar, arena and seer stations.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class Stage : NetworkBehaviour
    {
        public static Stage instance { get; private set; }
        public static event Action<Stage> onStageStartGlobal, onServerStageBegin, onServerStageComplete;
        public SceneDef sceneDef;
        public bool completed;

        // Host: loads the scene, builds its content (scene data, directors) and populates it, then spawns the players' bodies and raises the stage events.
        public static Stage Begin(SceneDef scene)
        {
            if (instance && !instance.completed) instance.Complete();
            EngineLoop.LoadScene(scene.cachedName);
            var run = Run.instance;
            var go = new GameObject("Stage", typeof(NetworkIdentity));
            var stage = go.AddComponent<Stage>();
            instance = stage;
            stage.sceneDef = scene;
            if (run)
            {
                run.stageRng = new Xoroshiro128Plus(run.stageRngGenerator.nextUlong);
                run.PickNextStageSceneFromCurrentSceneDestinations();
            }
            NetworkServer.Spawn(go);
            var layout = scene.sceneType == SceneType.Intermission ? Addressables.LoadAssetAsync<GameObject>("Scenes/" + scene.cachedName).WaitForCompletion() : null;
            if (layout)
            {
                var root = Instantiate(layout);
                foreach (var id in root.GetComponentsInChildren<NetworkIdentity>(true)) if (id) NetworkServer.Spawn(id.gameObject);
            }
            var director = new GameObject("Director", typeof(NetworkIdentity), typeof(DirectorCore), typeof(ClassicStageInfo), typeof(SceneDirector), typeof(CombatDirector), typeof(CombatDirector));
            NetworkServer.Spawn(director);
            director.GetComponent<SceneDirector>().PopulateSceneServer();
            foreach (var pc in PlayerCharacterMasterController.instances)
                if (pc.master && !pc.master.IsDeadAndOutOfLivesServer()) pc.master.SpawnBody(Vector3.zero, Quaternion.identity);
            onStageStartGlobal?.Invoke(stage);
            if (NetworkServer.active) onServerStageBegin?.Invoke(stage);
            return stage;
        }

        public void Complete()
        {
            if (completed) return;
            completed = true;
            if (NetworkServer.active) onServerStageComplete?.Invoke(this);
        }

        void OnDestroy() { if (instance == this) instance = null; }
    }

    public partial class SceneExitController : MonoBehaviour
    {
        public enum ExitState { Idle, ExtractExp, TeleportOut, Finished }
        public SceneDef destinationScene;
        public bool useRunNextStageScene;
        public ExitState exitState { get; private set; }
        string destinationSceneName;
        bool beginOnActivation, isColossusPortal;

        // Prefab data names the destination scene; vanilla portals begin the exit when their interaction is activated.
        // The green portal leads by the stage's order to the next colossus stage; an exit into the scene it stands in
        // (a hidden realm's exit) or a portal set to the run's next stage leads to that next stage.
        void Awake()
        {
            if (!destinationScene && !string.IsNullOrEmpty(destinationSceneName)) destinationScene = SceneCatalog.GetSceneDefFromSceneName(destinationSceneName);
            var order = Stage.instance ? Stage.instance.sceneDef.stageOrder : 0;
            if (isColossusPortal && order >= 1 && order <= 3) destinationScene = SceneCatalog.GetSceneDefFromSceneName(new[] { "lemuriantemple", "habitat", "meridian" }[order - 1]);
            if (beginOnActivation && Run.instance && Stage.instance && (useRunNextStageScene || destinationScene == Stage.instance.sceneDef))
            {
                useRunNextStageScene = true;
                destinationScene = Run.instance.nextStageScene;
            }
            var gi = GetComponent<GenericInteraction>();
            if (beginOnActivation && gi) gi.onActivation.AddListener(_ => Begin());
        }
        void OnEnable() => InstanceTracker.Add(this);
        void OnDisable() => InstanceTracker.Remove(this);

        public void Begin()
        {
            // Begin jumps straight to TeleportOut; the game first passes through ExtractExp,
            // turning the players' leftover gold into experience.
            if (NetworkServer.active && exitState == ExitState.Idle) SetState(ExitState.TeleportOut);
        }

        public void SetState(ExitState state)
        {
            exitState = state;
            if (state != ExitState.Finished) return;
            var dest = useRunNextStageScene && Run.instance ? Run.instance.nextStageScene : destinationScene;
            if (Run.instance) Run.instance.AdvanceStage(dest);
        }

        // The teleport-out state finishes on the next frame, then the run advances.
        void Update() { if (exitState == ExitState.TeleportOut) SetState(ExitState.Finished); }
    }

    public partial class HoldoutZoneController : MonoBehaviour
    {
        public float baseChargeDuration = 90f, charge;
        /// <summary>
        /// Charge rises at a fixed rate whenever the zone is enabled, 1/90 per second for 90
        /// seconds; the game's holdout zones charge only while players stand inside their radius.
        /// </summary>
        void FixedUpdate() { if (charge < 1f) charge = Mathf.Min(1f, charge + Time.fixedDeltaTime / baseChargeDuration); }
    }

    public partial class BossGroup : MonoBehaviour
    {
        public CombatSquad combatSquad;
        void Awake()
        {
            if (!combatSquad) combatSquad = GetComponent<CombatSquad>() ?? gameObject.AddComponent<CombatSquad>();
            // Nothing is dropped when the squad dies here, whereas the game's boss group hands out
            // boss reward items on defeat.
            combatSquad.onMemberAddedServer += m => m.isBoss = true;
        }
    }

    public partial class TeleporterInteraction : NetworkBehaviour, IInteractable
    {
        public enum ActivationState { Idle, IdleToCharging, Charging, Charged, Finished }
        public static TeleporterInteraction instance { get; private set; }
        public static event Action<TeleporterInteraction> onTeleporterBeginChargingGlobal, onTeleporterChargedGlobal;
        public ActivationState activationState;
        public SceneExitController sceneExitController;
        public HoldoutZoneController holdoutZoneController;
        public BossGroup bossGroup;
        public int shrineBonusStacks;
        GameObject bossShrineIndicator;
        public bool isCharged => activationState == ActivationState.Charged;
        public float chargeFraction => holdoutZoneController ? holdoutZoneController.charge : 0f;

        void Awake()
        {
            if (!sceneExitController) sceneExitController = GetComponent<SceneExitController>();
            if (!holdoutZoneController) holdoutZoneController = GetComponentInChildren<HoldoutZoneController>(true);
            if (!bossGroup) bossGroup = GetComponentInChildren<BossGroup>(true);
            if (holdoutZoneController) holdoutZoneController.enabled = false;
        }
        void OnEnable() => instance = this;
        void OnDisable() { if (instance == this) instance = null; }
        // Without a fixed destination (the primordial teleporter's is the moon) the exit shows the run's next stage.
        void Start() { if (sceneExitController && !sceneExitController.destinationScene && Run.instance) sceneExitController.destinationScene = Run.instance.nextStageScene; }

        // The boss shrine indicator shows while the teleporter has shrine stacks and is not charged.
        void Update() { if (bossShrineIndicator) bossShrineIndicator.SetActive(shrineBonusStacks > 0 && activationState < ActivationState.Charged); }

        public Interactability GetInteractability(Interactor activator) => activationState == ActivationState.Idle || activationState == ActivationState.Charged ? Interactability.Available : Interactability.Disabled;
        public void AddShrineStack() => shrineBonusStacks++;
        public void SetShrineStack(int stack) => shrineBonusStacks = stack;

        public void OnInteractionBegin(Interactor activator) => On.RoR2.TeleporterInteraction.InvokeOnInteractionBegin((t, a) => t.OrigOnInteractionBegin(a), this, activator);
        void OrigOnInteractionBegin(Interactor activator)
        {
            if (activationState == ActivationState.Idle) BeginCharging();
            else if (activationState == ActivationState.Charged && sceneExitController) sceneExitController.Begin();
        }

        // Charging wakes the holdout zone and the boss encounter (one champion from the stage's monsters, times the mountain shrine stacks).
        void BeginCharging()
        {
            activationState = ActivationState.Charging;
            if (holdoutZoneController) holdoutZoneController.enabled = true;
            onTeleporterBeginChargingGlobal?.Invoke(this);
            var info = ClassicStageInfo.instance;
            var card = info && Run.instance ? info.SelectCard("Champions", Run.instance.stageRng) : null;
            if (card == null || !DirectorCore.instance) return;
            for (int i = 0; i <= shrineBonusStacks; i++)
            {
                var req = new DirectorSpawnRequest(card.spawnCard, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Approximate, spawnOnTarget = transform }, Run.instance.stageRng)
                { teamIndexOverride = TeamIndex.Monster, ignoreTeamMemberLimit = true };
                req.onSpawnedServer += r => { if (bossGroup && r.success) bossGroup.combatSquad.AddMember(r.spawnedInstance.GetComponent<CharacterMaster>()); };
                DirectorCore.instance.TrySpawnObject(req);
            }
        }

        // Host: finishes the charge now.
        public void Charge()
        {
            if (activationState < ActivationState.Charging) BeginCharging();
            if (holdoutZoneController) holdoutZoneController.charge = 1f;
            FixedUpdate();
        }

        void FixedUpdate()
        {
            // The teleporter becomes charged as soon as the charge is full, whether or not its
            // bosses live; in the game it stays uncharged until the boss group is also defeated.
            if (activationState != ActivationState.Charging || chargeFraction < 1f) return;
            activationState = ActivationState.Charged;
            if (holdoutZoneController) holdoutZoneController.enabled = false;
            onTeleporterChargedGlobal?.Invoke(this);
        }
    }

    public partial class ShrineBossBehavior : MonoBehaviour
    {
        void Awake() { var p = GetComponent<PurchaseInteraction>(); if (p) p.onPurchase.AddListener(_ => AddShrineStack()); }
        // The mountain shrine adds a boss stack to the teleporter and is used up.
        public void AddShrineStack()
        {
            if (!NetworkServer.active) return;
            if (TeleporterInteraction.instance) TeleporterInteraction.instance.AddShrineStack();
            GetComponent<PurchaseInteraction>().available = false;
        }
    }

    public partial class SeerStationController : NetworkBehaviour
    {
        public int targetSceneDefIndex = -1;
        public SceneExitController explicitTargetSceneExitController;
        public bool fallBackToFirstActiveExitController;

        void Awake()
        {
            var purchase = GetComponent<PurchaseInteraction>();
            if (purchase) purchase.onPurchase.AddListener(_ => SetRunNextStageToTarget());
        }

        public void SetTargetScene(SceneDef sceneDef) => targetSceneDefIndex = sceneDef ? (int)sceneDef.sceneDefIndex : -1;

        public void SetRunNextStageToTarget() => On.RoR2.SeerStationController.InvokeSetRunNextStageToTarget(s => s.OrigSetRunNextStageToTarget(), this);
        void OrigSetRunNextStageToTarget()
        {
            var def = SceneCatalog.GetSceneDef((SceneIndex)targetSceneDefIndex);
            if (!def) return;
            var exit = explicitTargetSceneExitController;
            if (!exit && fallBackToFirstActiveExitController) exit = InstanceTracker.FirstOrNull<SceneExitController>();
            if (!exit) return;
            exit.destinationScene = def;
            exit.useRunNextStageScene = false;
        }
    }

    public partial class BazaarController : MonoBehaviour
    {
        public static BazaarController instance { get; private set; }
        public SeerStationController[] seerStations = Array.Empty<SeerStationController>();
        void Awake() => instance = this;

        void Start() => On.RoR2.BazaarController.InvokeStart(b => b.OrigStart(), this);
        // The seers offer other scenes of the next stage's order (the game's 5% gold-shores chance included), no two alike.
        void OrigStart()
        {
            var run = Run.instance;
            if (!NetworkServer.active || !run || !run.nextStageScene) return;
            var scenes = SceneCatalog.allSceneDefs.Where(d => d.stageOrder == run.nextStageScene.stageOrder && d.sceneType == SceneType.Stage && run.CanPickStage(d)).ToList();
            var shop = Array.Find(FindObjectsOfType<SceneExitController>(true), e => e.name.Contains("Shop"));
            foreach (var seer in seerStations)
            {
                if (!seer) continue;
                seer.explicitTargetSceneExitController = shop;
                if (scenes.Count == 0) { seer.GetComponent<PurchaseInteraction>().available = false; continue; }
                var target = run.stageRng.NextElementUniform(scenes);
                scenes.Remove(target);
                seer.SetTargetScene(run.stageRng.nextNormalizedFloat < 0.05f ? SceneCatalog.GetSceneDefFromSceneName("goldshores") : target);
            }
        }
    }

    public partial class ArenaMissionController : NetworkBehaviour
    {
        public static ArenaMissionController instance { get; private set; }
        void Awake() => instance = this;
        public override void OnStartServer() => On.RoR2.ArenaMissionController.InvokeOnStartServer(a => a.OrigOnStartServer(), this);
        /// <summary>
        /// Only the base start runs here; the game's Void Fields controller also sets up its cells
        /// and rounds.
        /// </summary>
        void OrigOnStartServer() => base.OnStartServer();
    }
}
