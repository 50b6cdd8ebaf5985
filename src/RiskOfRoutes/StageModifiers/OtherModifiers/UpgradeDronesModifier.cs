/*
 * Gives each existing minion one DroneUpgradeHidden item per stack when the modifier starts. OnEnd
 * only logs, so the upgrades remain after the modifier ends.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RiskOfRoutes.StageModifiers.OtherModifiers
{
    public class UpgradeDronesModifier : SamplePlugin.StageModifiers.StageModifier
    {
        public UpgradeDronesModifier(int stack) { this.stack = stack; }

        public override void OnEnd()
        {
            Log.Info("Droen upgrade end");
        }

        public override void OnStart()
        {
            Log.Info("UpgradeDrones on start");

            // Each pass gives every minion one item, so stack 3 leaves each minion with three
            // more.
            for (int i = 0; i < stack; i++)
            {
                UpgradePlayerDrones();
            }
        }

        private void UpgradePlayerDrones()
        {
            // Walks every master, not only players, so minions owned by any master are upgraded.
            // Only minions that exist when OnStart runs are reached.
            foreach (CharacterMaster player in CharacterMaster.readOnlyInstancesList)
            {
                if (player == null)
                    continue;

                // Minion groups are keyed by the owner master's netId. Masters with no group, or
                // with an empty group, are skipped.
                MinionOwnership.MinionGroup minionGroup = MinionOwnership.MinionGroup.FindGroup(player.netId);
                if (minionGroup == null)
                {
                    continue;
                }
                MinionOwnership[] members = minionGroup.members;
                if (members == null || members.Length == 0)
                {
                    continue;
                }
                foreach (MinionOwnership minionOwnership in members)
                {
                    if (!minionOwnership)
                        continue;

                    CharacterMaster minionMaster = minionOwnership.GetComponent<CharacterMaster>();

                    if (minionMaster && minionMaster.inventory)
                    {
                        minionMaster.inventory.GiveItemPermanent(DLC3Content.Items.DroneUpgradeHidden, 1);
                    }
                }
            }
        }
    }
}
