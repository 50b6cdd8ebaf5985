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
                var value = (CombatDirector.EliteTierDef[])fieldInfo.GetValue(null);
                RiskOfRoutes.Log.Info($"Tier count{value.Length}");
                for (int i = 0; i < (value.Length - 1); i++)
                {
                    var tier = value[i];
                    if (tier == null) continue;
                    if (tier.costMultiplier == 1f) continue;
                    float icomplete = (1f - defaultPercent) - ((stack - 1) * RiskOfRoutes.RiskOfRoutes.elitesStackPercent.Value / 100f);

                    RiskOfRoutes.Log.Info($"Cost for elite tier {tier} lowered by {(stack - 1) * RiskOfRoutes.RiskOfRoutes.elitesStackPercent.Value / 100f}: {tier.costMultiplier}->{tier.costMultiplier * icomplete}");
                    tierAndInitialPrice.Add(tier, tier.costMultiplier);
                    tier.costMultiplier = Mathf.Max(tier.costMultiplier * icomplete, 1f);
                }
            }
        }
    }
}
