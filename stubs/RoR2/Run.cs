// Stand-in for Risk of Rain 2: the run (seed, RNGs, clock, stage count, next stage, expansions, drop lists), started and ended by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class Run : NetworkBehaviour
    {
        public static Run instance { get; private set; }
        public static event Action<Run> onRunStartGlobal, onRunDestroyGlobal;

        public ulong seed;
        public Xoroshiro128Plus runRNG, nextStageRng, stageRngGenerator, stageRng;
        public int stageClearCount;
        public int loopClearCount => stageClearCount / 5;
        public SceneDef nextStageScene;
        public float fixedTime;
        public bool isGameOverServer;
        float runStopwatch;
        public readonly List<ExpansionDef> enabledExpansions = new List<ExpansionDef>();
        public List<PickupIndex> availableTier1DropList = new List<PickupIndex>(), availableTier2DropList = new List<PickupIndex>(),
            availableTier3DropList = new List<PickupIndex>(), availableBossDropList = new List<PickupIndex>(), availableLunarItemDropList = new List<PickupIndex>();

        public int participatingPlayerCount => PlayerCharacterMasterController.instances.Count;
        /// <summary>
        /// Difficulty here is fixed at the scaling value 2 and ignores player count, both of which
        /// the game's coefficient uses; after 10 minutes and 1 cleared stage, (1 + 0.0506·2·10) ×
        /// 1.15 ≈ 2.31.
        /// </summary>
        public float difficultyCoefficient => (1f + 0.0506f * 2f * runStopwatch / 60f) * Mathf.Pow(1.15f, stageClearCount);
        public float GetRunStopwatch() => runStopwatch;
        public void SetRunStopwatch(float t) => runStopwatch = t;
        public bool IsExpansionEnabled(ExpansionDef expansionDef) => !expansionDef || enabledExpansions.Contains(expansionDef);
        public bool CanPickStage(SceneDef sceneDef) => !sceneDef.requiredExpansion || IsExpansionEnabled(sceneDef.requiredExpansion);
        public int GetDifficultyScaledCost(int baseCost) => (int)(baseCost * Mathf.Pow(difficultyCoefficient, 1.25f));

        void FixedUpdate() => On.RoR2.Run.InvokeFixedUpdate(r => r.OrigFixedUpdate(), this);
        void OrigFixedUpdate()
        {
            fixedTime += Time.fixedDeltaTime;
            // The stopwatch always advances here, whereas the game pauses it in some scenes, such
            // as the Bazaar.
            runStopwatch += Time.fixedDeltaTime;
        }

        // Host: creates the run object, its artifact manager and players, spawns each enabled expansion's run behaviour, then raises onRunStartGlobal.
        public static Run StartRun(ulong seed, IEnumerable<ExpansionDef> expansions, IEnumerable<ArtifactDef> artifacts)
        {
            if (instance) EndRun();
            var go = new GameObject("Run", typeof(NetworkIdentity));
            DontDestroyOnLoad(go);
            var run = go.AddComponent<Run>();
            instance = run;
            run.seed = seed;
            run.runRNG = new Xoroshiro128Plus(seed);
            run.nextStageRng = new Xoroshiro128Plus(run.runRNG.nextUlong);
            run.stageRngGenerator = new Xoroshiro128Plus(run.runRNG.nextUlong);
            run.stageRng = new Xoroshiro128Plus(run.stageRngGenerator.nextUlong);
            if (expansions != null) run.enabledExpansions.AddRange(expansions.Where(e => e));
            run.BuildDropLists();
            go.AddComponent<RunArtifactManager>();
            if (artifacts != null) foreach (var a in artifacts) if (a) RunArtifactManager.instance.SetArtifactEnabled(a, true);
            NetworkServer.Spawn(go);
            if (NetworkUser.readOnlyInstancesList.Count == 0) NetworkUser.CreateLocalUser("Host");
            foreach (var user in NetworkUser.readOnlyInstancesList) if (!user.master) CharacterMaster.CreatePlayerMaster(user);
            foreach (var e in run.enabledExpansions)
            {
                if (!e.runBehaviorPrefab) continue;
                var b = Instantiate(e.runBehaviorPrefab);
                if (b.GetComponent<NetworkIdentity>()) NetworkServer.Spawn(b);
            }
            onRunStartGlobal?.Invoke(run);
            return run;
        }

        // Host: ends the run (the game raises onRunDestroyGlobal as the run object goes away).
        public static void EndRun()
        {
            var run = instance;
            if (!run) return;
            if (Stage.instance) Stage.instance.Complete();
            run.isGameOverServer = true;
            // Raised here directly, before the masters are destroyed and the run object is
            // removed.
            onRunDestroyGlobal?.Invoke(run);
            foreach (var m in CharacterMaster.readOnlyInstancesList.ToArray()) Destroy(m.gameObject); // the next run starts with new players
            foreach (var u in NetworkUser.readOnlyInstancesList) u.master = null;
            instance = null;
            Destroy(run.gameObject);
        }

        void BuildDropLists()
        {
            foreach (var item in ItemCatalog.allItemDefs)
            {
                if (item.hidden || (item.requiredExpansion && !IsExpansionEnabled(item.requiredExpansion))) continue;
                var list = item.tier switch
                {
                    ItemTier.Tier1 => availableTier1DropList, ItemTier.Tier2 => availableTier2DropList, ItemTier.Tier3 => availableTier3DropList,
                    ItemTier.Boss => availableBossDropList, ItemTier.Lunar => availableLunarItemDropList, _ => null
                };
                list?.Add(PickupCatalog.FindPickupIndex(item.itemIndex));
            }
        }

        // The game's choice of the next stage: the current scene's destinations (looped ones after a loop), filtered by expansions.
        public void PickNextStageSceneFromCurrentSceneDestinations()
        {
            var current = Stage.instance ? Stage.instance.sceneDef : null;
            if (!current) return;
            var group = loopClearCount > 0 && current.loopedDestinationsGroup ? current.loopedDestinationsGroup : current.destinationsGroup;
            if (!group) return;
            var choices = new WeightedSelection<SceneDef>();
            group.AddToWeightedSelection(choices, CanPickStage);
            if (choices.Count > 0) nextStageScene = choices.Evaluate(nextStageRng.nextNormalizedFloat);
        }

        // Leaving the stage through a scene exit: completes the stage and begins the destination scene.
        public void AdvanceStage(SceneDef nextScene)
        {
            if (!nextScene) return;
            var current = Stage.instance;
            if (current)
            {
                if (current.sceneDef && current.sceneDef.sceneType == SceneType.Stage) stageClearCount++;
                current.Complete();
            }
            Stage.Begin(nextScene);
        }
    }
}
