/*
 * Registers two custom items with R2API and hooks the False Son boss death state so that, after
 * the game's own reward, the server also drops the boss-tier item. InitializeItems builds each
 * ItemDef once through CreateItem, then binds DropBless to the death state's item-giving step.
 */
using EntityStates.FalseSonBoss;
using R2API;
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

        public static void InitializeItems()
        {
            // The null check keeps a repeat call from creating and registering a second definition
            // of the same item.
            if (soulCostCurse == null)
            {
                soulCostCurse = CreateItem("SoulCostCurse", ItemTier.NoTier);
                soulCostCurse.hidden = true;
                ItemAPI.Add(new CustomItem(soulCostCurse, new ItemDisplayRuleDict(null)));
            }

            if (falseSonBless == null)
            {
                falseSonBless = CreateItem("FalseSonBless", ItemTier.Boss);
                falseSonBless.pickupIconSprite = AssetManager.falseSonHeartIcon;
                falseSonBless.pickupModelPrefab = AssetManager.falseSonHeartPrefab;
                falseSonBless.tags = new ItemTag[] { ItemTag.WorldUnique };
                ItemAPI.Add(new CustomItem(falseSonBless, new ItemDisplayRuleDict(null)));
            }

            // Unsubscribing first means repeated calls leave exactly one DropBless handler
            // attached; removing a handler that is not attached does nothing.
            On.EntityStates.FalseSonBoss.SkyJumpDeathState.GiveColossusItem -= DropBless;
            On.EntityStates.FalseSonBoss.SkyJumpDeathState.GiveColossusItem += DropBless;
            Log.Info("InitializeItems: Registered soul cost curse and false son's heart");
        }

        private static ItemDef CreateItem(string name, ItemTier tier)
        {
            ItemDef itemDef = ScriptableObject.CreateInstance<ItemDef>();
            itemDef.name = name;
            // Tokens derive from the upper-cased name: "FalseSonBless" gives
            // ITEM_FALSESONBLESS_NAME, ITEM_FALSESONBLESS_PICKUP and ITEM_FALSESONBLESS_DESC.
            itemDef.nameToken = $"ITEM_{name.ToUpper()}_NAME";
            itemDef.pickupToken = $"ITEM_{name.ToUpper()}_PICKUP";
            itemDef.descriptionToken = $"ITEM_{name.ToUpper()}_DESC";
            itemDef.deprecatedTier = tier;
            return itemDef;
        }

        private static void DropBless(On.EntityStates.FalseSonBoss.SkyJumpDeathState.orig_GiveColossusItem orig, SkyJumpDeathState self)
        {
            Log.Info("Dropping false son reward 1");
            // The game's own reward is given first. The extra droplet is spawned only on the
            // server and only when the config option is on.
            orig.Invoke(self);
            if (NetworkServer.active == false) return;
            if (RiskOfRoutes.enableFalseSonReward.Value == false) return;

            Log.Info("Dropping false son reward");

            // Random.Range with int arguments picks a whole angle from 0 to 359. The (0, 40, 5)
            // launch vector is spun about the up axis, so an angle of 90 gives a velocity of (5,
            // 40, 0).
            Vector3 velocity = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.up) * (Vector3.up * 40f + Vector3.forward * 5f);
            Vector3 position = self.cachedDeathPosition + self.rewardOffset;
            PickupDropletController.CreatePickupDroplet(new GenericPickupController.CreatePickupInfo
            {
                pickupIndex = PickupCatalog.FindPickupIndex(falseSonBless.itemIndex),
                rotation = Quaternion.identity,
            }, position, velocity);
        }
    }
}
