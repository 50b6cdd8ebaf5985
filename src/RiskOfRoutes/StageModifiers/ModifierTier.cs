/*
 * Modifier tiers numbered 1 to 3, so the value 0 names no tier.
 */
namespace RiskOfRoutes.StageModifiers
{
    public enum ModifierTier
    {
        Tier1 = 1,
        Tier2 = 2,
        Tier3 = 3
    }
}
