/*
 * Four popout cycle choices, numbered 0 to 3 in the declared order.
 */
namespace RiskOfRoutes.UI
{
    public enum PopoutCycleOption
    {
        Default,
        Negative,
        Positive,
        All
    }
}
