/*
 * Eight checkbox states: positive then negative tiers 1 to 3 as 0 to 5, then the two defaults as 6
 * and 7.
 */
namespace RiskOfRoutes.UI
{
    public enum CheckboxState
    {
        Positive_Tier1 = 0,
        Positive_Tier2 = 1,
        Positive_Tier3 = 2,
        Negative_Tier1 = 3,
        Negative_Tier2 = 4,
        Negative_Tier3 = 5,
        DefaultEnabled = 6,
        DefaultDisabled = 7
    }
}
