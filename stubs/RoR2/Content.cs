// Stand-in for Risk of Rain 2: the game's content (catalog.json) loaded into the catalogs, Language and the RoR2Content/DLCnContent static fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;

namespace RoR2
{
    public static partial class RoR2Content
    {
        public static class Items { public static ItemDef AlienHead, CutHp, ExtraLife, ExtraLifeConsumed, FlatHealth, HealWhileSafe, Infusion, InvadingDoppelganger, Knurl, Mushroom, Pearl, ShinyPearl; }
        public static class Artifacts { public static ArtifactDef Bomb, Command, EliteOnly, Enigma, FriendlyFire, Glass, MixEnemy, MonsterTeamGainsItems, RandomSurvivorOnRespawn, Sacrifice, ShadowClone, SingleMonsterType, Swarms, TeamDeath, WeakAssKnees, WispOnDeath; }
        public static class Equipment { public static EquipmentDef AffixRed; }
        public static class Elites { public static EliteDef Haunted, Poison; }
    }
    public static partial class DLC1Content
    {
        public static class Items { public static ItemDef ExtraLifeVoid, ExtraLifeVoidConsumed, FragileDamageBonus, FragileDamageBonusConsumed, HealingPotion, HealingPotionConsumed, MushroomVoid, RegeneratingScrapConsumed; }
    }
    public static partial class DLC2Content
    {
        public static class Items { public static ItemDef LowerPricedChestsConsumed, TeleportOnLowHealthConsumed; }
        public static class Artifacts { public static ArtifactDef Rebirth; }
    }
    public static partial class DLC3Content
    {
        public static class Items { public static ItemDef DroneUpgradeHidden; }
    }
    public static partial class CU8Content
    {
        public static class Artifacts { public static ArtifactDef Delusion, Devotion; }
    }

    // Stand-in only: the host calls GameContent.Load() once at start (before plug-ins awake).
    public static partial class GameContent
    {
        public static bool loaded { get; private set; }

        static T Asset<T>(string key) where T : UnityEngine.Object => Addressables.LoadFromContent<T>(key);
        static T New<T>(string name) where T : ScriptableObject { var o = ScriptableObject.CreateInstance<T>(); o.name = name; return o; }
        /// <summary>
        /// A missing column reads as "", so shorter rows still load.
        /// </summary>
        static string S(JToken a, int i) => ((JArray)a).Count > i ? (string)a[i] : "";

