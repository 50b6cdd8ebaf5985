/*
 * Makes elite spawns cheaper for a stage by lowering the cost multipliers of the combat director's
 * elite tiers, read by reflection from its private static eliteTiers field. OnStart records each
 * changed tier's original multiplier in tierAndInitialPrice, and OnEnd writes those values back.
 */
using RoR2;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using SamplePlugin.StageModifiers.CombatModifiers;

namespace SamplePlugin.StageModifiers.CombatModifiers
{
    public class MoreElitesModifier : StageModifier
    {
        public Dictionary<CombatDirector.EliteTierDef, float> tierAndInitialPrice = new Dictionary<CombatDirector.EliteTierDef, float>();
        public float defaultPercent = 0.33f;
        public MoreElitesModifier(int stack)
        {
            this.stack = stack;
        }
        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("MoreElites on end");
            RiskOfRoutes.Log.Info("Restoring elite tier costs");
            foreach (var eliteTier in tierAndInitialPrice)
            {

                eliteTier.Key.costMultiplier = eliteTier.Value;

            }
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("MoreElites on start");
            FieldInfo fieldInfo = typeof(CombatDirector).GetField("eliteTiers", BindingFlags.NonPublic | BindingFlags.Static);

            if (fieldInfo != null)
            {
                var eliteTiers = (CombatDirector.EliteTierDef[])fieldInfo.GetValue(null);
                RiskOfRoutes.Log.Info($"Tier count{eliteTiers.Length}");
                // Leaves out the last tier and skips tiers whose multiplier is exactly 1. Running
                // OnStart twice on the same instance would throw in Add for a tier already
                // recorded.
                for (int i = 0; i < (eliteTiers.Length - 1); i++)
                {
                    var tier = eliteTiers[i];
                    if (tier == null) continue;
                    if (tier.costMultiplier == 1f) continue;
                    // Example: stack 2 with elitesStackPercent 10 gives 0.67 - 0.1 = 0.57, so a
                    // multiplier of 6 becomes 3.42. The clamp below keeps the result at 1 or more.
                    float discount = (1f - defaultPercent) - ((stack - 1) * RiskOfRoutes.RiskOfRoutes.elitesStackPercent.Value / 100f);

                    RiskOfRoutes.Log.Info($"Cost for elite tier {tier} lowered by {(stack - 1) * RiskOfRoutes.RiskOfRoutes.elitesStackPercent.Value / 100f}: {tier.costMultiplier}->{tier.costMultiplier * discount}");
                    tierAndInitialPrice.Add(tier, tier.costMultiplier);
                    tier.costMultiplier = Mathf.Max(tier.costMultiplier * discount, 1f);
                }
            }
        }
    }
}
