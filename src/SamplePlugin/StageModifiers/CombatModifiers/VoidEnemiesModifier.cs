/*
 * Adds director cards for three spawn cards, loaded by address, to the stage's monster categories,
 * then rebuilds the stage's monster selection from those categories. OnStart prices the new cards
 * from the costliest existing card of each category, cut by a configured percent per stack above
 * the first. voidEnemies records every card added, so OnEnd can strip exactly those from the
 * categories and rebuild again. Both OnStart and OnEnd reset the current card of directors that
 * have no card set of their own, so the change applies at once.
 */
using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SamplePlugin.StageModifiers.CombatModifiers
{
    public class VoidEnemiesModifier : StageModifier
    {
        /// <summary>
        /// Holds the DirectorCard objects added in OnStart; OnEnd finds them again with
        /// List.Contains.
        /// </summary>
        public List<DirectorCard> voidEnemies = new List<DirectorCard>();

        /// <summary>
        /// stack also becomes the selection weight of each added card.
        /// </summary>
        public VoidEnemiesModifier(int stack)
        {
            this.stack = stack;
        }

        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("VoidEnemies on end");
            var stageInfo = ClassicStageInfo.instance;
            // Nothing was added, or the stage has no categories, so nothing is removed.
            if (voidEnemies.Count == 0 || !stageInfo || stageInfo.monsterCategories == null || stageInfo.monsterCategories.categories == null) return;

            var categories = stageInfo.monsterCategories.categories;
            for (int i = 0; i < categories.Length; i++)
            {
                // Where keeps the remaining cards in their original order and builds a new array
                // for the category.
                categories[i].cards = categories[i].cards.Where(card => !voidEnemies.Contains(card)).ToArray();
            }
            // A stage without a selection keeps it null; one is built only to replace an existing
            // selection.
            if (stageInfo.monsterSelection != null)
            {
                stageInfo.monsterSelection = GetSelectionFromCategories(categories);
            }
            voidEnemies.Clear();
            ResetCurrentMonsterCards();
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("VoidEnemies on start");
            var stageInfo = ClassicStageInfo.instance;
            if (!stageInfo || stageInfo.monsterCategories == null || stageInfo.monsterCategories.categories == null) return;

            var categories = stageInfo.monsterCategories.categories;
            int basicMonsterCost = 0;
            int minibossMonsterCost = 0;
            // The costliest card of each category is found by matching the category's exact name.
            foreach (var category in categories)
            {
                foreach (var monsterCard in category.cards)
                {
                    if (category.name == "Basic Monsters") basicMonsterCost = Mathf.Max(basicMonsterCost, monsterCard.cost);
                    if (category.name == "Minibosses") minibossMonsterCost = Mathf.Max(minibossMonsterCost, monsterCard.cost);
                }
            }

            // Fallback prices are used when a category is missing, empty, or holds only cost-0
            // cards.
            if (basicMonsterCost == 0) basicMonsterCost = 40;
            if (minibossMonsterCost == 0) minibossMonsterCost = 200;
            // Example: 20 percent at stack 3 gives 0.4, so finalPercent is 0.6; basic 40 becomes
            // 24 and miniboss 200 becomes 120. The 0.1 floor keeps at least a tenth of the cost.
            float totalPercentChange = RiskOfRoutes.RiskOfRoutes.voidStackPercent.Value * (stack - 1) / 100f;
            float finalPercent = Mathf.Max(0.1f, 1 - totalPercentChange);
            // The int cast truncates: 33 × 0.6 = 19.8 gives 19.
            basicMonsterCost = (int)(basicMonsterCost * finalPercent);
            minibossMonsterCost = (int)(minibossMonsterCost * finalPercent);

            for (int i = 0; i < categories.Length; i++)
            {
                // Cards are added only to categories with these exact names; a stage lacking them
                // gets none of that kind.
                if (categories[i].name == "Basic Monsters")
                {
                    AddVoidCard(ref categories[i].cards, "RoR2/DLC1/VoidBarnacle/cscVoidBarnacle.asset", basicMonsterCost, categories[i].name);
                }
                if (categories[i].name == "Minibosses")
                {
                    AddVoidCard(ref categories[i].cards, "RoR2/DLC1/VoidJailer/cscVoidJailer.asset", minibossMonsterCost, categories[i].name);
                    AddVoidCard(ref categories[i].cards, "RoR2/Base/Nullifier/cscNullifier.asset", minibossMonsterCost, categories[i].name);
                }
            }

            if (stageInfo.monsterSelection != null)
            {
                stageInfo.monsterSelection = GetSelectionFromCategories(categories);
            }
            ResetCurrentMonsterCards();
        }

        void AddVoidCard(ref DirectorCard[] cards, string address, int cost, string categoryName)
        {
            var spawnCard = Addressables.LoadAssetAsync<CharacterSpawnCard>(address).WaitForCompletion();
            if (spawnCard == null)
            {
                RiskOfRoutes.Log.Error("Could not load void enemy " + address);
                return;
            }

            // The loaded asset is copied so that setting the credit cost changes only this copy
            // and not the shared asset.
            var voidSpawnCard = UnityEngine.Object.Instantiate(spawnCard);
            voidSpawnCard.directorCreditCost = cost;
            // Weight equals stack, so stack 3 makes each added card three times as likely as a
            // weight-1 card in the same category. minimumStageCompletions 0 makes it available
            // from the first stage.
            DirectorCard card = new DirectorCard
            {
                spawnCard = voidSpawnCard,
                selectionWeight = stack,
                minimumStageCompletions = 0
            };
            // Because cards is passed by ref, the appended array replaces the category's own cards
            // field.
            HG.ArrayUtils.ArrayAppend(ref cards, ref card);
            voidEnemies.Add(card);
            RiskOfRoutes.Log.Info("Succesfully added " + voidSpawnCard.name + " to category " + categoryName);
        }

        /// <summary>
        /// Each category's total weight is its own selectionWeight, split over its available cards
        /// in proportion to their weights. Example: category weight 2 with cards weighted 1 and 3
        /// gives 0.5 and 1.5. Categories with no available weight are skipped.
        /// </summary>
        WeightedSelection<DirectorCard> GetSelectionFromCategories(DirectorCardCategorySelection.Category[] categories)
        {
            WeightedSelection<DirectorCard> weightedSelection = new WeightedSelection<DirectorCard>(8);
            foreach (var category in categories)
            {
                float sumOfWeights = category.cards.Where(card => card != null && card.IsAvailable()).Sum(card => (float)card.selectionWeight);
                if (sumOfWeights <= 0) continue;

                float scale = category.selectionWeight / sumOfWeights;
                foreach (var card in category.cards)
                {
                    if (card != null && card.IsAvailable())
                    {
                        weightedSelection.AddChoice(card, card.selectionWeight * scale);
                    }
                }
            }
            return weightedSelection;
        }

        /// <summary>
        /// Same reset as in OnlyFlyingEnemiesModifier: only directors with a null monsterCards drop
        /// their current card.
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
