/*
 * Declares an empty ReportPanelUIController class with no members.
 */
namespace RiskOfRoutes.UI
{
    public class ReportPanelUIController
    {
    }
    
}
