// Stand-in for R2API: prefab clones kept out of the scene, network prefab list, content registration into the game catalogs.
using System.Collections.Generic;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public static partial class PrefabAPI
    {
        // Stand-in only: prefabs registered for network spawning.
        public static readonly List<GameObject> networkPrefabs = new List<GameObject>();

        // The clone is a prefab: not in the scene, survives scene loads, gets no messages until instantiated.
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            var clone = Object.CloneTree(g, out _);
            clone.name = nameToSet;
            clone.asset = clone.dontDestroy = true;
            if (registerNetwork) RegisterNetworkPrefab(clone);
            return clone;
        }

        public static void RegisterNetworkPrefab(this GameObject prefab)
        {
            if (prefab.GetComponent<NetworkIdentity>() && !networkPrefabs.Contains(prefab)) networkPrefabs.Add(prefab);
        }
    }

    public static partial class ContentAddition
    {
        public static bool AddArtifactDef(ArtifactDef artifactDef) { ArtifactCatalog.Register(artifactDef); return true; }
        public static bool AddItemDef(ItemDef itemDef) { ItemCatalog.Register(itemDef); return true; }
        public static bool AddExpansionDef(ExpansionDef expansionDef) { ExpansionCatalog.Register(expansionDef); return true; }
    }

    public partial class ItemDisplayRuleDict
    {
        public ItemDisplayRuleDict(params object[] defaultRules) { }
    }

    public partial class CustomItem
    {
        public ItemDef ItemDef;
        public CustomItem(ItemDef itemDef, ItemDisplayRuleDict itemDisplayRules) => ItemDef = itemDef;
    }

    public static partial class ItemAPI
    {
        public static bool Add(CustomItem item) => ContentAddition.AddItemDef(item.ItemDef);
    }
}

