// Stand-in for CleanestHud: the HUD it restyles (the live RoR2 HUD) and its survivor colour (settable; plain styling value).
using UnityEngine;
namespace CleanestHud
{
    public static partial class Main
    {
        public static RoR2.UI.HUD MyHud => Object.FindObjectOfType<RoR2.UI.HUD>();
    }
}
namespace CleanestHud.HudChanges
{
    public static partial class HudColor
    {
        public static Color SurvivorColor = Color.white;
    }
}
