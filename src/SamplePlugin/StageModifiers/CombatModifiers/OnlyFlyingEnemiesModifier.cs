/*
 * Replaces the stage's monster selection with a copy that holds only choices whose spawn card uses
 * the air node graph, and puts the original back on end. The two fields are shared between OnStart
 * and OnEnd. OnEnd restores only if the stage still holds the exact selection this instance
 * installed. After either swap, directors without their own cards drop their current card.
 */
using RoR2;
using RoR2.Navigation;

namespace SamplePlugin.StageModifiers.CombatModifiers
{
    public class OnlyFlyingEnemiesModifier : StageModifier
    {
        WeightedSelection<DirectorCard> initialSelection;
        WeightedSelection<DirectorCard> flyingSelection;

        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("OnlyFlying on end");
            // Restore only if no other modifier has rebuilt the selection since
            if (initialSelection == null || !ClassicStageInfo.instance || ClassicStageInfo.instance.monsterSelection != flyingSelection) return;

            ClassicStageInfo.instance.monsterSelection = initialSelection;
            initialSelection = null;
            ResetCurrentMonsterCards();
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("OnlyFlying on start");
            if (!ClassicStageInfo.instance || ClassicStageInfo.instance.monsterSelection == null) return;

            var selection = ClassicStageInfo.instance.monsterSelection;
            flyingSelection = new WeightedSelection<DirectorCard>(8);
            for (int i = 0; i < selection.Count; i++)
            {
                var choice = selection.GetChoice(i);
                if (choice.value != null && choice.value.spawnCard && choice.value.spawnCard.nodeGraphType == MapNodeGroup.GraphType.Air)
                {
                    // The whole choice is copied, so each flying monster keeps its original
                    // weight.
                    flyingSelection.AddChoice(choice);
                }
            }

            // With no flying cards nothing is swapped and initialSelection stays null, so OnEnd
            // does nothing.
            if (flyingSelection.Count == 0)
            {
                RiskOfRoutes.Log.Warning("OnlyFlying: No flying monsters on this stage, keeping the monster selection");
                return;
            }

            RiskOfRoutes.Log.Info($"OnlyFlying: {flyingSelection.Count} of {selection.Count} monster cards are flying");
            initialSelection = selection;
            ClassicStageInfo.instance.monsterSelection = flyingSelection;
            ResetCurrentMonsterCards();
        }

        /// <summary>
        /// Only directors whose monsterCards is null are reset; directors with their own card set
        /// keep their current card.
        /// </summary>
        void ResetCurrentMonsterCards()
        {
            foreach (var director in CombatDirector.instancesList)
            {
                if (director.monsterCards == null)
                {
                    director.currentMonsterCard = null;
                }
            }
        }
    }
}
