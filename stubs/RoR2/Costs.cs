// Stand-in for Risk of Rain 2: ColorCatalog (named game colours) and CostTypeDef/CostTypeCatalog (cost strings run through On.RoR2.CostTypeDef hooks).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace RoR2
{
    public static partial class ColorCatalog
    {
        public enum ColorIndex
        {
            None, Tier1Item, Tier2Item, Tier3Item, LunarItem, Equipment, Interactable, Teleporter, Money, Blood, Unaffordable, Unlockable, LunarCoin, BossItem, Error,
            EasyDifficulty, NormalDifficulty, HardDifficulty, Tier1ItemDark, Tier2ItemDark, Tier3ItemDark, LunarItemDark, BossItemDark, WIP, Artifact, VoidItem, VoidItemDark, VoidCoin
        }
        static readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        /// <summary>
        /// An index that was never set gives white.
        /// </summary>
        public static Color GetColor(ColorIndex i) => colors.TryGetValue((int)i, out var c) ? c : Color.white;
        public static string GetColorHexString(ColorIndex i)
        {
            var c = GetColor(i);
            int B(float f) => Mathf.Clamp((int)Math.Round(f * 255), 0, 255);
            return $"{B(c.r):X2}{B(c.g):X2}{B(c.b):X2}";
        }
        // Stand-in only: sets a colour (by enum name or number) from "RRGGBB" hex.
        public static void SetColor(string key, string hex)
        {
            // The key can be an enum name such as "Money" or a plain number, which can lie outside
            // the named values.
            int i = Enum.TryParse<ColorIndex>(key, out var e) ? (int)e : int.Parse(key);
            float P(int at) => Convert.ToInt32(hex.Substring(at, 2), 16) / 255f;
            // Six hex digits give full opacity; with eight, the last two set alpha.
            colors[i] = new Color(P(0), P(2), P(4), hex.Length >= 8 ? P(6) : 1);
        }
        internal static ColorIndex TierColor(ItemTier t, bool dark) => t switch
        {
            ItemTier.Tier1 => dark ? ColorIndex.Tier1ItemDark : ColorIndex.Tier1Item,
            ItemTier.Tier2 => dark ? ColorIndex.Tier2ItemDark : ColorIndex.Tier2Item,
            ItemTier.Tier3 => dark ? ColorIndex.Tier3ItemDark : ColorIndex.Tier3Item,
            ItemTier.Lunar => dark ? ColorIndex.LunarItemDark : ColorIndex.LunarItem,
            ItemTier.Boss => dark ? ColorIndex.BossItemDark : ColorIndex.BossItem,
            ItemTier.VoidTier1 or ItemTier.VoidTier2 or ItemTier.VoidTier3 or ItemTier.VoidBoss => dark ? ColorIndex.VoidItemDark : ColorIndex.VoidItem,
            _ => ColorIndex.None
        };
    }

    public enum CostTypeIndex { None = -1, Money, PercentHealth, LunarCoin, WhiteItem, GreenItem, RedItem, Equipment, VolatileBattery, LunarItemOrEquipment, BossItem, VoidCoin, SoulCost }

    public partial class CostTypeDef
    {
        public string name, costStringFormatToken;
        public ColorCatalog.ColorIndex colorIndex = ColorCatalog.ColorIndex.Money;
        public ItemTier itemTier = ItemTier.NoTier;

        public void BuildCostString(int cost, StringBuilder stringBuilder) => stringBuilder.Append(Language.GetStringFormatted(costStringFormatToken, cost));

        public void BuildCostStringStyled(int cost, StringBuilder stringBuilder, bool forWorldDisplay, bool includeColor = true)
            => On.RoR2.CostTypeDef.InvokeBuildCostStringStyled((s, c, sb, w, col) => s.OrigBuildCostStringStyled(c, sb, w, col), this, cost, stringBuilder, forWorldDisplay, includeColor);

        void OrigBuildCostStringStyled(int cost, StringBuilder stringBuilder, bool forWorldDisplay, bool includeColor)
        {
            if (includeColor) stringBuilder.Append("<color=#").Append(ColorCatalog.GetColorHexString(colorIndex)).Append('>');
            BuildCostString(cost, stringBuilder);
            if (includeColor) stringBuilder.Append("</color>");
        }
    }

    public static partial class CostTypeCatalog
    {
        static readonly Dictionary<CostTypeIndex, CostTypeDef> defs = new Dictionary<CostTypeIndex, CostTypeDef>();
        public static CostTypeDef GetCostTypeDef(CostTypeIndex i) => defs.TryGetValue(i, out var d) ? d : null;
        // Stand-in only: adds a def from the game content data.
        public static void Register(CostTypeIndex i, CostTypeDef def) => defs[i] = def;
    }
}
