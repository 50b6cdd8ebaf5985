/*
 * Adds lunar monsters to a stage's monster spawn pool. OnStart finds the highest card cost in the
 * stage's basic and miniboss categories and lowers those costs by a configured percentage per
 * extra stack. It then builds three lunar DirectorCards priced from those costs, appends them into
 * the stage's category arrays and rebuilds ClassicStageInfo.monsterSelection from the enlarged
 * categories. Combat directors without their own monster cards have their current card cleared.
 * OnEnd only logs.
 */
using HG;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using static UnityEngine.AddressableAssets.Addressables;

namespace SamplePlugin.StageModifiers.CombatModifiers
{
    public class LunarEnemiesModifier : StageModifier
    {


        /// <summary>
        /// Filled by CreateLunarEnemiesSpawnCards in a fixed order that GetSelectionFromCategories
        /// relies on: index 0 wisp, 1 golem, 2 exploder.
        /// </summary>
        public List<DirectorCard> lunarEnemies;
        public LunarEnemiesModifier(int stack)
        {
            this.stack = stack;
        }

        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("LunarEnemies on end");


        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("LunarEnemies on start");

            int basicMonsterCost = 0;
            int minibossMonsterCost = 0;
            // Without categories, nothing is priced or added.
            if (ClassicStageInfo.instance.monsterCategories == null || ClassicStageInfo.instance.monsterCategories.categories == null) return;
            foreach (var category in ClassicStageInfo.instance.monsterCategories.categories)
            {
                if (category.name == "Basic Monsters")
                {
                    foreach (var monsterCard in category.cards)
                    {
                        basicMonsterCost = Mathf.Max(basicMonsterCost, monsterCard.cost);
                    }
                }
                if (category.name == "Minibosses")
                {
                    foreach (var monsterCard in category.cards)
                    {
                        minibossMonsterCost = Mathf.Max(minibossMonsterCost, monsterCard.cost);
                    }
                }
            }

            // Fallback prices used when a category is missing or none of its cards has a positive
            // cost.
            if (basicMonsterCost == 0) basicMonsterCost = 40;
            if (minibossMonsterCost == 0) minibossMonsterCost = 200;
            // Example: lunarStackPercent 20 and stack 3 give 0.4, so finalPercent is 0.6 and a
            // highest basic cost of 40 becomes 24. The 0.1 floor keeps prices at a tenth or more
            // however large the stack. At stack 1 the costs are unchanged.
            float totalPercentChange = RiskOfRoutes.RiskOfRoutes.lunarStackPercent.Value * (stack - 1) / 100f;

            float finalPercent = Mathf.Max(0.1f, 1 - totalPercentChange);
            basicMonsterCost = (int)(basicMonsterCost * finalPercent);
            minibossMonsterCost = (int)(minibossMonsterCost * finalPercent);
            CreateLunarEnemiesSpawnCards(basicMonsterCost, minibossMonsterCost);

            // The cards are appended inside GetSelectionFromCategories, so they reach the
            // categories only when a selection already exists.
            if (ClassicStageInfo.instance && ClassicStageInfo.instance.monsterSelection != null)
            {
                ClassicStageInfo.instance.monsterSelection = GetSelectionFromCategories(ClassicStageInfo.instance.monsterCategories.categories);
            }

