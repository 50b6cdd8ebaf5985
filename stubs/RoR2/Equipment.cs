// Stand-in for Risk of Rain 2: EquipmentDef/EquipmentCatalog and EliteDef/EliteCatalog from the game content data.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum EquipmentIndex { None = -1 }
    public enum EliteIndex { None = -1 }

    public partial class EquipmentDef : ScriptableObject
    {
        public string nameToken, pickupToken, descriptionToken;
        public bool isLunar;
        public ColorCatalog.ColorIndex colorIndex = ColorCatalog.ColorIndex.Equipment;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public ExpansionManagement.ExpansionDef requiredExpansion;
        public EquipmentIndex equipmentIndex { get; set; } = EquipmentIndex.None;
    }

    public partial class EliteDef : ScriptableObject
    {
        public string modifierToken;
        public EquipmentDef eliteEquipmentDef;
        public ExpansionManagement.ExpansionDef requiredExpansion;
        public int eliteTier = 1;
        public EliteIndex eliteIndex { get; set; } = EliteIndex.None;
        public bool IsAvailable() => !requiredExpansion || !Run.instance || Run.instance.IsExpansionEnabled(requiredExpansion);
    }

    public static partial class EquipmentCatalog
    {
        static readonly List<EquipmentDef> defs = new List<EquipmentDef>();
        public static EquipmentDef GetEquipmentDef(EquipmentIndex i) => i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
        public static EquipmentIndex FindEquipmentIndex(string name) => defs.Find(d => d.name == name)?.equipmentIndex ?? EquipmentIndex.None;
        // Stand-in only: adds a def from the game content data.
        public static EquipmentIndex Register(EquipmentDef def)
        {
            // Indices follow registration order, starting at 0, and each def also becomes a pickup
            // through PickupCatalog.AddEquipment.
            def.equipmentIndex = (EquipmentIndex)defs.Count;
            defs.Add(def);
            PickupCatalog.AddEquipment(def);
            return def.equipmentIndex;
        }
    }

    public static partial class EliteCatalog
    {
        static readonly List<EliteDef> defs = new List<EliteDef>();
        public static EliteDef[] eliteDefs = Array.Empty<EliteDef>();
        // Stand-in only: adds a def from the game content data.
        public static EliteIndex Register(EliteDef def)
        {
            def.eliteIndex = (EliteIndex)defs.Count;
            defs.Add(def);
            eliteDefs = defs.ToArray();
            return def.eliteIndex;
        }
    }
}
