/*
 * Places one printer that offers a single chosen item. The constructor resolves the item by
 * internal name and picks a printer spawn card by the item's tier. OnStart places the printer and
 * overrides its shop terminal so it shows exactly that item.
 */
using RoR2;
using System.Linq;
using UnityEngine;
namespace SamplePlugin.StageModifiers.SceneModifiers
{
    public class PrinterItemModifier : StageModifier
    {
        public ItemDef selectedItem;
        public InteractableSpawnCard printerSpawnCard;
        /// <summary>
        /// When the name is unknown, selectedItem is null and no spawn card is chosen.
        /// </summary>
        public PrinterItemModifier(string internalName)
        {
            selectedItem = stringToItemDef(internalName);
            if (selectedItem == null)
                return;
            CreatePrinterSpawnCard();


        }
        /// <summary>
        /// Also used by EnemyItemsModifier. Returns null and logs when ItemCatalog has no item of
        /// that name.
        /// </summary>
        public static ItemDef stringToItemDef(string selectedItemName)
        {
            var index = ItemCatalog.FindItemIndex(selectedItemName);
            if (index != ItemIndex.None)
            {
                return ItemCatalog.GetItemDef(index);

            }
            else
            {
                RiskOfRoutes.Log.Error("Error finding item");
                return null;
            }
        }

        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("PrinterItemModifier end");
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("PrinterItemModifier start");
            SpawnPrinter();


        }

        private void SpawnPrinter()
        {
            var spawnResult = TryPlaceObjectOnScene(printerSpawnCard, "Printer with " + selectedItem.name);
            if (spawnResult)
            {

                RiskOfRoutes.Log.Info($"printer appeared at {spawnResult.transform.position} on stage");
                var shopTerminalBehaviourPrinter = spawnResult.GetComponent<ShopTerminalBehavior>();
                // The drop table and self-generation are turned off so the pickup comes only from
                // SetPickup below.
                shopTerminalBehaviourPrinter.dropTable = null;
                shopTerminalBehaviourPrinter.selfGeneratePickup = false;

                //There's currently no way to get dropTable from selected Item, 
                //so to guarantee that it will drop a needed item we just SetPickup
                shopTerminalBehaviourPrinter.itemTier = selectedItem.tier;
                PickupIndex pickupIndex = PickupCatalog.FindPickupIndex(selectedItem.itemIndex);
                UniquePickup uniquePickup = new UniquePickup
                {
                    pickupIndex = pickupIndex
                };
                shopTerminalBehaviourPrinter.SetPickup(uniquePickup, false);
            }
        }

        void CreatePrinterSpawnCard()
        {

            // Any tier other than the four listed, such as the void tiers, falls back to the tier
            // 1 printer.
            InteractableSpawnCard asset = selectedItem.tier switch
            {
                ItemTier.Tier1 => RiskOfRoutes.AssetManager.tier1Printer,
                ItemTier.Tier2 => RiskOfRoutes.AssetManager.tier2Printer,
                ItemTier.Tier3 => RiskOfRoutes.AssetManager.tier3Printer,
                ItemTier.Boss => RiskOfRoutes.AssetManager.bossPrinter,
                _ => RiskOfRoutes.AssetManager.tier1Printer,
            };


            if (asset != null)
            {
                printerSpawnCard = asset;
            }
            else
            {
                RiskOfRoutes.Log.Error("Asset path is invalid");
            }
        }
    }
}
