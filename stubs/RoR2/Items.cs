// Stand-in for Risk of Rain 2: item definitions (ItemDef, tiers, tags) and the ItemCatalog built from the game content data.
using System;
using System.Collections.Generic;
using UnityEngine;
using RoR2.ExpansionManagement;

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss }
    public enum ItemTag { Any, Damage, Healing, Utility, OnKillEffect, EquipmentRelated, SprintRelated, AIBlacklist, CannotCopy, WorldUnique, Scrap, PriorityScrap, FoodRelated }

    public partial class ItemDef : ScriptableObject
    {
        public string nameToken, pickupToken, descriptionToken;
        public ItemTier deprecatedTier;
        public ItemTag[] tags = Array.Empty<ItemTag>();
        public bool hidden, isConsumed, canRemove = true;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public ExpansionDef requiredExpansion;
        public ItemIndex itemIndex { get; set; } = ItemIndex.None;
        public ItemTier tier { get => deprecatedTier; set => deprecatedTier = value; }
        public bool ContainsTag(ItemTag tag) => tag == ItemTag.Any || Array.IndexOf(tags, tag) >= 0;
        public bool DoesNotContainTag(ItemTag tag) => Array.IndexOf(tags, tag) < 0;
        public ColorCatalog.ColorIndex colorIndex => ColorCatalog.TierColor(tier, false);
        public ColorCatalog.ColorIndex darkColorIndex => ColorCatalog.TierColor(tier, true);
    }

    public static partial class ItemCatalog
    {
        static readonly List<ItemDef> defs = new List<ItemDef>();
        static readonly Dictionary<string, ItemIndex> byName = new Dictionary<string, ItemIndex>();
        public static ItemDef[] itemDefs = Array.Empty<ItemDef>();
        public static ItemDef[] allItemDefs => itemDefs;
        public static int itemCount => defs.Count;
        public static ItemDef GetItemDef(ItemIndex index) => index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
        public static ItemIndex FindItemIndex(string name) => name != null && byName.TryGetValue(name, out var i) ? i : ItemIndex.None;

        // Stand-in only: adds a def (game data or ItemAPI), gives it its index and its pickup.
        public static ItemIndex Register(ItemDef def)
        {
            if (def.itemIndex != ItemIndex.None && GetItemDef(def.itemIndex) == def) return def.itemIndex;
            def.itemIndex = (ItemIndex)defs.Count;
            defs.Add(def);
            if (def.name != null) byName[def.name] = def.itemIndex;
            itemDefs = defs.ToArray();
            PickupCatalog.AddItem(def);
            return def.itemIndex;
        }
    }
}
