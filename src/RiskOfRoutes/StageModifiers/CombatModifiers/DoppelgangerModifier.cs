/*
 * Periodically spawns a hostile copy of each living player, built from that player's own master,
 * near the teleporter or the player. OnStart schedules the first invasion one interval out and
 * hooks Run.FixedUpdate. On each server tick the hook compares the run's fixed time against
 * coolDown, runs PerformInvasion once it has passed, and reschedules. PerformInvasion calls
 * CreateDoppelganger for each player. That method builds a temporary spawn card with FromMaster,
 * spawns it, gathers the copies into one combat squad and destroys the card.
 */
using HG;
using RoR2;
using RoR2.Artifacts;
using RoR2.CharacterAI;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using static RoR2.CombatDirector;

namespace RiskOfRoutes.StageModifiers.CombatModifiers
{
    public class DoppelgangerModifier : SamplePlugin.StageModifiers.StageModifier
    {

        static float defaultTime = 240;
        float coolDown = 0f;
        /// <summary>
        /// Seconds between invasions, shortened by the configured doppelStackTime for each extra
        /// stack and never below 60. With doppelStackTime 60 and stack 3, 240 - 120 = 120 seconds;
        /// with stack 5 the result is clamped to 60.
        /// </summary>
        float invasionInterval => Mathf.Max(defaultTime - RiskOfRoutes.doppelStackTime.Value * (stack - 1), 60f);

        public DoppelgangerModifier(int stack)
        {
            this.stack = stack;
        }

        public override void OnEnd()
        {
            On.RoR2.Run.FixedUpdate -= Run_FixedUpdate;
        }

        public override void OnStart()
        {
            // The first invasion waits one full interval instead of firing on the first tick.
            coolDown = Run.instance.fixedTime + invasionInterval;
            On.RoR2.Run.FixedUpdate += Run_FixedUpdate;
        }

        private void Run_FixedUpdate(On.RoR2.Run.orig_FixedUpdate orig, Run self)
        {
            orig(self);

            // Only the server spawns invaders, and none are sent once the run is over.
            if (!NetworkServer.active || self.isGameOverServer)
                return;

            if (self.fixedTime > coolDown)
            {
                Log.Info("Here doppel");
                PerformInvasion();
                // Rescheduled from the current time, so a late tick pushes later invasions back
                // instead of bunching them together.
                coolDown = self.fixedTime + invasionInterval;
            }
        }

        public static string GetCooldownString(int stack)
        {
            // Reads doppelStackTime from StageModifierDirector.instance instead of the config
            // entry, so the director must exist before this is called.
            var seconds = Mathf.Max(defaultTime - SamplePlugin.StageModifierDirector.instance.doppelStackTime * (stack - 1), 60f);

            int totalSeconds = Mathf.RoundToInt(seconds);
            int m = totalSeconds / 60;
            // For example, 150 seconds gives m = 2 and s = 30, which selects the
            // minutes-and-seconds string. 120 seconds gives s = 0, which selects the minutes-only
            // string.
            int s = totalSeconds % 60;
            if (s > 0)
                return Language.GetStringFormatted("DOPPELGANGER_TIME", m, s);

            return Language.GetStringFormatted("DOPPELGANGER_TIME_MINUTE", m);
        }

        private void PerformInvasion()
        {
            var players = PlayerCharacterMasterController.instances;
            Log.Info(players.Count);

            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
            {
                if (!player || !player.master)
                    continue;

                // Players who are dead with no lives left get no copy; dead players with lives
                // remaining still do.
                if (player.master.IsDeadAndOutOfLivesServer())
                {
                    continue;
                }

                CreateDoppelganger(player.master, Run.instance.stageRng);
            }
        }

