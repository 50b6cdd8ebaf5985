/*
 * Restores consumed items at the start of a stage: for every character master with an inventory,
 * each consumed item is swapped for the same number of its intact form. Three consumed items are
 * left as they are and four are mapped explicitly. The rest are matched by removing "Consumed"
 * from the item's name and looking that name up in ItemCatalog. OnEnd only logs.
 */
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace SamplePlugin.StageModifiers.OtherModifiers
{
    public class RepairConsumedItemsModifier : StageModifier
    {
        public RepairConsumedItemsModifier()
        {

        }
        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("Repair on end");
        }
        public override void OnStart()
        {

            RiskOfRoutes.Log.Info("Repair on start");
            foreach (var instance in CharacterMaster.readOnlyInstancesList)
            {
                if (!instance.inventory) continue;
                // Iterates a copy because RemoveItem and GiveItem change the inventory's
                // acquisition order during the loop.
                var itemAcquisitionOrderLocal = new List<ItemIndex>(instance.inventory.itemAcquisitionOrder);
                foreach (var itemIndex in itemAcquisitionOrderLocal)
                {
                    var itemDef = ItemCatalog.GetItemDef(itemIndex);
                    if (itemDef == null) continue;
                    if (itemDef.isConsumed)
                    {
                        // These three consumed items are kept as they are and are never turned
                        // back.
                        if (itemDef == DLC1Content.Items.RegeneratingScrapConsumed || itemDef == DLC2Content.Items.LowerPricedChestsConsumed || itemDef == DLC2Content.Items.TeleportOnLowHealthConsumed)
                            continue;
                        var itemCount = instance.inventory.GetItemCount(itemDef);
                        ItemDef giveDef = null;
                        if (itemDef == DLC1Content.Items.FragileDamageBonusConsumed)
                            giveDef = DLC1Content.Items.FragileDamageBonus;
                        else if (itemDef == DLC1Content.Items.HealingPotionConsumed)
                            giveDef = DLC1Content.Items.HealingPotion;
                        else if (itemDef == DLC1Content.Items.ExtraLifeVoidConsumed)
                            giveDef = DLC1Content.Items.ExtraLifeVoid;
                        else if (itemDef == RoR2Content.Items.ExtraLifeConsumed)
                            giveDef = RoR2Content.Items.ExtraLife;
                        else
                        {
                            // Example: an item named XConsumed maps to X when the catalog knows
                            // that name; otherwise giveDef stays null and the item is left alone.
                            var OriginItemIndex = ItemCatalog.FindItemIndex(itemDef.name.Replace("Consumed", ""));
                            if (OriginItemIndex != ItemIndex.None)
                            {
                                ItemDef itemDefNoConsumed = ItemCatalog.GetItemDef(OriginItemIndex);
                                if (itemDefNoConsumed != null)
                                    giveDef = itemDefNoConsumed;
                            }
                        }
                        RiskOfRoutes.Log.Debug($"For consumed item{itemDef} in count {itemCount} found repaired {giveDef}");
                        if (giveDef == null) continue;
                        // The whole count moves over, so 3 consumed become 3 intact.
                        instance.inventory.RemoveItem(itemDef, itemCount);
                        instance.inventory.GiveItem(giveDef, itemCount);
                        RiskOfRoutes.Log.Info("Succesfully repaired " + itemDef.name);
                    }
                }



            }
        }
    }
}
