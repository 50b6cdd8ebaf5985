/*
 * Finds each tier holding the Poison or Haunted elite by reading CombatDirector's private static
 * eliteTiers through reflection. Each such tier is made available for default-rule spawns and its
 * cost multiplier is lowered by a configured percent per stack above the first. The original
 * multiplier and availability check are kept in the two dictionaries keyed by tier; OnEnd writes
 * them back and clears both.
 */
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace SamplePlugin.StageModifiers.CombatModifiers
{
    public class Tier2ElitesEarlierModifier : StageModifier
    {
        /// <summary>
        /// Keys are the director's own tier objects, so OnEnd restores the same instances it
        /// changed.
        /// </summary>
        public Dictionary<CombatDirector.EliteTierDef, float> tierAndInitialPrice = new Dictionary<CombatDirector.EliteTierDef, float>();
        public Dictionary<CombatDirector.EliteTierDef, Func<SpawnCard.EliteRules, bool>> tierAndInitialAvailability = new Dictionary<CombatDirector.EliteTierDef, Func<SpawnCard.EliteRules, bool>>();

        public Tier2ElitesEarlierModifier(int stack)
        {
            this.stack = stack;
        }

        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("PowerfulElites on end");
            RiskOfRoutes.Log.Info("Restoring post-loop elite tiers");
            foreach (var eliteTier in tierAndInitialPrice)
            {
                eliteTier.Key.costMultiplier = eliteTier.Value;
                eliteTier.Key.isAvailable = tierAndInitialAvailability[eliteTier.Key];
            }
            tierAndInitialPrice.Clear();
            tierAndInitialAvailability.Clear();
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("PowerfulElites on start");
            FieldInfo fieldInfo = typeof(CombatDirector).GetField("eliteTiers", BindingFlags.NonPublic | BindingFlags.Static);
            // If the field is not found nothing changes, and OnEnd then has nothing to restore.
            if (fieldInfo == null) return;

            var eliteTiers = (CombatDirector.EliteTierDef[])fieldInfo.GetValue(null);
            foreach (var tier in eliteTiers)
            {
                // Post-loop tier: Malachite and Celestine elites
                if (tier == null || tier.eliteTypes == null) continue;
                if (!tier.eliteTypes.Contains(RoR2Content.Elites.Poison) && !tier.eliteTypes.Contains(RoR2Content.Elites.Haunted)) continue;

                // Example: stack 3 at 10 percent gives 1 − 2 × 0.1 = 0.8, so a multiplier of 6
                // becomes 4.8. Stack 1 gives a discount of 1, so only availability changes.
                float discount = 1f - (stack - 1) * RiskOfRoutes.RiskOfRoutes.tier2ElitesStackPercent.Value / 100f;
                // Dictionary.Add throws for a tier already stored, so OnEnd must run between two
                // OnStart calls on the same instance.
                tierAndInitialPrice.Add(tier, tier.costMultiplier);
                tierAndInitialAvailability.Add(tier, tier.isAvailable);

                // The stored check is replaced outright: the tier is now offered only when the
                // elite rules are Default, whatever the original tested.
                tier.isAvailable = rules => rules == SpawnCard.EliteRules.Default;
                // Floor of 1: a multiplier of 6 with discount 0.1 would give 0.6 and becomes 1; a
                // negative discount from a large stack is floored the same way.
                tier.costMultiplier = Mathf.Max(tier.costMultiplier * discount, 1f);
                RiskOfRoutes.Log.Info($"Post-loop elite tier available before the loop, cost {tierAndInitialPrice[tier]}->{tier.costMultiplier}");
            }
        }
    }
}
