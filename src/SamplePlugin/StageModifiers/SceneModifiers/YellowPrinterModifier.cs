/*
 * Places stack boss-tier (yellow) item printers when the stage starts, each offering a random item
 * from the run's available boss drop list, narrowed by tag when one is given. The static
 * yellowPrinterSpawnCard is assigned from AssetManager's boss printer on every construction and is
 * shared by all instances. OnEnd only logs.
 */
using RoR2;
using RoR2.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace SamplePlugin.StageModifiers.SceneModifiers
{
    public class YellowPrinterModifier : StageModifier
    {
        public static InteractableSpawnCard yellowPrinterSpawnCard;
        public ItemTag tag;

        public YellowPrinterModifier(int stack, ItemTag itemTag = ItemTag.Any)
        {
            CreateYellowPrinterSpawnCard();
            this.stack = stack;
            this.tag = itemTag;

        }
        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("YellowPrinterModifier on end");
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("YellowPrinterModifier on start");
            SpawnYellowPrinter();
        }

        private void SpawnYellowPrinter()
        {

            // The filter keeps only pickups that resolve to an item def; pickups without an item
            // index drop out.
            var allYellowItems = Run.instance.availableBossDropList;
            List<PickupIndex> yellowItems = new List<PickupIndex>();
            foreach (var item in allYellowItems)
            {
                var def = PickupCatalog.GetPickupDef(item);
                if (def != null && def.itemIndex != ItemIndex.None)
                {
                    ItemDef itemDef = ItemCatalog.GetItemDef(def.itemIndex);
                    if (itemDef != null && (tag == ItemTag.Any || itemDef.tags.Contains(tag)))
                    {
                        yellowItems.Add(item);
                    }
                }
            }
            // With no match for the tag, all available boss items are used rather than spawning
            // nothing.
            if (yellowItems.Count == 0)
            {
                RiskOfRoutes.Log.Error($"No yellow items available for tag {tag}");
                yellowItems = allYellowItems;
            }

            // Makes one placement per stack. Each success gets an independent uniform pick from
            // the stage RNG, so duplicates are possible.
            for (int i = 0; i < stack; i++)
            {
                var spawnResult = TryPlaceObjectOnScene(yellowPrinterSpawnCard, "Yellow item printer");
                if (spawnResult)
                {
                    var shopTerminalBehaviour = spawnResult.GetComponent<ShopTerminalBehavior>();

                    // Drop table and self-generation are disabled so that SetPickup alone decides
                    // what the printer shows.
                    shopTerminalBehaviour.dropTable = null;
                    shopTerminalBehaviour.selfGeneratePickup = false;

                    var randomYellowItem = Run.instance.stageRng.NextElementUniform(yellowItems);
                    UniquePickup uniquePickup = new UniquePickup
                    {
                        pickupIndex = randomYellowItem,
                    };
                    shopTerminalBehaviour.SetPickup(uniquePickup, false);
                }
            }
        }
        void CreateYellowPrinterSpawnCard()
        {
            //ItemTier.Boss = Yellow

            InteractableSpawnCard asset = RiskOfRoutes.AssetManager.bossPrinter;

            if (asset != null)
            {
                yellowPrinterSpawnCard = asset;
            }
            else
            {
                RiskOfRoutes.Log.Error("Asset path is invalid");
            }
        }

    }
}
