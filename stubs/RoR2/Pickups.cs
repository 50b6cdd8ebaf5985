// Stand-in for Risk of Rain 2: PickupIndex/PickupDef/PickupCatalog (one pickup per item and per equipment) and UniquePickup.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    [Serializable]
    public partial struct PickupIndex : IEquatable<PickupIndex>
    {
        public int value;
        public PickupIndex(int value) { this.value = value < 0 ? -1 : value; }
        public static readonly PickupIndex none = new PickupIndex(-1);
        public bool isValid => value >= 0 && value < PickupCatalog.pickupCount;
        public bool Equals(PickupIndex o) => value == o.value;
        public override bool Equals(object o) => o is PickupIndex p && Equals(p);
        public override int GetHashCode() => value;
        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
        public override string ToString() => PickupCatalog.GetPickupDef(this)?.internalName ?? "None";
    }

    [Serializable]
    public partial struct UniquePickup
    {
        public PickupIndex pickupIndex;
        public UniquePickup(PickupIndex pickupIndex) { this.pickupIndex = pickupIndex; }
    }

    public partial class PickupDef
    {
        public string internalName, nameToken;
        public PickupIndex pickupIndex;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public ItemTier itemTier = ItemTier.NoTier;
        public Sprite iconSprite;
        public GameObject displayPrefab;
    }

    public static partial class PickupCatalog
    {
        static readonly List<PickupDef> defs = new List<PickupDef>();
        static readonly Dictionary<ItemIndex, PickupIndex> items = new Dictionary<ItemIndex, PickupIndex>();
        static readonly Dictionary<EquipmentIndex, PickupIndex> equipment = new Dictionary<EquipmentIndex, PickupIndex>();
        public static int pickupCount => defs.Count;
        public static PickupDef GetPickupDef(PickupIndex i) => i.value >= 0 && i.value < defs.Count ? defs[i.value] : null;
        public static PickupIndex FindPickupIndex(ItemIndex i) => items.TryGetValue(i, out var p) ? p : PickupIndex.none;
        public static PickupIndex FindPickupIndex(EquipmentIndex i) => equipment.TryGetValue(i, out var p) ? p : PickupIndex.none;

        static PickupDef Add(PickupDef d) { d.pickupIndex = new PickupIndex(defs.Count); defs.Add(d); return d; }
        internal static void AddItem(ItemDef def)
        {
            var d = Add(new PickupDef
            {
                internalName = "ItemIndex." + def.name, nameToken = def.nameToken, itemIndex = def.itemIndex, itemTier = def.tier,
                iconSprite = def.pickupIconSprite, displayPrefab = def.pickupModelPrefab
            });
            items[def.itemIndex] = d.pickupIndex;
        }
        internal static void AddEquipment(EquipmentDef def)
        {
            var d = Add(new PickupDef
            {
                internalName = "EquipmentIndex." + def.name, nameToken = def.nameToken, equipmentIndex = def.equipmentIndex,
                iconSprite = def.pickupIconSprite, displayPrefab = def.pickupModelPrefab
            });
            equipment[def.equipmentIndex] = d.pickupIndex;
        }
    }
}