        public static void Load(string path = null)
        {
            // Later calls return at once, even with another path.
            if (loaded) return;
            loaded = true;
            path ??= Path.Combine(Path.GetDirectoryName(typeof(GameContent).Assembly.Location), "Content", "catalog.json");
            var c = (JObject)JObject.Parse(File.ReadAllText(path))["$catalog"];
            var packs = c["packs"].ToObject<Dictionary<string, string>>();
            foreach (var id in packs.Values.Distinct()) ContentManager.GetOrAddPack(id);
            foreach (var p in (JObject)c["colors"]) ColorCatalog.SetColor(p.Key, (string)p.Value);
            foreach (var p in (JObject)c["tokens"]) Language.SetString(p.Key, (string)p.Value);

            var expansions = new Dictionary<string, ExpansionDef>();
            foreach (var a in c["expansions"])
            {
                string n = S(a, 0);
                var d = New<ExpansionDef>(n);
                d.nameToken = n.ToUpperInvariant() + "_NAME"; d.descriptionToken = n.ToUpperInvariant() + "_DESCRIPTION";
                Language.SetString(d.nameToken, S(a, 1)); Language.SetString(d.descriptionToken, S(a, 2));
                d.iconSprite = Asset<Sprite>($"RoR2/{n}/Common/tex{n}Icon.png");
                d.disabledIconSprite = Asset<Sprite>($"RoR2/{n}/Common/tex{n}IconDisabled.png");
                d.runBehaviorPrefab = Asset<GameObject>(S(a, 3));
                ExpansionCatalog.Register(expansions[n] = d);
            }
            ExpansionDef Exp(string pack) => expansions.TryGetValue(pack, out var e) ? e : null;
            // RoR2 and CU8 assets are looked up under the Base folder; any other pack uses its own
            // name, so DLC1 gives RoR2/DLC1/....
            string Dir(string pack) => pack == "RoR2" || pack == "CU8" ? "Base" : pack;

            foreach (var a in c["items"])
            {
                string n = S(a, 0), pack = S(a, 3), flags = S(a, 6), u = n.ToUpperInvariant();
                var d = New<ItemDef>(n);
                d.tier = (ItemTier)Enum.Parse(typeof(ItemTier), S(a, 1));
                d.tags = S(a, 2).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => (ItemTag)Enum.Parse(typeof(ItemTag), t)).ToArray();
                // Flag letters: "h" hides the item and also makes it unremovable, and "c" marks it
                // consumed.
                d.hidden = flags.Contains("h"); d.isConsumed = flags.Contains("c"); d.canRemove = !d.hidden;
                d.nameToken = $"ITEM_{u}_NAME"; d.pickupToken = $"ITEM_{u}_PICKUP"; d.descriptionToken = $"ITEM_{u}_DESC";
                Language.SetString(d.nameToken, S(a, 4)); Language.SetString(d.pickupToken, S(a, 5)); Language.SetString(d.descriptionToken, S(a, 5));
                d.requiredExpansion = Exp(pack);
                d.pickupIconSprite = Asset<Sprite>($"RoR2/{Dir(pack)}/{n}/tex{n}Icon.png");
                ItemCatalog.Register(d);
            }
            foreach (var a in c["equipment"])
            {
                string n = S(a, 0), pack = S(a, 1), flags = S(a, 4), u = n.ToUpperInvariant();
                var d = New<EquipmentDef>(n);
                d.nameToken = $"EQUIPMENT_{u}_NAME"; d.pickupToken = $"EQUIPMENT_{u}_PICKUP"; d.descriptionToken = $"EQUIPMENT_{u}_DESC";
                Language.SetString(d.nameToken, S(a, 2)); Language.SetString(d.pickupToken, S(a, 3)); Language.SetString(d.descriptionToken, S(a, 3));
                d.isLunar = flags.Contains("l");
                if (d.isLunar) d.colorIndex = ColorCatalog.ColorIndex.LunarItem;
                d.requiredExpansion = Exp(pack);
                d.pickupIconSprite = Asset<Sprite>($"RoR2/{Dir(pack)}/{n}/tex{n}Icon.png");
                EquipmentCatalog.Register(d);
            }
            foreach (var a in c["elites"])
            {
                var d = New<EliteDef>(S(a, 0));
                d.eliteEquipmentDef = EquipmentCatalog.GetEquipmentDef(EquipmentCatalog.FindEquipmentIndex(S(a, 1)));
                d.requiredExpansion = d.eliteEquipmentDef ? d.eliteEquipmentDef.requiredExpansion : null;
                d.eliteTier = (int)a[2];
                // The name is expected to start with the two letters "ed": "edPoison" gives
                // ELITE_MODIFIER_POISON, and the static fields below find it the same way, as "ed"
                // plus the field name.
                d.modifierToken = "ELITE_MODIFIER_" + d.name.Substring(2).ToUpperInvariant();
                Language.SetString(d.modifierToken, S(a, 3));
                EliteCatalog.Register(d);
            }
            foreach (var a in c["artifacts"])
            {
                string n = S(a, 0), pack = S(a, 1), u = n.ToUpperInvariant();
                var d = New<ArtifactDef>(n);
                d.cachedName = n; d.nameToken = $"ARTIFACT_{u}_NAME"; d.descriptionToken = $"ARTIFACT_{u}_DESCRIPTION";
                Language.SetString(d.nameToken, S(a, 2)); Language.SetString(d.descriptionToken, S(a, 3));
                d.requiredExpansion = Exp(pack);
                d.smallIconSelectedSprite = Asset<Sprite>($"RoR2/{Dir(pack)}/{n}/texArtifact{n}Enabled.png");
                d.smallIconDeselectedSprite = Asset<Sprite>($"RoR2/{Dir(pack)}/{n}/texArtifact{n}Disabled.png");
                ArtifactCatalog.Register(d);
            }
            var scenes = new Dictionary<string, (SceneDef def, string group)>();
            foreach (var a in c["scenes"])
            {
                string n = S(a, 0), pack = S(a, 3), u = n.ToUpperInvariant();
                var d = New<SceneDef>(n);
                d.cachedName = n; d.sceneType = (SceneType)Enum.Parse(typeof(SceneType), S(a, 1)); d.stageOrder = (int)a[2];
                d.nameToken = $"MAP_{u}_TITLE";
                Language.SetString(d.nameToken, S(a, 4));
                d.requiredExpansion = Exp(pack);
                d.portalMaterial = Asset<Material>($"RoR2/Base/bazaar/matBazaarSeer{n}.mat");
                SceneCatalog.Register(d);
                scenes[n] = (d, S(a, 5));
            }
            var groups = new Dictionary<string, SceneCollection>();
            foreach (var p in (JObject)c["sceneGroups"])
            {
                var g = groups[p.Key] = New<SceneCollection>(p.Key);
                // Every scene in a group gets weight 1, so all destinations are equally likely.
                g._sceneEntries = p.Value.Select(s => new SceneCollection.SceneEntry { sceneDef = scenes[(string)s].def, weight = 1f }).ToArray();
            }
            foreach (var s in scenes.Values)
                if (groups.TryGetValue(s.group, out var g)) s.def.destinationsGroup = s.def.loopedDestinationsGroup = g;
            foreach (var a in c["costs"])
            {
                var d = new CostTypeDef { name = S(a, 0), costStringFormatToken = S(a, 1), colorIndex = (ColorCatalog.ColorIndex)Enum.Parse(typeof(ColorCatalog.ColorIndex), S(a, 2)) };
                if (S(a, 3) != "") d.itemTier = (ItemTier)Enum.Parse(typeof(ItemTier), S(a, 3));
                CostTypeCatalog.Register((CostTypeIndex)Enum.Parse(typeof(CostTypeIndex), d.name), d);
            }

            foreach (var holder in new[] { typeof(RoR2Content), typeof(DLC1Content), typeof(DLC2Content), typeof(DLC3Content), typeof(CU8Content) })
                foreach (var nested in holder.GetNestedTypes())
                    foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        // Each static field is filled from the catalogs by its own name; a name
                        // with no content logs a line and sets the field to null.
                        object v = f.FieldType == typeof(ItemDef) ? ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex(f.Name))
                            : f.FieldType == typeof(ArtifactDef) ? ArtifactCatalog.FindArtifactDef(f.Name)
                            : f.FieldType == typeof(EquipmentDef) ? EquipmentCatalog.GetEquipmentDef(EquipmentCatalog.FindEquipmentIndex(f.Name))
                            : f.FieldType == typeof(EliteDef) ? (object)Array.Find(EliteCatalog.eliteDefs, e => e.name == "ed" + f.Name) : null;
                        if (v == null) Debug.Log($"GameContent: no content for {holder.Name}.{nested.Name}.{f.Name}");
                        f.SetValue(null, v);
                    }
        }
    }
}
