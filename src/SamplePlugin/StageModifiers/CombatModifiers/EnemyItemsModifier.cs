/*
 * Gives the monster team a chosen item for the length of a stage. OnStart grants a tier-scaled
 * stack to the shared monster team inventory held by StageModifierDirector and subscribes to the
 * global spawn event, so each monster master spawned afterwards gets the same count in its own
 * inventory. OnEnd pairs with OnStart: it unsubscribes and empties that shared inventory.
 */
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using RiskOfOptions;
using SamplePlugin.StageModifiers.SceneModifiers;
namespace SamplePlugin.StageModifiers.CombatModifiers
{
    public class EnemyItemsModifier : StageModifier
    {
        ItemDef selectedItem;
        /// <summary>
        /// Looks the item up by internal name; when none matches, selectedItem stays null and stack
        /// keeps its default of 1.
        /// </summary>
        public EnemyItemsModifier(string internalName, int stack)
        {
            selectedItem = SceneModifiers.PrinterItemModifier.stringToItemDef(internalName);
            if (selectedItem == null)
                return;
            this.stack = stack;
        }

        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("EnemyItems on end");
            // Unsubscribing before cleaning stops later spawns from receiving the item once the
            // shared inventory is emptied.
            SpawnCard.onSpawnedServerGlobal -= SpawnCard_onSpawnedServerGlobal;
            StageModifierDirector.instance.monsterTeamInventory.CleanInventory();
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("EnemyItems on start");
            var finalStackSize = GetItemStack(selectedItem, stack);
            StageModifierDirector.instance.monsterTeamInventory.GiveItemPermanent(selectedItem, finalStackSize);
            SpawnCard.onSpawnedServerGlobal += SpawnCard_onSpawnedServerGlobal;
        }

        void SpawnCard_onSpawnedServerGlobal(SpawnCard.SpawnResult spawnResult)
        {
            // spawnedInstance is null when the spawn failed, so the master lookup is guarded.
            CharacterMaster characterMaster = spawnResult.spawnedInstance ? spawnResult.spawnedInstance.GetComponent<CharacterMaster>() : null;

            if (characterMaster && characterMaster.teamIndex == TeamIndex.Monster)
            {
                // Gives the full permanent count held in the shared team inventory, not just this
                // modifier's grant, so a new monster matches the team total for the item.
                characterMaster.inventory.GiveItemPermanent(selectedItem, StageModifierDirector.instance.monsterTeamInventory.GetItemCountPermanent(selectedItem));
            }
        }

        /// <summary>
        /// Turns a modifier stack into an item count: the tier's default stack times modStack, plus
        /// the tier's extra range when the bonus roll succeeds. Void tiers reuse the values of
        /// their matching normal tier, and any other tier gets 1. The fallback numbers apply when
        /// no StageModifierDirector exists.
        /// </summary>
        public static int GetItemStack(ItemDef def, int modStack)
        {
            var commonDefaultStack = StageModifierDirector.instance?.commonDefaultStack ?? 5;
            var uncommonDefaultStack = StageModifierDirector.instance?.uncommonDefaultStack ?? 3;
            var legendaryDefaultStack = StageModifierDirector.instance?.legendaryDefaultStack ?? 1;
            var bossDefaultStack = StageModifierDirector.instance?.bossDefaultStack ?? 1;

            var commonExtraRange = StageModifierDirector.instance?.commonExtraRange ?? 3;
            var uncommonExtraRange = StageModifierDirector.instance?.uncommonExtraRange ?? 2;
            var legendaryExtraRange = StageModifierDirector.instance?.legendaryExtraRange ?? 1;
            var bossExtraRange = StageModifierDirector.instance?.bossExtraRange ?? 1;

            // A percentage; the fallback of 0 never gives a bonus because the normalized roll is
            // never below zero.
            var chanceForExtra = StageModifierDirector.instance?.chanceForExtra ?? 0;

            bool isBonus = false;
            if (Run.instance != null && Run.instance.stageRng != null)
            {
                isBonus = Run.instance.stageRng.nextNormalizedFloat < chanceForExtra / 100f;
            }

            // Example with the fallbacks: an uncommon item at modStack 2 gives 3 * 2 = 6, or 6 + 2
            // = 8 when isBonus is true.
            switch (def.tier)
            {
                case ItemTier.Tier1:
                    return commonDefaultStack * modStack + (isBonus ? commonExtraRange : 0);
                case ItemTier.Tier2:
                    return uncommonDefaultStack * modStack + (isBonus ? uncommonExtraRange : 0);
                case ItemTier.Tier3:
                    return legendaryDefaultStack * modStack + (isBonus ? legendaryExtraRange : 0);
                case ItemTier.Boss:
                    return bossDefaultStack * modStack + (isBonus ? bossExtraRange : 0);
                case ItemTier.VoidTier1:
                    return commonDefaultStack * modStack + (isBonus ? commonExtraRange : 0);
                case ItemTier.VoidTier2:
                    return uncommonDefaultStack * modStack + (isBonus ? uncommonExtraRange : 0);
                case ItemTier.VoidTier3:
                    return legendaryDefaultStack * modStack + (isBonus ? legendaryExtraRange : 0);
                case ItemTier.VoidBoss:
                    return bossDefaultStack * modStack + (isBonus ? bossExtraRange : 0);
                default:
                    return 1;
            }
        }
    }
}
