/*
 * Spawns extra drones on a stage from a credit budget. PopulateDrones sizes the budget from the
 * stage's interactable credits, the stack and a configured percentage, and collects the available
 * cards of the stage's Drones category. It then repeatedly draws an affordable card with
 * SelectCard and places it through TryPlaceObjectOnScene. This stops when the budget runs out, no
 * card fits or 100 attempts are used.
 */
using System.Linq;
using RiskOfOptions;
using RoR2;
namespace SamplePlugin.StageModifiers.SceneModifiers
{
    public class MoreDronesModifier : StageModifier
    {

        public MoreDronesModifier(int stack)
        {
            this.stack = stack;
        }

        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("MoreDronesModifier end");
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("MoreDronesModifier start");
            PopulateDrones();
        }

        public void PopulateDrones()
        {
            int dronesPlaced = 0;
            int sceneCredits = ClassicStageInfo.instance.sceneDirectorInteractibleCredits;
            float percent = RiskOfRoutes.RiskOfRoutes.droneStackPercent.Value / 100f;
            // Example: 200 scene credits, stack 2 and droneStackPercent 25 give 200 * 2 * 0.25 =
            // 100 credits.
            int interactibleCredits = (int)(sceneCredits * stack * percent);

            RiskOfRoutes.Log.Info(string.Format("{0}: Drone stack percent is {1}", nameof(PopulateDrones), percent));
            RiskOfRoutes.Log.Info(nameof(PopulateDrones) + ": Spawning more drones");
            var stageInfo = ClassicStageInfo.instance;
            WeightedSelection<DirectorCard> droneSelection = new WeightedSelection<DirectorCard>(8);

            // When no Drones category exists, FirstOrDefault returns a default category whose
            // cards are null, which is caught just below.
            var dronesCategory = stageInfo.interactableCategories.categories.FirstOrDefault((DirectorCardCategorySelection.Category c) => c.name == "Drones");
            if (dronesCategory.cards == null || dronesCategory.cards.Length == 0)
            {
                RiskOfRoutes.Log.Error(nameof(PopulateDrones) + ": No drones available on stage");
                return;
            }
            foreach (DirectorCard card in dronesCategory.cards)
            {
                if (card.IsAvailable())
                {
                    droneSelection.AddChoice(card, card.selectionWeight);
                }
            }

            int attempts = 100;
            // Only a placed drone spends credits. Every pass that reaches the end uses an attempt,
            // placed or not, which bounds repeated failed placements.
            while (interactibleCredits > 0 && attempts > 0)
            {
                var card = SelectCard(droneSelection, interactibleCredits);
                if (card == null) break;
                if (!card.IsAvailable())
                {
                    continue;
                }
                var spawnResult = TryPlaceObjectOnScene(card.spawnCard, card.spawnCard.name);
                if (spawnResult != null)
                {
                    var purchaseInteraction = spawnResult.GetComponent<PurchaseInteraction>();
                    if (purchaseInteraction && purchaseInteraction.costType == CostTypeIndex.Money)
                    {
                        // Money prices are rescaled by the run's difficulty.
                        purchaseInteraction.Networkcost = Run.instance.GetDifficultyScaledCost(purchaseInteraction.cost);
                    }
                    interactibleCredits -= card.cost;
                    dronesPlaced++;
                }
                attempts--;
            }
            RiskOfRoutes.Log.Info(string.Format("{0}: Spawned {1} more drones", nameof(PopulateDrones), dronesPlaced));
        }

        /// <summary>
        /// Builds a fresh selection of the deck's choices whose cost fits maxCost, keeping their
        /// weights, and draws one with the stage RNG. Returns null when nothing fits, which ends
        /// the placement loop.
        /// </summary>
        private static DirectorCard SelectCard(WeightedSelection<DirectorCard> deck, int maxCost)
        {
            WeightedSelection<DirectorCard> weightedSelection = new WeightedSelection<DirectorCard>(maxCost);
            for (int i = 0, num = deck.Count; i < num; i++)
            {
                WeightedSelection<DirectorCard>.ChoiceInfo choice = deck.GetChoice(i);
                if (choice.value.cost > maxCost)
                {
                    continue;
                }
                weightedSelection.AddChoice(choice);
            }

            if (weightedSelection.Count == 0)
            {
                return null;
            }

            return weightedSelection.Evaluate(Run.instance.stageRng.nextNormalizedFloat);
        }
    }
}
