/*
 * On the server, each time a teleporter finishes charging, drops one random pickup per
 * participating player from a drop list, sent out in a ring above the teleporter. Subclasses
 * change only rewardName and rewardDropList. OnStart and OnEnd add and remove the handler on the
 * global charged event.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace SamplePlugin.StageModifiers.BossRewardModifiers
{
    public class BossRedItemModifier : StageModifier
    {
        protected virtual string rewardName => "red";
        /// <summary>
        /// Read at each charge, so it reflects the run's drop list at that moment; an empty list
        /// logs an error and drops nothing.
        /// </summary>
        protected virtual List<PickupIndex> rewardDropList => Run.instance.availableTier3DropList;

        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info(GetType().Name + " on end");
            TeleporterInteraction.onTeleporterChargedGlobal -= TeleporterInteraction_onTeleporterChargedGlobal;
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info(GetType().Name + " on start");
            TeleporterInteraction.onTeleporterChargedGlobal += TeleporterInteraction_onTeleporterChargedGlobal;
        }

        private void TeleporterInteraction_onTeleporterChargedGlobal(TeleporterInteraction teleporter)
        {
            if (!NetworkServer.active) return;

            List<PickupIndex> rewardItems = rewardDropList;
            if (rewardItems.Count == 0)
            {
                RiskOfRoutes.Log.Error($"No {rewardName} items available for the boss reward");
                return;
            }

            // One reward per player, spread around the teleporter like the boss drops
            int count = Mathf.Max(1, Run.instance.participatingPlayerCount);
            for (int i = 0; i < count; i++)
            {
                // Each player's pickup is drawn independently, so several players can get the same
                // item.
                var pickupIndex = Run.instance.stageRng.NextElementUniform(rewardItems);
                Vector3 velocity = Quaternion.AngleAxis(360f / count * i, Vector3.up) * (Vector3.up * 40f + Vector3.forward * 5f);
                PickupDropletController.CreatePickupDroplet(pickupIndex, teleporter.transform.position + Vector3.up * 6f, velocity);
            }
            RiskOfRoutes.Log.Info($"{GetType().Name}: teleporter boss dropped {count} {rewardName} items");
        }
    }
}
