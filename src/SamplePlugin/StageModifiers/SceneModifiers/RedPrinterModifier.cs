/*
 * Places stack red item printers, each showing a random tier 3 item from the run's available drop
 * list, optionally narrowed to items carrying a given tag. The printer spawn card is a static
 * shared by every instance and set again on each construction. When the asset is missing, the
 * static keeps whatever it held before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RoR2;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions;
namespace SamplePlugin.StageModifiers.SceneModifiers
{
    public class RedPrinterModifier : StageModifier
    {
        public static InteractableSpawnCard redPrinterSpawnCard;
        public ItemTag tag;

        public RedPrinterModifier(int stack, ItemTag itemTag = ItemTag.Any)
        {
            CreateRedPrinterSpawnCard();
            this.stack = stack;
            this.tag = itemTag;
        }
        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("RedPrinter on end");
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("RedPrinter on start");
            SpawnRedPrinter();
        }

        private void SpawnRedPrinter()
        {
            // Only pickups that resolve to an item pass the filter, and ItemTag.Any accepts every
            // such item.
            var allRedItems = Run.instance.availableTier3DropList;
            List<PickupIndex> redItems = new List<PickupIndex>();
            foreach (var item in allRedItems)
            {
                var def = PickupCatalog.GetPickupDef(item);
                if (def != null && def.itemIndex != ItemIndex.None)
                {
                    ItemDef itemDef = ItemCatalog.GetItemDef(def.itemIndex);
                    if (itemDef != null && (tag == ItemTag.Any || itemDef.tags.Contains(tag)))
                    {
                        redItems.Add(item);
                    }
                }
            }
            // When no red item carries the tag, the unfiltered list is used instead.
            if (redItems.Count == 0)
            {
                RiskOfRoutes.Log.Error($"No red items available for tag {tag}");
                redItems = allRedItems;
            }

            // Each printer draws its own item uniformly, so one item can show on several printers.
            // A failed placement simply yields one printer fewer.
            for (int i = 0; i < stack; i++)
            {
                var spawnResult = TryPlaceObjectOnScene(redPrinterSpawnCard, "Red item printer");
                if (spawnResult)
                {
                    var shopTerminalBehaviour = spawnResult.GetComponent<ShopTerminalBehavior>();

                    // Turned off so the pickup comes only from SetPickup.
                    shopTerminalBehaviour.dropTable = null;
                    shopTerminalBehaviour.selfGeneratePickup = false;

                    var randomRedItem = Run.instance.stageRng.NextElementUniform(redItems);
                    UniquePickup uniquePickup = new UniquePickup
                    {
                        pickupIndex = randomRedItem,
                    };
                    shopTerminalBehaviour.SetPickup(uniquePickup, false);
                }
            }

        }

        void CreateRedPrinterSpawnCard()
        {
            //ItemTier.Tier3 = Red

            InteractableSpawnCard asset = RiskOfRoutes.AssetManager.tier3Printer;

            if (asset != null)
            {
                redPrinterSpawnCard = asset;
            }
        }
    }

}
