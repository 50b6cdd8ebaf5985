using EntityStates.BrotherHaunt;
using EntityStates.FalseSonBoss;
using RoR2;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RiskOfRoutes.Items
{
    public class ModItemsManager
    {
        public static ItemDef soulCostCurse;
        public static ItemDef falseSonBless;

        private static void DropBless(On.EntityStates.FalseSonBoss.SkyJumpDeathState.orig_GiveColossusItem orig, SkyJumpDeathState self)
        {
            Log.Info("Dropping false son reward 1");
            orig.Invoke(self);
            if (NetworkServer.active == false) return;
            if (RiskOfRoutes.enableFalseSonReward.Value == false) return;

            Log.Info("Dropping false son reward");

            float num = 180f;
            Vector3 vector = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.up) * (Vector3.up * 40f + Vector3.forward * 5f);
            Quaternion quaternion = Quaternion.AngleAxis(num, Vector3.up);
            Vector3 position = self.cachedDeathPosition + self.rewardOffset;
            PickupDropletController.CreatePickupDroplet(new GenericPickupController.CreatePickupInfo
            {
                pickupIndex = PickupCatalog.FindPickupIndex(falseSonBless.itemIndex),
                rotation = Quaternion.identity,
            }, position, vector);
        }
    }
}
