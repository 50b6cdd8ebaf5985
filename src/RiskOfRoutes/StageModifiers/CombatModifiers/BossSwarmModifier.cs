/*
 * Turns each non-player boss spawn into a group. The first boss triggers nine more spawns from the
 * same request, and every boss in the group gets CutHp stacks. The handler is subscribed to
 * SpawnCard.onSpawnedServerGlobal in OnStart and removed in OnEnd. The repeat spawns re-enter the
 * same handler, and the static inSpawn flag stops them from cascading.
 */
using RoR2;
using RoR2.Artifacts;
using System;
using UnityEngine;

namespace RiskOfRoutes.StageModifiers.CombatModifiers
{
    public class BossSwarmModifier : SamplePlugin.StageModifiers.StageModifier
    {
        public int spawnCount = 10;
        /// <summary>
        /// True only while the loop below is respawning. Because it is static, every instance
        /// shares it.
        /// </summary>
        static bool inSpawn = false;

        public override void OnEnd()
        {
            Log.Info("Boss swarm on end");
            SpawnCard.onSpawnedServerGlobal -= OnSpawnCardOnSpawnedServerGlobal;
        }

        public override void OnStart()
        {
            Log.Info("Boss swarm on start");
            SpawnCard.onSpawnedServerGlobal += OnSpawnCardOnSpawnedServerGlobal;
        }

        private void OnSpawnCardOnSpawnedServerGlobal(SpawnCard.SpawnResult result)
        {
            if (!result.success || !(result.spawnRequest.spawnCard as CharacterSpawnCard) || result.spawnRequest.teamIndexOverride == TeamIndex.Player)
            {
                return;
            }

            CharacterMaster master = result.spawnedInstance.gameObject.GetComponent<CharacterMaster>();
            if (master == null) return;

            CharacterBody body = master.GetBody();
            if (body == null) return;

            if (!body.isBoss) return;

            Log.Info("Boss spawned:" + body.name);

            // Runs before the inSpawn check, so copies spawned by the loop also get spawnCount/2
            // stacks, which is 5 with the default of 10.
            master.inventory.GiveItemPermanent(RoR2Content.Items.CutHp, spawnCount/2);

            if (inSpawn)
            {
                return;
            }

            // Starts at 1 because the triggering boss counts as one, so spawnCount 10 issues 9
            // more requests. The flag is cleared after each attempt, even when TrySpawnObject
            // throws.
            for (int i = 1; i < spawnCount; i++)
            {
                inSpawn = true;
                try
                {
                    DirectorCore.instance.TrySpawnObject(result.spawnRequest);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
                inSpawn = false;
            }        
        }
    }
}
