using RoR2;
using System.Collections.Generic;

namespace SamplePlugin.StageModifiers.BossRewardModifiers
{
    // The boss reward of BossRedItemModifier, with a yellow (boss) item
    public class BossYellowItemModifier : BossRedItemModifier
    {
        protected override string rewardName => "yellow";
        /// <summary>
        /// Same per-player drop, drawn from the boss-tier list; an empty list logs "yellow" and
        /// drops nothing.
        /// </summary>
        protected override List<PickupIndex> rewardDropList => Run.instance.availableBossDropList;
    }
}
