// Stand-in for Risk of Rain 2: ExpansionDef/ExpansionCatalog and ContentManager's list of loaded content packs.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.ExpansionManagement
{
    public enum ExpansionIndex { None = -1 }

    public partial class ExpansionDef : ScriptableObject
    {
        public string nameToken, descriptionToken;
        public Sprite iconSprite, disabledIconSprite;
        public GameObject runBehaviorPrefab;
        public ExpansionIndex expansionIndex { get; set; } = ExpansionIndex.None;
    }

    public static partial class ExpansionCatalog
    {
        static readonly List<ExpansionDef> defs = new List<ExpansionDef>();
        public static ExpansionDef[] expansionDefs = Array.Empty<ExpansionDef>();
        // Stand-in only: adds a def (game data or ContentAddition.AddExpansionDef).
        public static ExpansionIndex Register(ExpansionDef def)
        {
            if (defs.Contains(def)) return def.expansionIndex;
            def.expansionIndex = (ExpansionIndex)defs.Count;
            defs.Add(def);
            expansionDefs = defs.ToArray();
            return def.expansionIndex;
        }
    }
}

namespace RoR2.ContentManagement
{
    public partial class ContentPack
    {
        public string identifier;
    }

    public static partial class ContentManager
    {
        static readonly List<ContentPack> packs = new List<ContentPack>();
        public static IEnumerable<ContentPack> allLoadedContentPacks => packs;
        // Stand-in only: the pack with this identifier, created on first use (game content, R2API mods).
        public static ContentPack GetOrAddPack(string identifier)
        {
            var p = packs.Find(x => x.identifier == identifier);
            if (p == null) packs.Add(p = new ContentPack { identifier = identifier });
            return p;
        }
    }
}
