/*
 * While active, sets the teleporter's shrine stack to this modifier's stack at the start of each
 * server stage. It does this by subscribing to Stage.onServerStageBegin in OnStart and
 * unsubscribing in OnEnd.
 */
using RoR2;
using UnityEngine;

namespace RiskOfRoutes.StageModifiers.OtherModifiers
{
    public class SaveMountainEffectModifier : SamplePlugin.StageModifiers.StageModifier
    {
        public SaveMountainEffectModifier(int stack)
        {
            this.stack = stack;
        }

        public override void OnEnd()
        {
            Log.Info("SaveMountain on end");
            Stage.onServerStageBegin -= Stage_onServerStageBegin;
        }

        public override void OnStart()
        {
            Log.Info("SaveMountain on start");
            Stage.onServerStageBegin += Stage_onServerStageBegin;
        }

        private void Stage_onServerStageBegin(Stage obj)
        {
            // Stages without a teleporter are left alone. A stage that has already begun when
            // OnStart runs is not affected.
            if (!TeleporterInteraction.instance)
                return;

            TeleporterInteraction.instance.SetShrineStack(this.stack);
        }
    }

}
