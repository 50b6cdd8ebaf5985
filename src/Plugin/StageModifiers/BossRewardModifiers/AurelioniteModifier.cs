using RoR2;
using SamplePlugin.StageModifiers.SceneModifiers;

namespace SamplePlugin.StageModifiers.BossRewardModifiers
{
    public class AurelioniteModifier : StageModifier
    {
        // Halcyon Seed: Aurelionite joins the players during the teleporter event
        ItemDef halcyonSeed;

        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("Aurelionite on end");
            if (halcyonSeed == null) return;

            foreach (var player in CharacterMaster.readOnlyInstancesList)
            {
                if (player.playerCharacterMasterController != null && player.inventory != null && player.inventory.GetItemCountPermanent(halcyonSeed) > 0)
                {
                    player.inventory.RemoveItemPermanent(halcyonSeed, 1);
                }
            }
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("Aurelionite on start");
            halcyonSeed = PrinterItemModifier.stringToItemDef("TitanGoldDuringTP");
            if (halcyonSeed == null) return;

            foreach (var player in CharacterMaster.readOnlyInstancesList)
            {
                if (player.playerCharacterMasterController != null && player.inventory != null)
                {
                    player.inventory.GiveItemPermanent(halcyonSeed, 1);
                    RiskOfRoutes.Log.Info("Aurelionite blessing given to " + player.name);
                }
            }
        }
    }
}
