/*
 * While active, gives each non-player boss that spawns on the server the AffixRed elite aspect
 * equipment. OnStart subscribes the handler to SpawnCard.onSpawnedServerGlobal and OnEnd
 * unsubscribes it. The two calls must be paired, or the handler keeps firing on later stages.
 */
using R2API;
using RoR2;
using RoR2.Artifacts;
using System.Collections.Generic;
using UnityEngine;

namespace RiskOfRoutes.StageModifiers.CombatModifiers
{
    public class BossAspectModifier : SamplePlugin.StageModifiers.StageModifier
    {
        public List<EquipmentIndex> tier1EliteAspects = new List<EquipmentIndex>()
        {
            RoR2Content.Equipment.AffixRed.equipmentIndex,
            RoR2Content.Equipment.AffixRed.equipmentIndex,
            RoR2Content.Equipment.AffixRed.equipmentIndex,
            RoR2Content.Equipment.AffixRed.equipmentIndex,
            RoR2Content.Equipment.AffixRed.equipmentIndex
        };

        public List<EquipmentIndex> tier2EliteAspects = new List<EquipmentIndex>()
        {
            RoR2Content.Equipment.AffixRed.equipmentIndex,
        };

        public List<EquipmentIndex> tier3EliteAspects = new List<EquipmentIndex>()
        {
            RoR2Content.Equipment.AffixRed.equipmentIndex,
        };

        public override void OnEnd()
        {
            Log.Info("Boss aspect on end");
            SpawnCard.onSpawnedServerGlobal -= OnSpawnCardOnSpawnedServerGlobal;
        }

        public override void OnStart()
        {
            Log.Info("Boss aspect on start");
            SpawnCard.onSpawnedServerGlobal += OnSpawnCardOnSpawnedServerGlobal;
        }

        private void OnSpawnCardOnSpawnedServerGlobal(SpawnCard.SpawnResult result)
        {
            // Ignores failed spawns, spawn cards that are not character cards, and requests forced
            // onto the player team, so allied summons are left unchanged.
            if (!result.success || !(result.spawnRequest.spawnCard as CharacterSpawnCard) || result.spawnRequest.teamIndexOverride == TeamIndex.Player)
            {
                return;
            }

            CharacterMaster master = result.spawnedInstance.gameObject.GetComponent<CharacterMaster>();
            if (master == null) return;

            CharacterBody body = master.GetBody();
            if (body == null) return;

            // The boss flag lives on the body, not the master, so both lookups must succeed before
            // it can be checked.
            if (!body.isBoss) return;

            Log.Info("Boss spawned:" + body.name);

            // Puts AffixRed into the boss master's equipment through its inventory.
            master.inventory.SetEquipmentIndex(RoR2Content.Equipment.AffixRed.equipmentIndex, true);
        }
    }   
}
