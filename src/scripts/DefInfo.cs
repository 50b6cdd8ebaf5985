/*
 * Flattens an item, artifact or stage-modifier definition into one shared record of name, text
 * tokens, icon and tooltip colour, so callers can handle all three alike. Only the modifier
 * constructor copies a tier and a negative flag. The other constructors leave tier at Tier1 and
 * isNegative false. The parameterless constructor leaves every field at its default for the caller
 * to fill in.
 */
using UnityEngine;
using RoR2;

namespace RiskOfRoutes
{
    public class DefInfo
    {
        public string name;
        public string nameToken;
        public string descriptionToken;
        public Sprite sprite;
        public Color tooltipColor;
        public StageModifiers.ModifierTier tier = StageModifiers.ModifierTier.Tier1;
        public bool isNegative = false;

        public DefInfo()
        {

        }

        public DefInfo(ItemDef def)
        {
            name = def.name;
            nameToken = def.nameToken;
            descriptionToken = def.descriptionToken;
            sprite = def.pickupIconSprite;
            // Items take their tooltip colour from their own dark colour index, so it differs by
            // item tier.
            tooltipColor = ColorCatalog.GetColor(def.darkColorIndex);
        }

        public DefInfo(ArtifactDef def)
        {
            name = def.cachedName;
            nameToken = def.nameToken;
            descriptionToken = def.descriptionToken;
            sprite = def.smallIconSelectedSprite;
            // Every artifact gets the same artifact catalog colour, whatever its definition holds.
            tooltipColor = ColorCatalog.GetColor(ColorCatalog.ColorIndex.Artifact);
        }

        public DefInfo(StageModifiers.ModifierDef def)
        {
            name = def.name;
            nameToken = def.nameToken;
            descriptionToken = def.descriptionToken;
            sprite = def.spriteIcon;
            tooltipColor = ColorCatalog.GetColor((ColorCatalog.ColorIndex)29);
            tier = def.tier;
            isNegative = def.isNegative;
        }
    }
}
