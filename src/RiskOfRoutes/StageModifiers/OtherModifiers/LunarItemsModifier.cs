/*
 * Gives every player one copy of a chosen lunar item while the modifier runs, dims that item's
 * icon in the UI, and takes one copy back at the end, optionally paying out a pearl. The item is
 * resolved once in a constructor. OnStart hands it out and installs the ItemIcon hook; OnEnd
 * removes the hook and then the item.
 */
using RoR2;
using RoR2.UI;
using SamplePlugin.StageModifiers.SceneModifiers;
using UnityEngine;

namespace RiskOfRoutes.StageModifiers.OtherModifiers
{
    public class LunarItemsModifier : SamplePlugin.StageModifiers.StageModifier
    {
        ItemDef lunarItem;

        public LunarItemsModifier(string internalName)
        {
            // Resolves the internal name through PrinterItemModifier. If that yields null, OnStart
            // logs and does nothing.
            lunarItem = PrinterItemModifier.stringToItemDef(internalName);
        }

        public LunarItemsModifier(ItemDef item)
        {
            lunarItem = item;
        }

        public override void OnEnd()
        {
            // Unhooked before the checks below, so the icon tint is removed even when the item
            // cannot be taken back.
            On.RoR2.UI.ItemIcon.SetItemIndex_ItemIndex_int_float -= ChangeLunarIcon;

            if (lunarItem == null || Run.instance == null || PlayerCharacterMasterController.instances == null || CharacterMaster.readOnlyInstancesList.Count == 0)
            {
                Log.Error("Lunar item is null");
                return;
            }

            foreach (var player in CharacterMaster.readOnlyInstancesList)
            {
                if (player.playerCharacterMasterController != null && player.inventory != null)
                {
                    // Rolled for every player master. A roll above 0.2, about 80% of rolls, gives
                    // a Pearl; otherwise the player gets a ShinyPearl.
                    ItemDef shinyPearl = Run.instance.stageRng.nextNormalizedFloat > .2f ? RoR2Content.Items.Pearl : RoR2Content.Items.ShinyPearl;

                    // Removes only one copy, and only if the player still has it, so any extra
                    // copies the player holds stay.
                    if (player.inventory.GetItemCountEffective(lunarItem) > 0)
                    {
                        player.inventory.RemoveItemPermanent(lunarItem, 1);
                        // The pearl is given only when the director's purifyLunarItemModifier is
                        // set and a copy was actually removed.
                        if (SamplePlugin.StageModifierDirector.instance.purifyLunarItemModifier)
                        {
                            player.inventory.GiveItemPermanent(shinyPearl, 1);
                            Log.Info("LunarItemModifier Gave player " + player.playerCharacterMasterController.GetDisplayName() + " a " + shinyPearl.name);
                        }
                    }
                }
            }
        }

        public override void OnStart()
        {
            if (lunarItem == null)
            {
                Log.Error("Lunar item is null");
                return;
            }

            On.RoR2.UI.ItemIcon.SetItemIndex_ItemIndex_int_float += ChangeLunarIcon;

            foreach (CharacterMaster player in CharacterMaster.readOnlyInstancesList)
            {        
                // Only masters with a player controller get the item; monsters and minions are
                // skipped.
                if (player.playerCharacterMasterController != null && player.inventory != null)
                {   
                    player.inventory.GiveItemPermanent(lunarItem, 1);
                }
            }
        }


        private void ChangeLunarIcon(On.RoR2.UI.ItemIcon.orig_SetItemIndex_ItemIndex_int_float orig, ItemIcon self, ItemIndex newItemIndex, int newItemCount, float newDurationPercent)
        {
            orig(self, newItemIndex, newItemCount, newDurationPercent);

            // ItemIcon objects are reused for different items, so every other item resets to
            // white; otherwise a slot that once showed the lunar item would stay dim. The tint is
            // applied after the original method so that method does not overwrite it.
            if (newItemIndex == lunarItem.itemIndex)
            {
                self.image.color = new Color(0.3f, 0.3f, 0.3f, 1);
            }
            else
            {
                self.image.color = Color.white;
            }
        }
    }
}
