/*
 * On the server, when a teleporter finishes charging, places one interactable per participating
 * player near it and sets its purchase cost to zero. The interactable comes from one of two
 * address lists, chosen by the flag given to the constructor. OnStart and OnEnd add and remove the
 * handler on the global charged event.
 */
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace SamplePlugin.StageModifiers.BossRewardModifiers
{
    public class DroneBossModifier : StageModifier
    {
        /// <summary>
        /// One address is drawn uniformly per player from this list when isRed is false.
        /// </summary>
        static readonly string[] uncommonDrones =
        {
            "RoR2/Base/Drones/iscBrokenMissileDrone.asset",
            "RoR2/Base/Drones/iscBrokenFlameDrone.asset",
        };

        /// <summary>
        /// With a single entry, every placement is the same interactable when isRed is true.
        /// </summary>
        static readonly string[] legendaryDrones =
        {
            "RoR2/Base/Drones/iscBrokenMegaDrone.asset",
        };

        bool isRed;

        public DroneBossModifier(bool isRed)
        {
            this.isRed = isRed;
        }

        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("DroneBoss on end");
            TeleporterInteraction.onTeleporterChargedGlobal -= TeleporterInteraction_onTeleporterChargedGlobal;
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("DroneBoss on start, legendary: " + isRed);
            TeleporterInteraction.onTeleporterChargedGlobal += TeleporterInteraction_onTeleporterChargedGlobal;
        }

        // The boss reward is a free drone per player next to the teleporter
        private void TeleporterInteraction_onTeleporterChargedGlobal(TeleporterInteraction teleporter)
        {
            if (!NetworkServer.active) return;

            // Example: 4 players give 4 placements; 0 players still give 1 because of Max.
            int count = Mathf.Max(1, Run.instance.participatingPlayerCount);
            for (int i = 0; i < count; i++)
            {
                string address = Run.instance.stageRng.NextElementUniform(isRed ? legendaryDrones : uncommonDrones);
                var spawnCard = Addressables.LoadAssetAsync<InteractableSpawnCard>(address).WaitForCompletion();
                // A failed load skips only this player's placement; the loop goes on with the next
                // one.
                if (spawnCard == null)
                {
                    RiskOfRoutes.Log.Error("DroneBoss: Could not load drone " + address);
                    continue;
                }

                // Uses the teleporter's position at this moment, with each placement 5 to 20 units
                // from it in approximate mode.
                var placementRule = new DirectorPlacementRule
                {
                    minDistance = 5f,
                    maxDistance = 20f,
                    placementMode = DirectorPlacementRule.PlacementMode.Approximate,
                    position = teleporter.transform.position
                };
                var spawnResult = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(spawnCard, placementRule, Run.instance.stageRng));
                // TrySpawnObject gives null when no spot is found, so this player gets nothing.
                if (!spawnResult)
                {
                    RiskOfRoutes.Log.Error("DroneBoss: Failed to place " + spawnCard.name);
                    continue;
                }

                var purchaseInteraction = spawnResult.GetComponent<PurchaseInteraction>();
                // Objects without a PurchaseInteraction are placed but keep whatever cost they
                // have.
                if (purchaseInteraction)
                {
                    // The network-generated setter is used so the zero cost is marked for sync to
                    // clients.
                    purchaseInteraction.Networkcost = 0;
                }
                RiskOfRoutes.Log.Info($"DroneBoss: {spawnCard.name} placed at {spawnResult.transform.position} as boss reward");
            }
        }
    }
}