        private static void CreateDoppelganger(CharacterMaster srcCharacterMaster, Xoroshiro128Plus rng)
        {
            var doppelgangerSpawnCard = FromMaster(srcCharacterMaster);
            if (!doppelgangerSpawnCard)
            {
                Log.Error("CreateDoppelganger: No doppelganger spawn card");
                return;
            }
            Transform spawnOnTarget;
            DirectorCore.MonsterSpawnDistance monsterSpawnDistance;
            // Spawning targets the teleporter when the stage has one, otherwise the player's body.
            // The distance band is Close in both cases.
            if (TeleporterInteraction.instance)
            {
                spawnOnTarget = TeleporterInteraction.instance.transform;
                monsterSpawnDistance = DirectorCore.MonsterSpawnDistance.Close;
            }
            else
            {
                spawnOnTarget = srcCharacterMaster.GetBody().coreTransform;
                monsterSpawnDistance = DirectorCore.MonsterSpawnDistance.Close;
            }

            var placementRule = new DirectorPlacementRule
            {
                spawnOnTarget = spawnOnTarget,
                placementMode = DirectorPlacementRule.PlacementMode.NearestNode
            };
            DirectorCore.GetMonsterSpawnDistance(monsterSpawnDistance, out placementRule.minDistance, out placementRule.maxDistance);

            var directorSpawnRequest = new DirectorSpawnRequest(doppelgangerSpawnCard, placementRule, rng);
            // Forced onto the monster team and past the team member limit, so the copy spawns and
            // fights players even when the monster team is full.
            directorSpawnRequest.teamIndexOverride = TeamIndex.Monster;
            directorSpawnRequest.ignoreTeamMemberLimit = true;

            CombatSquad combatSquad = null;
            // The squad is created only on the first successful spawn, so a failed spawn leaves no
            // empty encounter object behind.
            directorSpawnRequest.onSpawnedServer += (result) =>
            {
                if (!combatSquad)
                {
                    combatSquad = UnityEngine.Object.Instantiate<GameObject>(LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/Encounters/ShadowCloneEncounter")).GetComponent<CombatSquad>();
                }
                combatSquad.AddMember(result.spawnedInstance.GetComponent<CharacterMaster>());
            };

            DirectorCore.instance.TrySpawnObject(directorSpawnRequest);
            // The squad is network-spawned after TrySpawnObject returns, and only if the callback
            // created it.
            if (combatSquad) NetworkServer.Spawn(combatSquad.gameObject);
            // FromMaster builds a new card on every call, so the card is destroyed once the spawn
            // attempt is over.
            UnityEngine.Object.Destroy(doppelgangerSpawnCard);
        }

        public static DoppelgangerSpawnCard FromMaster(CharacterMaster srcCharacterMaster)
        {
            // Returns null when the master or its body is missing. CreateDoppelganger then logs
            // and stops.
            if (!srcCharacterMaster || ! srcCharacterMaster.GetBody())
            {
                Log.Error("Here");
                return null;
            }
                
            DoppelgangerSpawnCard doppelgangerSpawnCard = ScriptableObject.CreateInstance<DoppelgangerSpawnCard>();
            MasterCopySpawnCard.CopyDataFromMaster(doppelgangerSpawnCard, srcCharacterMaster, true, true);
            // Marks the copy with the InvadingDoppelganger item on top of the copied inventory.
            doppelgangerSpawnCard.GiveItem(RoR2Content.Items.InvadingDoppelganger);
            // Runs for the spawned master and attaches a one-shot onBodyDiscovered listener. The
            // listener points the AI's current enemy at the source player's body and then removes
            // itself, so the copy goes after its own player first. srcBody is read when the copy
            // is set up, not when the card was built.
            doppelgangerSpawnCard.onPreSpawnSetup = delegate (CharacterMaster spawnedMaster)
            {
                BaseAI ai = spawnedMaster.GetComponent<BaseAI>();
                var srcBody = srcCharacterMaster.GetBody();

                Action<CharacterBody> onDiscovered = null;
                onDiscovered = delegate (CharacterBody body)
                {
                    ai.currentEnemy.gameObject = srcBody.gameObject;
                    ai.onBodyDiscovered -= onDiscovered;
                };
                ai.onBodyDiscovered += onDiscovered;
            };

            return doppelgangerSpawnCard;
        }
    }
}
