/*
 * While the "SoulCost" stage modifier is active, money cost labels get an extra soul-price line
 * and each held curse item cuts the holder's health. Both parts work out the same per-item
 * percentage from the director's cursePerStack and a config value capped at 25.
 */
using R2API;
using RoR2;
using RiskOfRoutes.Items;
using System.Linq;
using System.Text;
using UnityEngine;

namespace RiskOfRoutes
{
	public class SoulCostController
	{
		/// <summary>
		/// Must run once to register both hooks.
		/// </summary>
		public static void Initialize()
		{
			On.RoR2.CostTypeDef.BuildCostStringStyled += AppendSoulPrice;
			RecalculateStatsAPI.GetStatCoefficients += AppendHPBarCurse;
		}

		private static void AppendSoulPrice(On.RoR2.CostTypeDef.orig_BuildCostStringStyled orig, CostTypeDef self, int cost, StringBuilder stringBuilder, bool forWorldDisplay, bool includeColor)
		{
			// The original cost text is built first, so the soul line always comes after it.
			orig(self, cost, stringBuilder, forWorldDisplay, includeColor);
			if (SamplePlugin.StageModifierDirector.instance && SamplePlugin.StageModifierDirector.instance.IsModifierActive("SoulCost"))
			{
				int stack = SamplePlugin.StageModifierDirector.instance.cursePerStack;
				if (self == CostTypeCatalog.GetCostTypeDef(CostTypeIndex.Money))
				{
					// Example: cursePerStack 2, config 10 gives 3 + 1 × 10 = 13%.
					stringBuilder.AppendLine(string.Format("<style=cShrine> + {0}% {1}</style>", 3 + (stack - 1) * Mathf.Min(RiskOfRoutes.soulCostStackPercent.Value, 25), Language.GetString("SOUL")));
				}
			}
		}

		private static void AppendHPBarCurse(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
		{
			if (SamplePlugin.StageModifierDirector.instance && SamplePlugin.StageModifierDirector.instance.IsModifierActive("SoulCost"))
			{
				if (sender.inventory)
				{
					int soulCost = sender.inventory.GetItemCountPermanent(ModItemsManager.soulCostCurse);
					if (soulCost > 0)
					{
						int stack = SamplePlugin.StageModifierDirector.instance.cursePerStack;
						// Same formula as a fraction: cursePerStack 2, config 10 gives 0.13 per
						// item.
						float healthCostPerSoul = 0.03f + (stack - 1) * (Mathf.Min(RiskOfRoutes.soulCostStackPercent.Value / 100f, 0.25f));
						
						float healthTaken = soulCost * healthCostPerSoul;
						
						// The 0.99 cap keeps baseCurse above zero, so the division below never
						// divides by zero.
						float result = Mathf.Min(0.99f, healthTaken);
						float baseCurse = 1 - result;
						// Adds 1/(1−r) − 1 to the curse. With r = 0.5 this adds 1, halving health
						// when no other curse applies.
						args.baseCurseAdd += (1f / baseCurse) - 1;
					}
				}
			}
		}
	}
}
