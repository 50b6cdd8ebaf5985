/*
 * Puts a curse item on players whenever someone pays lunar items or equipment at a purchase
 * interaction, and strips all of it when the modifier ends. OnStart computes curseAdd, pushes the
 * stack to the networked StageModifierDirector and hooks PurchaseInteraction.Awake. The hook adds
 * PlayerPurchase as a listener to each matching interaction, and PlayerPurchase hands out the
 * curse on the server.
 */
using RiskOfRoutes.Items;
using RoR2;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RiskOfRoutes.StageModifiers.SceneModifiers
{
    public class SoulCostModifier : SamplePlugin.StageModifiers.StageModifier
    {
        public float curseAdd = 0;

        public SoulCostModifier(int stack)
        {
            this.stack = stack;
        }

        public override void OnEnd()
        {
            On.RoR2.PurchaseInteraction.Awake -= PurchaseInteraction_Awake;

            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
            {
                if (player.master && player.master.inventory)
                {
                    // Removes the full current count, so stacks gained from every purchase are
                    // cleared.
                    player.master.inventory.RemoveItem(ModItemsManager.soulCostCurse, player.master.inventory.GetItemCount(ModItemsManager.soulCostCurse));
                }
            }
        }

        public override void OnStart()
        {
            // 3% plus a configured percent per extra stack, with that percent capped at 25%. A
            // setting of 5 with stack 3 gives 0.03 + 2 * 0.05 = 0.13, and a setting of 40 counts
            // as 0.25.
            curseAdd = .03f + ((stack - 1) * Mathf.Min((float)RiskOfRoutes.soulCostStackPercent.Value/100, .25f));

            // Only the server writes the networked director fields. cursePerStack gets the stack
            // count and the base curse is reset to zero.
            if (NetworkServer.active && SamplePlugin.StageModifierDirector.instance)
            {
                SamplePlugin.StageModifierDirector.instance.NetworkcursePerStack = stack;
                SamplePlugin.StageModifierDirector.instance.NetworksyncedBaseCurse = 0f;
            }

            Log.Info($"SoulCost stack - {stack}");
            Log.Info($"CurseAdd - {curseAdd}");

            // Because the hook is on Awake, only interactions created after OnStart get the
            // listener.
            On.RoR2.PurchaseInteraction.Awake += PurchaseInteraction_Awake;
        }

        private void PurchaseInteraction_Awake(On.RoR2.PurchaseInteraction.orig_Awake orig, PurchaseInteraction self)
        {
            orig(self);

            // Free interactions and those with other cost types are left untouched.
            if (self.costType == CostTypeIndex.LunarItemOrEquipment && self.cost > 0)
                self.onPurchase.AddListener(PlayerPurchase);
        }

        private void PlayerPurchase(Interactor interactor)
        {
            if (!NetworkServer.active)
                return;

            // With the shared setting on, every player whose master has a body gets one curse per
            // purchase. Otherwise only the buyer's body gets it, and a buyer with no CharacterBody
            // gets nothing.
            if (RiskOfRoutes.soulCostCurseShared.Value)
            {
                foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
                {
                    if (player.master && player.master.GetBody())
                    {
                        player.master.inventory.GiveItem(ModItemsManager.soulCostCurse);
                    }
                }
            }
            else
            {
                CharacterBody body = interactor.gameObject.GetComponent<CharacterBody>();
                if (body == null)
                    return;

                body.inventory.GiveItem(ModItemsManager.soulCostCurse);
            }
        }
    }
}