            foreach (var director in CombatDirector.instancesList)
            {
                if (director.monsterCards == null)
                {
                    director.currentMonsterCard = null;
                }
            }
        }
        /// <summary>
        /// Appends the exploder to Basic Monsters and the wisp and golem to Minibosses, writing
        /// through ref into the passed array so the stage's own categories gain the cards. Then
        /// flattens every category into one weighted selection.
        /// </summary>
        WeightedSelection<DirectorCard> GetSelectionFromCategories(DirectorCardCategorySelection.Category[] categories)
        {
            WeightedSelection<DirectorCard> weightedSelection = new WeightedSelection<DirectorCard>(8);

            for (int i = 0; i < categories.Length; i++)
            {
                if (categories[i].name == "Basic Monsters")
                {
                    var lunarCard = lunarEnemies[2];
                    HG.ArrayUtils.ArrayAppend(ref categories[i].cards, ref lunarCard);
                    RiskOfRoutes.Log.Info("Succesfully added " + lunarEnemies[2].spawnCard.name + " to category " + categories[i].name);

                }
                if (categories[i].name == "Minibosses")
                {
                    var lunarCard = lunarEnemies[0];
                    HG.ArrayUtils.ArrayAppend(ref categories[i].cards, ref lunarCard);
                    RiskOfRoutes.Log.Info("Succesfully added " + lunarEnemies[0].spawnCard.name + " to category " + categories[i].name);
                    lunarCard = lunarEnemies[1];
                    HG.ArrayUtils.ArrayAppend(ref categories[i].cards, ref lunarCard);
                    RiskOfRoutes.Log.Info("Succesfully added " + lunarEnemies[1].spawnCard.name + " to category " + categories[i].name);
                }
                var category = categories[i];
                var sumOfWeights = SumAllWeightsInCategory(category);
                // Scales each available card so that a category's cards sum to the category's
                // selectionWeight. For example, with a category weight of 2 and cards weighted 1
                // and 3, the cards enter at 0.5 and 1.5. Float division by a zero sum does not
                // throw, and such categories are skipped just below.
                var scale = category.selectionWeight / sumOfWeights;

                if (sumOfWeights <= 0) continue;

                for (int c = 0; c < category.cards.Length; c++)
                {
                    if (category.cards[c].IsAvailable())
                    {
                        float weight = category.cards[c].selectionWeight * scale;
                        weightedSelection.AddChoice(category.cards[c], weight);
                    }
                }
            }

            return weightedSelection;
        }
        /// <summary>
        /// Sums the weights of non-null cards that report themselves available.
        /// </summary>
        public float SumAllWeightsInCategory(DirectorCardCategorySelection.Category category)
        {
            float value = 0;
            for (int i = 0; i < category.cards.Length; i++)
            {
                if (category.cards[i] != null && category.cards[i].IsAvailable())
                {
                    value += category.cards[i].selectionWeight;
                }
            }
            return value;
        }
        /// <summary>
        /// Loads the three lunar character spawn cards synchronously and instantiates copies, so
        /// the credit costs set here leave the shared loaded assets unchanged. The wisp and golem
        /// use the miniboss cost and the exploder the basic cost. Each card's selection weight
        /// equals the stack.
        /// </summary>
        public void CreateLunarEnemiesSpawnCards(int basicCost, int miniBossCost)
        {

            lunarEnemies = new List<DirectorCard>();
            List<CharacterSpawnCard> spawnCards = new List<CharacterSpawnCard>();
            var wispHandle = Addressables.LoadAssetAsync<CharacterSpawnCard>("RoR2/Base/LunarWisp/cscLunarWisp.asset");
            var golemHandle = Addressables.LoadAssetAsync<CharacterSpawnCard>("RoR2/Base/LunarGolem/cscLunarGolem.asset");
            var exploderHandle = Addressables.LoadAssetAsync<CharacterSpawnCard>("RoR2/Base/LunarExploder/cscLunarExploder.asset");
            var wispSC = wispHandle.WaitForCompletion();
            var golemSC = golemHandle.WaitForCompletion();
            var exploderSC = exploderHandle.WaitForCompletion();
            var lunarWisp = UnityEngine.Object.Instantiate(wispSC);
            var lunarGolem = UnityEngine.Object.Instantiate(golemSC);
            var lunarExploder = UnityEngine.Object.Instantiate(exploderSC);
            lunarWisp.directorCreditCost = miniBossCost;
            lunarGolem.directorCreditCost = miniBossCost;
            lunarExploder.directorCreditCost = basicCost;
            spawnCards.Add(lunarWisp);
            spawnCards.Add(lunarGolem);
            spawnCards.Add(lunarExploder);


            foreach (var spawnCard in spawnCards)
            {

                DirectorCard card = new DirectorCard
                {
                    spawnCard = spawnCard,
                    selectionWeight = stack,
                    minimumStageCompletions = 0
                };
                lunarEnemies.Add(card);
            }

        }

    }
}
