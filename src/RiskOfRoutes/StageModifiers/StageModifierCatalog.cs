/*
 * Builds and holds the catalog of stage modifiers. Init registers the hand-made modifiers into
 * AllDefs, each with an icon and localization tokens, and fills the name pools that portal types
 * draw from. It also adds generated modifiers for eligible game items (printer, enemy-item or
 * lunar-item) and one for every artifact in the catalog. CreateRunPools then copies AllDefs into
 * RunDefs for the current run, applies tier and sign overrides read from config, and sorts
 * artifacts and lunar items into the negative or rare pool. FindModifier and SelectModifier read
 * only RunDefs, so CreateRunPools has to run after Init and before any selection.
 * StageModifierFromDef turns a chosen name into a live modifier object, and the two Formatted
 * methods build its display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RiskOfRoutes;
using RiskOfRoutes.StageModifiers;
using RiskOfRoutes.StageModifiers.CombatModifiers;
using RiskOfRoutes.StageModifiers.OtherModifiers;
using RiskOfRoutes.StageModifiers.SceneModifiers;
using RoR2;

using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RiskOfRoutes.StageModifiers
{
    public static class StageModifierCatalog
    {

        /// <summary>
        /// Master registry keyed by modifier name and filled only through Register. A later
        /// registration with a different tier replaces the entry, while one with the same tier is
        /// logged and dropped.
        /// </summary>
        public static Dictionary<string, ModifierDef> AllDefs = new Dictionary<string, ModifierDef>();

        /// <summary>
        /// Holds every def registered with isGeneral set, which covers the hand-made modifiers in
        /// Init but not the per-item or per-artifact ones.
        /// </summary>
        public static readonly HashSet<ModifierDef> AllGeneralDefs = new HashSet<ModifierDef>();


        /// <summary>
        /// Pools hold modifier names, not defs, and each name is resolved against RunDefs when a
        /// modifier is picked. A name here without a RunDefs entry is logged and skipped by
        /// SelectModifier.
        /// </summary>
        public static List<string> generalPositivePool = new List<string>();
        public static List<string> generalNegativePool = new List<string>();
        public static List<string> droneTypePool = new List<string>();
        public static List<string> rarePool = new List<string>();
        public static List<string> chefPool = new List<string>();
        public static List<string> bossPool = new List<string>();
        public static List<string> combatPool = new List<string>();
        public static List<string> healPool = new List<string>();
        public static List<string> utilityPool = new List<string>();
        public static List<string> itemTypePool = new List<string>();

        /// <summary>
        /// Gets one entry per item given an _EnemyItem modifier, and GetPool returns this list for
        /// negative item-pool requests.
        /// </summary>
        public static List<string> enemyItemPool = new List<string>();

        public static List<string> lunarItemPool = new List<string>();
        /// <summary>
        /// Printer modifier names sorted by the source item's tags in TryRegPrinter. An item
        /// normally lands in at most one of the damage, healing and utility lists, while the food
        /// list is checked on its own.
        /// </summary>
        public static List<string> utilityItems = new List<string>();
        public static List<string> healingItems = new List<string>();
        public static List<string> damageItems = new List<string>();
        public static List<string> foodRelatedItems = new List<string>();

        /// <summary>
        /// Game items that received a printer, enemy or lunar modifier respectively. Each item is
        /// added even when Register dropped its def as a same-tier duplicate.
        /// </summary>
        public static HashSet<ItemDef> printerRegisteredDefs = new HashSet<ItemDef>();
        public static HashSet<ItemDef> enemyRegisteredDefs = new HashSet<ItemDef>();
        public static HashSet<ItemDef> lunarRegisteredDefs = new HashSet<ItemDef>();


        /// <summary>
        /// Names banned by default. The printer and enemy lists come from the default value of
        /// their config entries, and the lunar and artifact lists from tier-table entries whose
        /// isDefault flag is false.
        /// </summary>
        public static HashSet<string> printerDefaultBanList = new HashSet<string>();
        public static HashSet<string> enemyDefaultBanList = new HashSet<string>();
        public static HashSet<string> lunarDefaultBanList = new HashSet<string>();
        public static HashSet<string> artifactDefaultBanList = new HashSet<string>();

        /// <summary>
        /// Per-run copies of AllDefs, rebuilt by CreateRunPools; FindModifier refuses to answer
        /// while this is empty.
        /// </summary>
        public static Dictionary<string, ModifierDef> RunDefs = new Dictionary<string, ModifierDef>();
        /// <summary>
        /// Bare lunar item names and artifact names that have no entry in the tier tables below and
        /// so were registered with fallback tiers.
        /// </summary>
        public static HashSet<string> additionalDefs = new HashSet<string>();

        /// <summary>
        /// Tier data for lunar items, keyed by the game item's internal name without the _LunarItem
        /// suffix. TryRegLunar casts the tier number straight to ModifierTier, and
        /// CreateDefaultBanLists reads the isDefault flag.
        /// </summary>
        public static readonly Dictionary<string, ModifierInfo> lunarItemTiers = new Dictionary<string, ModifierInfo>()
        {
            { "LunarTrinket", new ModifierInfo("LunarTrinket", 1, true) },
            { "GoldOnHit", new ModifierInfo("GoldOnHit", 2, true, true) },
            { "RepeatHeal", new ModifierInfo("RepeatHeal", 1, true, true) },
            { "MonstersOnShrineUse", new ModifierInfo("MonstersOnShrineUse", 1, true, true) },
            { "LunarSun", new ModifierInfo("LunarSun", 3, true) },
            { "LunarSpecialReplacement", new ModifierInfo("LunarSpecialReplacement", 3, true) },
            { "RandomlyLunar", new ModifierInfo("RandomlyLunar", 1, true) },
            { "FocusConvergence", new ModifierInfo("FocusConvergence", 1, true, true) },
            { "AutoCastEquipment", new ModifierInfo("AutoCastEquipment", 1, true) },
            { "LunarSecondaryReplacement", new ModifierInfo("LunarSecondaryReplacement", 3, true) },
            { "HalfAttackSpeedHalfCooldowns", new ModifierInfo("HalfAttackSpeedHalfCooldowns", 3, true, true) },
            { "OnLevelUpFreeUnlock", new ModifierInfo("OnLevelUpFreeUnlock", 3, true) },
            { "RandomDamageZone", new ModifierInfo("RandomDamageZone", 1, true) },
            { "TransferDebuffOnHit", new ModifierInfo("TransferDebuffOnHit", 1, true) },
            { "LunarBadLuck", new ModifierInfo("LunarBadLuck", 3, true, true) },
            { "LunarDagger", new ModifierInfo("LunarDagger", 3, true, true) },
            { "HalfSpeedDoubleHealth", new ModifierInfo("HalfSpeedDoubleHealth", 3, true, true) },
            { "LunarUtilityReplacement", new ModifierInfo("LunarUtilityReplacement", 3, true, true) },
            { "ShieldOnly", new ModifierInfo("ShieldOnly", 3, true, true) },
            { "LunarPrimaryReplacement", new ModifierInfo("LunarPrimaryReplacement", 3, true) }
        };


        /// <summary>
        /// Tier data for artifacts, keyed by ArtifactDef.cachedName. TryRegArtifact takes the tier
        /// and isNegative from here, and an artifact not listed falls back to Tier3 and negative.
        /// </summary>
        public static readonly Dictionary<string, ModifierInfo> artifactTiers = new Dictionary<string, ModifierInfo>()
        {
            { "Mystery", new ModifierInfo("Mystery", 2, true, true) },
            { "FriendlyFire", new ModifierInfo("FriendlyFire", 1, true, true) },
            { "Command", new ModifierInfo("Command", 3) },
            { "Delusion", new ModifierInfo("Delusion", 3) },
            { "Devotion", new ModifierInfo("Devotion", 2, true) },
            { "MixEnemy", new ModifierInfo("MixEnemy", 2, true) },
            { "Enigma", new ModifierInfo("Enigma", 3, true) },
            { "MonsterTeamGainsItems", new ModifierInfo("MonsterTeamGainsItems", 1, true) },
            { "WeakAssKnees", new ModifierInfo("WeakAssKnees", 1, true, true) },
            { "Glass", new ModifierInfo("Glass", 3, true) },
            { "EliteOnly", new ModifierInfo("EliteOnly", 3, true, true) },
            { "SingleMonsterType", new ModifierInfo("SingleMonsterType", 2, true) },
            { "RandomSurvivorOnRespawn", new ModifierInfo("RandomSurvivorOnRespawn", 3, true) },
            { "Rebirth", new ModifierInfo("Rebirth", 1) },
            { "Sacrifice", new ModifierInfo("Sacrifice", 3, true, true) },
            { "WispOnDeath", new ModifierInfo("WispOnDeath", 1, true, true) },
            { "Bomb", new ModifierInfo("Bomb", 1, true, true) },
            { "Swarms", new ModifierInfo("Swarms", 1, true, true) },
            { "ShadowClone", new ModifierInfo("ShadowClone", 1, true) },
            { "TeamDeath", new ModifierInfo("TeamDeath", 2, true, true) },
            { "Prestige", new ModifierInfo("Prestige", 1, true) }
        };


        /// <summary>
        /// Kept from Init so LoadSprite can look up icons that are neither Addressables paths nor
        /// game items or artifacts.
        /// </summary>
        private static AssetBundle assetBundle;

        /// <summary>
        /// Rebuilds the catalog in a fixed order: reset AllDefs and the portal pools, refill the
        /// pools with fixed names, register the hand-made modifiers, walk the item and artifact
        /// catalogs for generated ones, then fill the default ban lists. It reads ItemCatalog and
        /// ArtifactCatalog directly, so generated modifiers only appear once those catalogs hold
        /// their entries.
        /// </summary>
        public static void Init(AssetBundle bundle)
        {
            // Stored before any Register call, because every Register loads its sprite through
            // LoadSprite, which may read this bundle.
            assetBundle = bundle;


            // Clearing first lets Init run again without Register hitting its duplicate-name
            // branch for every hand-made def.
            AllDefs.Clear();
            AllGeneralDefs.Clear();

            generalPositivePool.Clear();
            generalNegativePool.Clear();
            itemTypePool.Clear();
            enemyItemPool.Clear();
            lunarItemPool.Clear();
            rarePool.Clear();
            droneTypePool.Clear();
            chefPool.Clear();
            combatPool.Clear();
            healPool.Clear();
            utilityPool.Clear();

            // General


            generalPositivePool.AddRange(new string[]{ });

            // These are the same eight names CreateRunPools restores before it appends negative
            // artifacts and lunar items, so a change here should be mirrored there.
            generalNegativePool.AddRange(new string[] {
                "Doppelganger",
                "SoulCost",
                "VoidEnemies",
                "MoreElites",
                "LunarEnemies",
                "PowerfulElites",
                "OnlyFlying",
                "EnemyItemModifier"
            });

            // Item Type

            itemTypePool.AddRange(new string[]{
                "YellowPrinter",
                "RedPrinter"
            });

            // Each tag pool holds the yellow and red printer variants for that tag plus the
            // matching tag printer modifier.
            combatPool.AddRange(new string[]
            {
                "YellowPrinter_Damage",
                "RedPrinter_Damage",
                "DamagePrinterModifier",
            });
            healPool.AddRange(new string[]
            {
                  "YellowPrinter_Healing",
            "RedPrinter_Healing",
                "HealingPrinterModifier",
            });
            utilityPool.AddRange(new string[]
            {
  "YellowPrinter_Utility",
            "RedPrinter_Utility",
                "UtilityPrinterModifier"
            });



            // Drone portal names: the two boss drone rewards plus the two drone modifiers
            // registered below.
            droneTypePool.AddRange(new string[]
            {
                "DroneBossGreen",
                "DroneBossRed",
                "UpgradeDrones",
                "MoreDrones",
            });

            // Rare starts with only the two boss item rewards. CreateRunPools resets it to these
            // two and then adds positive artifacts and lunar items.
            rarePool.AddRange(new string[]
            {
                "BossRedItem",
                "BossYellowItem",
            });

            // Chef portals draw from the food printer variants and the food printer modifier.
            chefPool.AddRange(new string[]
            {
                "RedPrinter_FoodRelated",
                "YellowPrinter_FoodRelated",
                "FoodRelatedPrinterModifier",
            });

            // The icon argument is an asset-bundle key resolved by LoadSprite. These names are
            // registered before the item loop, so they already sit in AllDefs when the generated
            // per-item defs arrive.
            Register(new ModifierDef("EnemyItemModifier", ModifierTier.Tier1, 1f, true, true), "enemyItemModifierIcon", isGeneral: true);
            Register(new ModifierDef("DamagePrinterModifier", ModifierTier.Tier1, 1f, true), "printerItemModifierIcon", isGeneral: true);
            Register(new ModifierDef("HealingPrinterModifier", ModifierTier.Tier1, 1f, true), "printerItemModifierIcon", isGeneral: true);
            Register(new ModifierDef("UtilityPrinterModifier", ModifierTier.Tier1, 1f, true), "printerItemModifierIcon", isGeneral: true);
            Register(new ModifierDef("FoodRelatedPrinterModifier", ModifierTier.Tier1, 1f, true), "printerItemModifierIcon", isGeneral: true);


            Register(new ModifierDef("Aurelionite", ModifierTier.Tier3), "texBuffAurelioniteBlessingIcon", isGeneral: true);
            // Each boss reward passes an array naming other modifiers. These arrays are not
            // symmetric: BossRedItem lists BossYellowItem and DroneBossGreen, while DroneBossGreen
            // lists only DroneBossRed.
            Register(new ModifierDef("BossRedItem", ModifierTier.Tier3, 1f, false, false, new string[] { "BossYellowItem", "DroneBossGreen" }), "redBossItem", isGeneral: true);
            Register(new ModifierDef("BossYellowItem", ModifierTier.Tier3, 1f, false, false, new string[] { "BossRedItem", "DroneBossGreen" }), "yellowBossItem", isGeneral: true);
            Register(new ModifierDef("DroneBossGreen", ModifierTier.Tier1, 1f, false, false, new string[] { "DroneBossRed" }), "uncommonDroneReward", isGeneral: true);
            Register(new ModifierDef("DroneBossRed", ModifierTier.Tier3, 1f, false, false, new string[] { "DroneBossGreen" }), "legendaryDroneReward", isGeneral: true);

            Register(new ModifierDef("MoreElites", ModifierTier.Tier1, 1f, true, true), "moreElitesIcon", isGeneral: true);
            Register(new ModifierDef("MoreDrones", ModifierTier.Tier1, 1f, true), "texMoreDronesModifier", isGeneral: true);
            // An icon string containing RoR2/ is loaded as an Addressables path instead of from
            // the bundle.
            Register(new ModifierDef("UpgradeDrones", ModifierTier.Tier3, 1f, true), "RoR2/DLC3/UI/texUIdroneupgradeIcon.png", isGeneral: true);

            Register(new ModifierDef("LunarEnemies", ModifierTier.Tier3, 1f, true, true), "RoR2/DLC1/GameModes/InfiniteTowerRun/ITAssets/texITWaveLunarIcon.png", isGeneral: true);
            Register(new ModifierDef("VoidEnemies", ModifierTier.Tier3, 1f, true, true), "RoR2/DLC1/GameModes/InfiniteTowerRun/ITAssets/texITWaveVoidIcon.png", isGeneral: true);

            // The lambda defers availability to the live director at selection time. When no
            // director instance exists, the ?? false makes the modifier unavailable.
            Register(new ModifierDef(
                "YellowPrinter",
                ModifierTier.Tier1,
                1f,
                () => SamplePlugin.StageModifierDirector.instance?.CheckPlayersYellowItem() ?? false,
                true
            ), "yellowPrinter", isGeneral: true);
            Register(new ModifierDef("RedPrinter",
                ModifierTier.Tier1,
                1f,
                () => SamplePlugin.StageModifierDirector.instance?.CheckPlayersRedItem() ?? false,
                true
            ), "redPrinter", isGeneral: true);

            // Each tag variant of the yellow printer uses the same yellow-item check as the plain
            // one. Only the icon differs here, and the tag is chosen later by
            // StageModifierFromDef.
            Register(new ModifierDef(
                "YellowPrinter_Damage",
                ModifierTier.Tier1,
                1f,
                () => SamplePlugin.StageModifierDirector.instance?.CheckPlayersYellowItem() ?? false,
                true
            ), "yellowPrinterDamage", isGeneral: true);
            Register(new ModifierDef(
                "YellowPrinter_Healing",
                ModifierTier.Tier1,
                1f,
                () => SamplePlugin.StageModifierDirector.instance?.CheckPlayersYellowItem() ?? false,
                true
            ), "yellowPrinterHeal", isGeneral: true);
            Register(new ModifierDef(
                "YellowPrinter_Utility",
                ModifierTier.Tier1,
                1f,
                () => SamplePlugin.StageModifierDirector.instance?.CheckPlayersYellowItem() ?? false,
                true
            ), "yellowPrinterUtility", isGeneral: true);
            Register(new ModifierDef(
                "YellowPrinter_FoodRelated",
                ModifierTier.Tier1,
                1f,
                () => SamplePlugin.StageModifierDirector.instance?.CheckPlayersYellowItem() ?? false,
                true
            ), "yellowPrinterFood", isGeneral: true);

            Register(new ModifierDef(
                "RedPrinter_Damage",
                ModifierTier.Tier1,
                1f,
                () => SamplePlugin.StageModifierDirector.instance?.CheckPlayersRedItem() ?? false,
                true
            ), "redPrinterDamage", isGeneral: true);
            Register(new ModifierDef(
                "RedPrinter_Healing",
                ModifierTier.Tier1,
                1f,
                () => SamplePlugin.StageModifierDirector.instance?.CheckPlayersRedItem() ?? false,
                true
            ), "redPrinterHealing", isGeneral: true);
            Register(new ModifierDef(
                "RedPrinter_Utility",
                ModifierTier.Tier1,
                1f,
                () => SamplePlugin.StageModifierDirector.instance?.CheckPlayersRedItem() ?? false,
                true
            ), "redPrinterUtility", isGeneral: true);
            Register(new ModifierDef(
                "RedPrinter_FoodRelated",
                ModifierTier.Tier1,
                1f,
                () => SamplePlugin.StageModifierDirector.instance?.CheckPlayersRedItem() ?? false,
                true
            ), "redPrinterFood", isGeneral: true);

            Register(new ModifierDef("OnlyFlying", ModifierTier.Tier2, 1f, false, true), "onlyFlying", isGeneral: true);
            Register(new ModifierDef("PowerfulElites", ModifierTier.Tier3, 1f, true, true), "tier2ElitesIcon", isGeneral: true);
            // Repair is gated by the director's repair check and Mountain below by its
            // mountain-shrine check; both read false without a director.
            Register(new ModifierDef("Repair", ModifierTier.Tier3, 1f, () => SamplePlugin.StageModifierDirector.instance?.CheckRepairAvailable() ?? false), "repair", isGeneral: true);
            Register(new ModifierDef("WanderingChef", ModifierTier.Tier3, 1f), "RoR2/DLC3/MealPrep/texMealPrepIcon.png", isGeneral: true);

            Register(new ModifierDef(
                "Mountain",
                ModifierTier.Tier1,
                1f,
                () => SamplePlugin.StageModifierDirector.instance?.CheckMountainShrine() ?? false
            ), "mountIcon", isGeneral: true);
            Register(new ModifierDef("SoulCost", ModifierTier.Tier3, 1f, true, true), "RoR2/DLC2/texBuffSoulCostIcon.png", isGeneral: true);
            Register(new ModifierDef("Doppelganger", ModifierTier.Tier2, 1f, true, true), "texAurelioniteIcon", isGeneral: true);

            // Both boss modifiers reuse the repair icon key.
            Register(new ModifierDef("BossAspectModifier", ModifierTier.Tier3, 1f, true, true), "repair", isGeneral: true);
            Register(new ModifierDef("BossSwarmModifier", ModifierTier.Tier3, 1f, true, true), "repair", isGeneral: true);

            // Iterate through all ItemDefs and register printer, enemy and lunar modifiers for them.
            // We cannot use RoR2Content in order to ensure that sotv stuff gets registered as well.
            foreach (var itemDef in ItemCatalog.itemDefs)
            {
                // Skip hidden, untiered and world-unique entries
                if (itemDef.hidden || itemDef.tier == ItemTier.NoTier || itemDef.ContainsTag(ItemTag.WorldUnique)) continue;

                // White and green items that may be copied get a printer modifier. The same item
                // also matches the enemy branch below, so one item can produce two defs.
                if ((itemDef.tier == ItemTier.Tier1 || itemDef.tier == ItemTier.Tier2) && itemDef.DoesNotContainTag(ItemTag.CannotCopy))
                {
                    
                    TryRegPrinter(itemDef);

                }

                // Every tier except Lunar qualifies for an enemy-item modifier, including the boss
                // and void tiers.
                if (itemDef.tier == ItemTier.Tier1 || 
                    itemDef.tier == ItemTier.Tier2 ||
                    itemDef.tier == ItemTier.Tier3 || 
                    itemDef.tier == ItemTier.Boss || 
                    itemDef.tier == ItemTier.VoidTier1 ||
                    itemDef.tier == ItemTier.VoidTier2 ||
                    itemDef.tier == ItemTier.VoidTier3 ||
                    itemDef.tier == ItemTier.VoidBoss)
                {
                   
                    TryRegEnemy(itemDef);
                   
                }

                // Lunar items go only here, and TryRegLunar rechecks the tier on its own.
                if (itemDef.tier == ItemTier.Lunar)
                {
                    
                    TryRegLunar(itemDef);

                }

            }

            // Every artifact in the catalog is registered, including ones absent from
            // artifactTiers, which get fallback values.
            foreach (var artifactDef in ArtifactCatalog.artifactDefs)
            {
                TryRegArtifact(artifactDef);
            }
            // Runs last, after all registration. The ban lists are HashSets, so calling Init again
            // adds no duplicate names.
            CreateDefaultBanLists();


        }

        /// <summary>
        /// Fills the four default ban lists. Lunar and artifact names come from the tier tables
        /// where isDefault is false. Enemy and printer names come from splitting each config
        /// entry's default value, not its current value, on commas.
        /// </summary>
        public static void CreateDefaultBanLists()
        {
            foreach (var _kvp in lunarItemTiers)
            {
                if (!_kvp.Value.isDefault) lunarDefaultBanList.Add(_kvp.Key);
            }
            foreach (var _kvp in artifactTiers)
            {
                if (!_kvp.Value.isDefault) artifactDefaultBanList.Add(_kvp.Key);
            }
            // For a default value of "A, B,,C" the split drops the empty piece, and Trim yields A,
            // B and C.
            foreach (var name in ((string)RiskOfRoutes.bannedEnemyConfig.DefaultValue).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                enemyDefaultBanList.Add(name.Trim());
            }
            foreach (var name in ((string)RiskOfRoutes.bannedPrinterConfig.DefaultValue).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                printerDefaultBanList.Add(name.Trim());
            }

        }

        /// <summary>
        /// Builds RunDefs for a run. Each config entry has the form name=sign=tier, and a sign of -
        /// marks the modifier negative. A def whose name matches an override is stored in RunDefs
        /// as a fresh copy with the new tier and sign. Unmatched defs are stored as the same
        /// instance held in AllDefs.
        /// </summary>
        public static void CreateRunPools()
        {
            // Maps selected modifiers into custom tiers
            // Once done, adds modifiers with config tier values available for current run to RunDefs, that way all other functions works with them

            

            List<DefInfo> moddedLunarsTierConfig = new List<DefInfo>();
            List<DefInfo> moddedArtifactsTierConfig = new List<DefInfo>();
            
            // For the value "Foo=-=2,Bar=+=1" this gives two entries: Foo becomes negative with
            // tier 2 cast to ModifierTier, and Bar positive with tier 1. Any sign other than -
            // counts as positive.
            string[] _moddedLunarsStrings = RiskOfRoutes.moddedLunarsConfig.Value.Split(',', StringSplitOptions.RemoveEmptyEntries);

            foreach (var modString in _moddedLunarsStrings)
            {
                string[] parts = modString.Split("=");
                // Parts after the third are ignored. An entry with fewer than three parts, or with
                // a non-numeric tier, is dropped without a log.
                if (parts.Length < 3 || !int.TryParse(parts[2], out int tier))
                {
                    continue;
                }
                string name = parts[0];
                bool isNegative = parts[1] == "-";
                moddedLunarsTierConfig.Add(new DefInfo { name = name, isNegative = isNegative, tier = (ModifierTier)tier } );

            }

            string[] _moddedArtifactsStrings = RiskOfRoutes.moddedArtifactsConfig.Value.Split(',', StringSplitOptions.RemoveEmptyEntries);

            foreach (var modString in _moddedArtifactsStrings)
            {
                string[] parts = modString.Split("=");
                if (parts.Length < 3 || !int.TryParse(parts[2], out int tier))
                {
                    continue;
                }
                string name = parts[0];
                bool isNegative = parts[1] == "-";
                moddedArtifactsTierConfig.Add(new DefInfo { name = name, isNegative = isNegative, tier = (ModifierTier)tier } );

            }

            // Cleared before refilling, so keys from AllDefs can be added on a later run without a
            // duplicate-key exception.
            RunDefs.Clear();

            // clear this up to change types
            generalNegativePool.Clear();
            // Reset to the base names because the loop below appends negative artifacts and lunar
            // items. Without the reset, names added in an earlier call would stay here even after
            // their override changed sign.
            generalNegativePool.AddRange(new string[] {
                    "Doppelganger",
                    "SoulCost",
                    "VoidEnemies",
                    "MoreElites",
                    "LunarEnemies",
                    "PowerfulElites",
                    "OnlyFlying",
                    "EnemyItemModifier"
            }); 
            
            // Reset for the same reason, since positive artifacts and lunar items are appended to
            // it below.
            rarePool.Clear();
            rarePool.AddRange(new string[]{
                "BossRedItem",
                "BossYellowItem",
            });

            // Go through all the registered defs and apply the config tiers
            foreach (var AllDefKvp in AllDefs)
            {
                var defName = AllDefKvp.Key;
                var modifierDef = AllDefKvp.Value;

                // Check for modded items from the config that we'll use to overwrite the modifiers in the pool tiers
                var moddedArtifact = moddedArtifactsTierConfig.FirstOrDefault(defInfo => defInfo.name == defName);
                // Lunar overrides are written with the bare item name, so the suffix is appended
                // before comparing; Foo=+=3 matches the def named Foo_LunarItem.
                var moddedLunar = moddedLunarsTierConfig.FirstOrDefault(defInfo => (defInfo.name + "_LunarItem") == defName);
                // When both lists match the same def name, the artifact override wins.
                var moddedConfig = moddedArtifact ?? moddedLunar;

                // Without a match the run uses the AllDefs instance itself, so later changes to it
                // show in both dictionaries.
                ModifierDef copyDef = modifierDef;

                // If they match, then change tier of the existing copyDef to the config one
                if (moddedConfig != null)
                {
                    // The copy takes its tier and sign from config and every other listed field
                    // from the registered def, including the availability check, the icon and the
                    // conflict list.
                    copyDef = new ModifierDef(name: defName, tier: moddedConfig.tier, weight: modifierDef.weight, isNegative: moddedConfig.isNegative)
                    {
                        spriteIcon = modifierDef.spriteIcon,
                        isArtifact = modifierDef.isArtifact,
                        isAvailable = modifierDef.isAvailable,
                        isStackable = modifierDef.isStackable,

                        nameToken = modifierDef.nameToken,
                        descriptionToken = modifierDef.descriptionToken,
                        conflictList = modifierDef.conflictList
                    };
                }
             
                // Keys come straight from AllDefs, so each name is added exactly once.
                RunDefs.Add(defName, copyDef);


                // Add artifacts and lunar items to an appropriate pool
                bool isItem = defName.EndsWith("_LunarItem");
                // Only artifacts and lunar items are sorted by sign here; every other def keeps
                // the pool placement made in Init.
                bool isArtifact = copyDef.isArtifact;
                
                if (isArtifact || isItem)
                {
                    // A negative def joins the general negative pool and a positive one the rare
                    // pool, with Contains guarding against duplicates.
                    if (copyDef.isNegative)
                    {
                        if (!generalNegativePool.Contains(defName)) generalNegativePool.Add(defName);
                    }
                    else
                    {
                        if (!rarePool.Contains(defName)) rarePool.Add(defName);
                    }
                }


            }

        }

        /// <summary>
        /// Adds a def to AllDefs with its sprite and localization tokens. A name already present
        /// with the same tier is logged and ignored, so the first def stays; with a different tier
        /// the old entry is removed and the new one takes its place. Artifacts take their tokens
        /// from the ArtifactDef, and plain modifiers get tokens built from the upper-cased name.
        /// Items keep whatever tokens the caller set.
        /// </summary>
        public static void Register(ModifierDef def,  string iconAddress, bool isArtifact = false, bool isItem = false, bool isGeneral = false)
        {
            if (AllDefs.ContainsKey(def.name))
            {
                if (AllDefs[def.name].tier == def.tier)
                {
                    Log.Warning("Trying to register modifier " + def.name + " that already exists and has the same tier, check config");
                    return;
                }
                else
                {
                    Log.Warning("Trying to register modifier " + def.name + " that already exists with the different tier");
                    AllDefs.Remove(def.name);
                }
            }
            // Handle loading Sprites here
            def.spriteIcon = LoadSprite(iconAddress, isArtifact, isItem);
            // The isArtifact argument overwrites whatever the def already carried, so the value
            // passed here is the one that counts.
            def.isArtifact = isArtifact;
            AllDefs.Add(def.name, def);
            // AllGeneralDefs is a HashSet of def instances, so a replacement def is added beside
            // any earlier one rather than swapped in.
            if (isGeneral) AllGeneralDefs.Add(def);

            // Handle localizations
            string nameToken = "";
            string descToken = "";

            if (isArtifact)
            {
                var artifact = ArtifactCatalog.FindArtifactDef(def.name);
                if (artifact != null)
                {
                    nameToken = artifact.nameToken;
                    // TeamDeath gets a short description token in place of its catalog one; every
                    // other artifact uses its own descriptionToken.
                    descToken = (artifact == RoR2Content.Artifacts.TeamDeath) ? "ARTIFACT_DEATH_DESCRIPTION_SHORT" : artifact.descriptionToken;
                    def.nameToken = nameToken;
                    def.descriptionToken = descToken;
                }
                else
                {
                    // When no artifact of that name is found, the def falls back to the same
                    // generated tokens plain modifiers use.
                    Log.Error("StageModifierCatalog: Init - Something went wrong for artifact:" + def.name);

                    // Setup default types
                    nameToken = $"MODIFIER_{def.name.ToUpper()}_NAME";
                    descToken = $"MODIFIER_{def.name.ToUpper()}_DESCRIPTION";
                    def.nameToken = nameToken;
                    def.descriptionToken = descToken;
                }

            }
            
            // Items skip this step, so the item tokens set in TryRegPrinter, TryRegEnemy and
            // TryRegLunar survive. For a plain modifier named MoreElites it yields
            // MODIFIER_MOREELITES_NAME and MODIFIER_MOREELITES_DESCRIPTION.
            if (!isItem && !isArtifact)
            {
                nameToken = $"MODIFIER_{def.name.ToUpper()}_NAME";
                descToken = $"MODIFIER_{def.name.ToUpper()}_DESCRIPTION";
                def.nameToken = nameToken;
                def.descriptionToken = descToken;
            }


        }

        /// <summary>
        ///  Registers item printer modifiers
        /// </summary>
        public static void TryRegPrinter(ItemDef itemDef)
        {
            if (itemDef == null)
            {
                Log.Warning("TryRegPrinter: Tried registering printer item but def is null, check config");
                return;
            }

            // For an item named Foo the modifier is Foo_Printer. StageModifierFromDef and the
            // formatters later cut at the last underscore to get Foo back.
            var printerName = itemDef.name + "_Printer";
            // Printer defs always start at Tier1 with weight 1. The item name doubles as the icon
            // address, so LoadSprite returns the item's pickup icon.
            ModifierDef printerDef = new ModifierDef(printerName, ModifierTier.Tier1, 1f);
            printerDef.nameToken = itemDef.nameToken;
            printerDef.descriptionToken = itemDef.descriptionToken;

            // Register the ModifierDef for the Printer version
            StageModifierCatalog.Register(printerDef, itemDef.name, false, true);

            // Recorded unconditionally, even when Register dropped the def as a same-tier
            // duplicate.
            StageModifierCatalog.printerRegisteredDefs.Add(itemDef);

            // Add to the pool if it's not already in there
            if (!StageModifierCatalog.itemTypePool.Contains(printerName)) StageModifierCatalog.itemTypePool.Add(printerName);

            // Check for input items
            if (itemDef.ContainsTag(ItemTag.Damage) && !StageModifierCatalog.damageItems.Contains(printerName))
            { // Damage Related
                // The tag checks form an else-if chain, so on a first registration an item tagged
                // both Damage and Healing lands only in damageItems. The food check stands apart
                // and can put the same name in a second list.
                StageModifierCatalog.damageItems.Add(printerName);
            }
            else if (itemDef.ContainsTag(ItemTag.Healing) && !StageModifierCatalog.healingItems.Contains(printerName))
            { // Healing Related
                StageModifierCatalog.healingItems.Add(printerName);
            }
            else if (itemDef.ContainsTag(ItemTag.Utility) && !StageModifierCatalog.utilityItems.Contains(printerName))
            { // Utilities
                StageModifierCatalog.utilityItems.Add(printerName);
            }
            if (itemDef.ContainsTag(ItemTag.FoodRelated))
            { // Food Related
                if (!StageModifierCatalog.foodRelatedItems.Contains(printerName)) StageModifierCatalog.foodRelatedItems.Add(printerName);
            }

            // Repeats the earlier pool check, so the name still appears only once.
            if (!StageModifierCatalog.itemTypePool.Contains(printerName)) StageModifierCatalog.itemTypePool.Add(printerName);

        }

        /// <summary>
        ///  Registers enemy item modifiers
        /// </summary>
        public static void TryRegEnemy(ItemDef itemDef)
        {
            if (itemDef == null)
            {
                Log.Warning("TryRegEnemy: Tried registering enemy item but def is null, check config");
                return;
            }

            // The name follows Foo_EnemyItem for an item named Foo, and the def starts at Tier1.
            var enemyName = itemDef.name + "_EnemyItem";
            ModifierDef enemyDef = new ModifierDef(enemyName, ModifierTier.Tier1, 1f, true, true);
            enemyDef.nameToken = itemDef.nameToken;
            enemyDef.descriptionToken = itemDef.descriptionToken;

            // When the name is already registered, the existing def is marked stackable. The
            // Register call below then finds the same Tier1 name, logs a warning and returns, so
            // the earlier def stays in AllDefs.
            if(StageModifierCatalog.AllDefs.TryGetValue(enemyName, out var allEnemyDef))
                    allEnemyDef.isStackable = true;

                // Register the ModifierDef for the enemy version
                StageModifierCatalog.Register(enemyDef, itemDef.name, false, true);

                // Added whether or not Register kept the new def.
                StageModifierCatalog.enemyRegisteredDefs.Add(itemDef);

            // Add to the pool if it's not already in there
            if (!StageModifierCatalog.enemyItemPool.Contains(enemyName)) StageModifierCatalog.enemyItemPool.Add(enemyName);

        }

        /// <summary>
        ///  Registers lunar item modifiers
        /// </summary>
        public static void TryRegLunar(ItemDef itemDef)
        {

            // Set when the item has no entry in lunarItemTiers, so its name can be recorded in
            // additionalDefs.
            bool isAdditional = false;

            if (itemDef == null)
            {
                Log.Warning("TryRegLunar: Tried registering lunar item but def is null, check config");
                return;
            }
            // Guards direct callers; Init only reaches here for Lunar-tier items.
            if (itemDef.tier != ItemTier.Lunar)
            {
                Log.Warning("TryRegLunar: Tried registering non-lunar item " + itemDef.name + " as LunarItemModifier, check config");
                return;
            }

            var lunarItemName = itemDef.name + "_LunarItem";

            ModifierDef lunarItemDef = null;

            // Looked up by the bare item name, while the def itself carries the _LunarItem suffix.
            // An unlisted lunar item falls back to Tier1.
            if (StageModifierCatalog.lunarItemTiers.TryGetValue(itemDef.name, out var info))
                lunarItemDef = new ModifierDef(lunarItemName, (ModifierTier)info.tier, 1f, false, true);
            else
            {
                lunarItemDef = new ModifierDef(lunarItemName, ModifierTier.Tier1, 1f, false, true);
                isAdditional = true;
            }

            lunarItemDef.nameToken = itemDef.nameToken;
            lunarItemDef.descriptionToken = itemDef.descriptionToken;

            // Register the ModifierDef for the lunar version
            StageModifierCatalog.Register(lunarItemDef, itemDef.name, false, true);

            StageModifierCatalog.lunarRegisteredDefs.Add(itemDef); // Used later to purify.


            if (isAdditional)
            {
                // The bare item name is stored here, not the suffixed modifier name.
                StageModifierCatalog.additionalDefs.Add(itemDef.name);
            }

        }

        /// <summary>
        ///  Registers artifact modifiers
        /// </summary>
        public static void TryRegArtifact(ArtifactDef artDef)
        {
            bool isAdditional = false;
            // cachedName serves as the def name, the tier-table key, the icon address and the name
            // passed to the availability check.
            string name = artDef.cachedName;

            ModifierDef artifactDef = null;
            // TeamDeath has its own availability check on the director, and every other artifact
            // passes its name to the general check. Either check reads false while no director
            // instance exists.
            Func<bool> artifactCheck = name == "TeamDeath" ? // Was having a bug with artifact of death when remote client doesn't have it enabled
                    () => SamplePlugin.StageModifierDirector.instance?.CheckArtifactOfDeathAvailable() ?? false : 
                    () => SamplePlugin.StageModifierDirector.instance?.CheckArtifactAvailable(name) ?? false;

            // Listed artifacts take their tier and sign from the table. An unlisted one becomes
            // Tier3, is marked negative and is recorded as additional.
            if (StageModifierCatalog.artifactTiers.TryGetValue(artDef.cachedName, out var info))
                artifactDef = new ModifierDef(artDef.cachedName, (ModifierTier)info.tier, 1f, artifactCheck, false, info.isNegative);
            else
            {
                artifactDef = new ModifierDef(artDef.cachedName, ModifierTier.Tier3, 1f, artifactCheck, false, true);
                isAdditional = true;
            }

            // These tokens are overwritten by Register's artifact branch whenever the catalog
            // lookup by name succeeds.
            artifactDef.nameToken = artDef.nameToken;
            artifactDef.descriptionToken = artDef.descriptionToken;
            artifactDef.isArtifact = true;
           
            // Register the ModifierDef for the artifact
            StageModifierCatalog.Register(artifactDef, name, true);

            if (isAdditional)
            {
                StageModifierCatalog.additionalDefs.Add(artDef.cachedName);
            }

        }

        /// <summary>
        /// Looks names up in RunDefs only, so it returns null for every name until CreateRunPools
        /// has run. A name missing from a filled RunDefs is logged and also yields null.
        /// </summary>
        public static ModifierDef FindModifier(string name)
        {
            if (RunDefs.Keys.Count == 0)
            {
                Log.Error("Run defs are empty");
                return null;
            }

            if (RunDefs.TryGetValue(name, out var mod))
            {
                return mod;
            }
            else
            {
                Log.Warning($"FindModifier: Missing the host modifier with name {name}");
                return null;
            }
        }

        /// <summary>
        /// Maps a modifier name to a new modifier instance. Fixed names map to their own classes,
        /// passing stack where that class takes one. Names containing _Printer, _EnemyItem or
        /// _LunarItem are split to find the game item, and any other name is tried as an artifact.
        /// Null is returned when nothing matches.
        /// </summary>
        public static SamplePlugin.StageModifiers.StageModifier StageModifierFromDef(string def, int stack = 1)
        {
            switch (def)
            {

                // Boss Reward
                case "Aurelionite":
                    return new SamplePlugin.StageModifiers.BossRewardModifiers.AurelioniteModifier();
                case "BossRedItem":
                    return new SamplePlugin.StageModifiers.BossRewardModifiers.BossRedItemModifier();
                case "BossYellowItem":
                    return new SamplePlugin.StageModifiers.BossRewardModifiers.BossYellowItemModifier();
                case "DroneBossGreen":
                    // Both drone rewards share one class and differ only by the isRed flag.
                    return new SamplePlugin.StageModifiers.BossRewardModifiers.DroneBossModifier(isRed: false);
                case "DroneBossRed":
                    return new SamplePlugin.StageModifiers.BossRewardModifiers.DroneBossModifier(isRed: true);
                // Combat
                case "MoreElites":
                    return new SamplePlugin.StageModifiers.CombatModifiers.MoreElitesModifier(stack: stack);
                case "MoreDrones":
                    return new SamplePlugin.StageModifiers.SceneModifiers.MoreDronesModifier(stack: stack);
                case "LunarEnemies":
                    return new SamplePlugin.StageModifiers.CombatModifiers.LunarEnemiesModifier(stack: stack);
                case "VoidEnemies":
                    return new SamplePlugin.StageModifiers.CombatModifiers.VoidEnemiesModifier(stack: stack);
                // The printer variants share two classes and differ only by the ItemTag filter;
                // the plain name uses ItemTag.Any.
                case "YellowPrinter":
                    return new SamplePlugin.StageModifiers.SceneModifiers.YellowPrinterModifier(stack: stack, itemTag: ItemTag.Any);
                case "YellowPrinter_Damage":
                    return new SamplePlugin.StageModifiers.SceneModifiers.YellowPrinterModifier(stack: stack, itemTag: ItemTag.Damage);
                case "YellowPrinter_Healing":
                    return new SamplePlugin.StageModifiers.SceneModifiers.YellowPrinterModifier(stack: stack, itemTag: ItemTag.Healing);
                case "YellowPrinter_Utility":
                    return new SamplePlugin.StageModifiers.SceneModifiers.YellowPrinterModifier(stack: stack, itemTag: ItemTag.Utility);
                case "YellowPrinter_FoodRelated":
                    return new SamplePlugin.StageModifiers.SceneModifiers.YellowPrinterModifier(stack: stack, itemTag: ItemTag.FoodRelated);
                case "RedPrinter":
                    return new SamplePlugin.StageModifiers.SceneModifiers.RedPrinterModifier(stack: stack, itemTag: ItemTag.Any);
                case "RedPrinter_Damage":
                    return new SamplePlugin.StageModifiers.SceneModifiers.RedPrinterModifier(stack: stack, itemTag: ItemTag.Damage);
                case "RedPrinter_Healing":
                    return new SamplePlugin.StageModifiers.SceneModifiers.RedPrinterModifier(stack: stack, itemTag: ItemTag.Healing);
                case "RedPrinter_Utility":
                    return new SamplePlugin.StageModifiers.SceneModifiers.RedPrinterModifier(stack: stack, itemTag: ItemTag.Utility);
                case "RedPrinter_FoodRelated":
                    return new SamplePlugin.StageModifiers.SceneModifiers.RedPrinterModifier(stack: stack, itemTag: ItemTag.FoodRelated);
                case "OnlyFlying":
                    return new SamplePlugin.StageModifiers.CombatModifiers.OnlyFlyingEnemiesModifier();
                case "PowerfulElites":
                    return new SamplePlugin.StageModifiers.CombatModifiers.Tier2ElitesEarlierModifier(stack: stack);
                // Other
                case "Repair":
                    return new SamplePlugin.StageModifiers.OtherModifiers.RepairConsumedItemsModifier();
                case "WanderingChef":
                    return new SamplePlugin.StageModifiers.SceneModifiers.WanderingChefModifier();

                case "Mountain":
                    return new StageModifiers.OtherModifiers.SaveMountainEffectModifier(stack: stack);
                case "SoulCost":
                    return new StageModifiers.SceneModifiers.SoulCostModifier(stack: stack);
                case "Doppelganger":
                    return new StageModifiers.CombatModifiers.DoppelgangerModifier(stack: stack);
                case "UpgradeDrones":
                    return new StageModifiers.OtherModifiers.UpgradeDronesModifier(stack: stack);
                case "BossAspectModifier":
                    return new StageModifiers.CombatModifiers.BossAspectModifier();
                case "BossSwarmModifier":
                    return new StageModifiers.CombatModifiers.BossSwarmModifier();

                // Artifact names from the tier table resolve to a shared ArtifactModifier wrapping
                // the matching content artifact, and stack is not passed on.
                case "FriendlyFire":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.FriendlyFire);
                case "Command":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.Command);
                case "Delusion":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(CU8Content.Artifacts.Delusion);
                case "Devotion":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(CU8Content.Artifacts.Devotion);
                case "MixEnemy":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.MixEnemy);
                case "Enigma":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.Enigma);
                case "MonsterTeamGainsItems":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.MonsterTeamGainsItems);
                case "WeakAssKnees":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.WeakAssKnees);
                case "Glass":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.Glass);
                case "EliteOnly":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.EliteOnly);
                case "SingleMonsterType":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.SingleMonsterType);
                case "RandomSurvivorOnRespawn":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.RandomSurvivorOnRespawn);
                case "Rebirth":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(DLC2Content.Artifacts.Rebirth);
                case "Sacrifice":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.Sacrifice);
                case "WispOnDeath":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.WispOnDeath);
                case "Bomb":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.Bomb);
                case "Swarms":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.Swarms);
                case "ShadowClone":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.ShadowClone);
                case "TeamDeath":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(RoR2Content.Artifacts.TeamDeath);
                case "Mystery":
                    return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(MysteryArtifact.Mystery);
                default:
                    // Here we handle additional types


                    // Printer check
                    if (def.Contains("_Printer"))
                    {
                        // Only the text after the last underscore is cut, so an item whose own
                        // name holds underscores keeps them: Foo_Bar_Printer gives Foo_Bar.
                        int lastUnderscore = def.LastIndexOf('_');
                        string itemName = def.Substring(0, lastUnderscore); // "Omnilaser_NegativeLunar" => "Omnilaser"

                        // An item missing from the catalog is logged and yields null instead of a
                        // modifier.
                        ItemIndex itemIndex = RoR2.ItemCatalog.FindItemIndex(itemName);
                        if (itemIndex == ItemIndex.None)
                        {
                            Log.Error($"Could not find item by the name {itemName}");
                            return null;
                        }

                        // Printer modifiers get no stack, while the enemy branch below passes it
                        // on.
                        return new SamplePlugin.StageModifiers.SceneModifiers.PrinterItemModifier(internalName: itemName);
                    }
                    else if (def.Contains("_EnemyItem"))
                    {
                        int lastUnderscore = def.LastIndexOf('_');
                        string itemName = def.Substring(0, lastUnderscore); // "Omnilaser_NegativeLunar" => "Omnilaser"

                        ItemIndex itemIndex = RoR2.ItemCatalog.FindItemIndex(itemName);
                        if (itemIndex == ItemIndex.None)
                        {
                            Log.Error($"Could not find item by the name {itemName}");
                            return null;
                        }

                        return new SamplePlugin.StageModifiers.CombatModifiers.EnemyItemsModifier(internalName: itemName, stack: stack );
                    }
                    else if (def.Contains("_LunarItem"))
                    {
                        int lastUnderscore = def.LastIndexOf('_');
                        string itemName = def.Substring(0, lastUnderscore); // "Omnilaser_NegativeLunar" => "Omnilaser"

                        ItemIndex itemIndex = RoR2.ItemCatalog.FindItemIndex(itemName);
                        if (itemIndex == ItemIndex.None)
                        {
                            Log.Error($"Could not find lunar item by the name {itemName}");
                            return null;
                        }

                        return new StageModifiers.OtherModifiers.LunarItemsModifier(internalName: itemName);
                    }

                    // Reached for names without any known suffix, which covers artifacts
                    // registered from the catalog but absent from the fixed cases above.
                    var artifactDef = RoR2.ArtifactCatalog.FindArtifactDef(def);

                    if (artifactDef != null)
                    {
                            
                        return new SamplePlugin.StageModifiers.OtherModifiers.ArtifactModifier(artifactDef);
                   
                    }    
                        
                    Log.Error($"Could not find artifact by the name {def}");
                    return null;

            }
        }

        /// <summary>
        /// Resolves an icon in a fixed order. An address containing RoR2/ is loaded through
        /// Addressables, and an artifact name gives the artifact's small selected icon or the
        /// placeholder. An item name gives its pickup icon, otherwise the asset bundle is tried,
        /// and a miss logs a warning and returns the placeholder.
        /// </summary>
        private static Sprite LoadSprite(string address, bool isArtifact, bool isItem)
        {
            if (address.Contains("RoR2/")) 
            {
                // WaitForCompletion blocks until the asset loads, so Register continues with the
                // sprite already set.
                return Addressables.LoadAssetAsync<Sprite>(address).WaitForCompletion();
            }
            else if (isArtifact)
            {
                var artifact = RoR2.ArtifactCatalog.FindArtifactDef(address);
                return artifact != null ? artifact.smallIconSelectedSprite : AssetManager.placeholderIcon;
            }
            else
            {
                // An item name not found in the catalog falls through to the bundle lookup instead
                // of returning early.
                if (isItem)
                {

                    var itemIndex = ItemCatalog.FindItemIndex(address);
                    if (itemIndex != ItemIndex.None) return ItemCatalog.GetItemDef(itemIndex).pickupIconSprite;

                }
                // With no bundle stored, the lookup skips straight to the warning and the
                // placeholder.
                if(assetBundle != null && assetBundle.Contains(address))
                {
                    return assetBundle.LoadAsset<Sprite>(address);
                }
                Log.Warning("Not found sprite for " + address);

                return AssetManager.placeholderIcon; 
            }
        }

        /// <summary>
        /// Returns true for every portal type; the argument is not read.
        /// </summary>
        public static bool isPortalTypeAvailable(RoutePortalType type)
        {
            return true;
        }

        /// <summary>
        /// Builds the display name. Printer, enemy and lunar item modifiers insert the item's
        /// localized name, colored by tier, into a format string. Any other modifier uses its own
        /// name token with a stack suffix.
        /// </summary>
        public static string GetModifierNameFormatted(SamplePlugin.ModifierSync mod, ModifierDef def)
        {
            // A stack of 1 adds nothing, while a stack of 3 appends " - x3". The item branches
            // below return without using this suffix.
            string stackSuffix = mod.stack > 1 ? string.Format(" - x{0}", mod.stack) : "";
            if (def.name.Contains("_Printer") || def.name.Contains("_EnemyItem") || def.name.Contains("_LunarItem"))
            {

                // Find the last underscore and take everything before it
                int lastUnderscore = def.name.LastIndexOf('_');
                string itemName = def.name.Substring(0, lastUnderscore); // "Omnilaser_NegativeLunar" => "Omnilaser"

                // When the item is not found, the raw internal name stays as the label, uncolored.
                ItemIndex itemIndex = RoR2.ItemCatalog.FindItemIndex(itemName);
                var item = RoR2.ItemCatalog.GetItemDef(itemIndex);

                string itemLabel = itemName;
                // Colorize
                if (item != null)
                {
                    string itemTitle = Language.GetString(item.nameToken);
                    string hex = "FFFFFF";
                    // All four void tiers share the void color, and tiers not listed fall back to
                    // white.
                    switch (item.tier)
                    {
                        case ItemTier.Tier1:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.Tier1Item);
                            break;
                        case ItemTier.Tier2:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.Tier2Item);
                            break;
                        case ItemTier.Tier3:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.Tier3Item);
                            break;
                        case ItemTier.Lunar:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.LunarItem);
                            break;
                        case ItemTier.Boss:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.BossItem);
                            break;
                        case ItemTier.VoidTier1:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.VoidItem);
                            break;
                        case ItemTier.VoidTier2:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.VoidItem);
                            break;
                        case ItemTier.VoidTier3:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.VoidItem);
                            break;
                        case ItemTier.VoidBoss:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.VoidItem);
                            break;
                        default:
                            hex = "FFFFFF";
                            break;
                    }

                    itemLabel = $"<color=#{hex}>" + itemTitle + "</color>";
                }

                if (def.name.Contains("_Printer"))
                {
                    return Language.GetStringFormatted("PRINTER_ITEMS_MODIFIER_NAME", itemLabel);
                }
                else if (def.name.Contains("_EnemyItem"))
                {
                    if (item != null)
                    {
                       // The modifier stack is converted to an item count by EnemyItemsModifier,
                       // so the number shown is that count rather than mod.stack. Without an item
                       // def the raw stack is shown instead.
                       int itemStack = SamplePlugin.StageModifiers.CombatModifiers.EnemyItemsModifier.GetItemStack(item, mod.stack);
                        return Language.GetStringFormatted("ENEMY_ITEMS_MODIFIER_NAME", itemLabel, itemStack);
                    }

                    return Language.GetStringFormatted("ENEMY_ITEMS_MODIFIER_NAME", itemLabel, mod.stack);
                }
                else if (def.name.Contains("_LunarItem"))
                {
                    return Language.GetStringFormatted("LUNAR_ITEMS_MODIFIER_NAME", itemLabel);
                }
            }

            return RoR2.Language.GetString(def.nameToken) + stackSuffix;
        }

        /// <summary>
        /// Builds the description the same way as the name for item modifiers, with extra cases.
        /// Lunar items switch text on the director's purify flag, and artifacts are wrapped in the
        /// cWorldEvent style. Doppelganger inserts a cooldown string derived from the stack.
        /// </summary>
        public static string GetModifierDescriptionFormatted(SamplePlugin.ModifierSync mod, ModifierDef def)
        {
            string stackSuffix = mod.stack > 1 ? string.Format(" - x{0}", mod.stack) : "";
            if (def.name.Contains("_Printer") || def.name.Contains("_EnemyItem") || def.name.Contains("_LunarItem"))
            {

                // Find the last underscore and take everything before it
                int lastUnderscore = def.name.LastIndexOf('_');
                string itemName = def.name.Substring(0, lastUnderscore); // "Omnilaser_NegativeLunar" => "Omnilaser"

                ItemIndex itemIndex = RoR2.ItemCatalog.FindItemIndex(itemName);
                var item = RoR2.ItemCatalog.GetItemDef(itemIndex);

                string itemLabel = itemName;
                // Colorize
                if (item != null)
                {
                    string itemTitle = Language.GetString(item.nameToken);
                    string hex = "FFFFFF";
                    switch (item.tier)
                    {
                        case ItemTier.Tier1:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.Tier1Item);
                            break;
                        case ItemTier.Tier2:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.Tier2Item);
                            break;
                        case ItemTier.Tier3:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.Tier3Item);
                            break;
                        case ItemTier.Lunar:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.LunarItem);
                            break;
                        case ItemTier.Boss:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.BossItem);
                            break;
                        case ItemTier.VoidTier1:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.VoidItem);
                            break;
                        case ItemTier.VoidTier2:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.VoidItem);
                            break;
                        case ItemTier.VoidTier3:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.VoidItem);
                            break;
                        case ItemTier.VoidBoss:
                            hex = ColorCatalog.GetColorHexString(ColorCatalog.ColorIndex.VoidItem);
                            break;
                        default:
                            hex = "FFFFFF";
                            break;
                    }

                    itemLabel = $"<color=#{hex}>" + itemTitle + "</color>";
                }

                if (def.name.Contains("_Printer"))
                {
                    return Language.GetStringFormatted("PRINTER_ITEMS_MODIFIER_DESCRIPTION", itemLabel);
                }
                else if (def.name.Contains("_EnemyItem"))
                {
                    if (item != null)
                    {
                        int itemStack = SamplePlugin.StageModifiers.CombatModifiers.EnemyItemsModifier.GetItemStack(item, mod.stack);
                        return Language.GetStringFormatted("ENEMY_ITEMS_MODIFIER_DESCRIPTION", itemLabel, itemStack);
                    }

                    return Language.GetStringFormatted("ENEMY_ITEMS_MODIFIER_DESCRIPTION", itemLabel, mod.stack);
                }
                else if (def.name.Contains("_LunarItem")) {

                    // The director instance is read without a null check, so this branch needs a
                    // live director.
                    if(SamplePlugin.StageModifierDirector.instance.purifyLunarItemModifier)
                    {
                        return Language.GetStringFormatted("LUNAR_ITEMS_MODIFIER_DESCRIPTION_PURIFY", itemLabel);
                    }

                    return Language.GetStringFormatted("LUNAR_ITEMS_MODIFIER_DESCRIPTION_DEFAULT", itemLabel);
                }
            } else
            {
                if (def.isArtifact)
                {
                    // Artifact descriptions carry no stack suffix.
                    return $"<style=cWorldEvent>" +
                        $"{Language.GetStringFormatted(def.descriptionToken)}" +
                        $"</style>";
                } else if (def.name == "Doppelganger")
                {
                    // The cooldown text depends on mod.stack, and the stack suffix is not appended
                    // here.
                    string formattedCooldown = StageModifiers.CombatModifiers.DoppelgangerModifier.GetCooldownString(mod.stack);
                    return Language.GetStringFormatted("MODIFIER_DOPPELGANGER_DESCRIPTION", formattedCooldown);
                }
            }
            // Other modifiers append the stack suffix after their localized description.
            return RoR2.Language.GetString(def.descriptionToken) + stackSuffix;
        }

        /// <summary>
        /// Picks the name pool for a portal. Negative requests return the enemy item pool when
        /// isItemPool is set, bossPool for MoonTeleporter and FalseSon, and the general negative
        /// pool otherwise. Positive requests switch on the portal type, with Colossus drawing a
        /// random pool and unlisted types using itemTypePool. The live list is returned, so a
        /// caller that edits it changes the catalog.
        /// </summary>
        public static List<string> GetPool(RoutePortalType routePortalType, bool isNegative = false, bool isItemPool  = false)
        {
            if (isNegative)
            {
                if (isItemPool) {
                    return enemyItemPool;
                } else if (routePortalType == RoutePortalType.MoonTeleporter || routePortalType == RoutePortalType.FalseSon) return bossPool;
                else return generalNegativePool;
            }
            else
            {
                switch (routePortalType)
                {
                    case RoutePortalType.ItemType:
                        return itemTypePool;
                    case RoutePortalType.DroneType:
                        return droneTypePool;
                    case RoutePortalType.Rare:
                        return rarePool;
                    case RoutePortalType.Combat:
                        return combatPool;
                    case RoutePortalType.Heal:
                        return healPool;
                    case RoutePortalType.Utility:
                        return utilityPool;
                    case RoutePortalType.ChefType:
                        return chefPool;
                    case RoutePortalType.Colossus:
                        return GetRandomPool();
                    case RoutePortalType.FalseSon:
                        return bossPool;
                    case RoutePortalType.MoonTeleporter:
                        return bossPool;
                    default:
                        return itemTypePool;

                }
            }
        }

        /// <summary>
        /// Chooses uniformly among five positive pools with the run's stage RNG, so the pick
        /// follows that RNG's state.
        /// </summary>
        public static List<string> GetRandomPool()
        {
            List<string>[] availablePools = { droneTypePool, rarePool, combatPool, healPool, utilityPool };
            List<string> pool = Run.instance.stageRng.NextElementUniform<List<string>>(availablePools);
            // pool[0] is read for the log, so the chosen list must hold at least one name.
            Log.Info("GetRandomPool: For collosus got random pool with " + pool[0]);
            return pool;
        }

        /// <summary>
        /// Draws one def for a portal from typePool at the given tier. A name is skipped when it is
        /// banned, absent from RunDefs or not currently available. The rest qualify at exactly the
        /// wanted tier, or at a lower tier if stackable. The pick is weighted by each def's weight
        /// using the stage RNG; with no candidates the ban list is logged and null returned.
        /// </summary>
        public static ModifierDef SelectModifier(HashSet<string> banned, RoutePortalType portalType, ModifierTier tier, List<string> typePool)
        {
            // An empty pool is only logged; the loop then adds nothing and the method returns null
            // below.
            if (typePool.Count == 0) 
            {
                Log.Warning($"{nameof(SelectModifier)}: Couldnt get pool for portal type - {portalType}");
            }
            else
            {
                Log.Info($"{nameof(SelectModifier)}: {portalType} - Got pool with {typePool.Count} modifiers");
            }

            var selection = new WeightedSelection<ModifierDef>();


            foreach (var _name in typePool)
            {
                if (banned.Contains(_name)) continue;

                var mod = FindModifier(_name);

                if (mod == null)
                {
                    Log.Error("SelectModifier: Returning null for name " + _name);
                    continue;
                }

                // isAvailable is evaluated here on every draw, so the result reflects the
                // director's state at this moment.
                if (!mod.isAvailable())
                {
                    continue;
                }

                // Tiers compare by their underlying enum values, so a stackable def whose tier
                // value is below the requested one also qualifies.
                if (mod.tier == tier || (mod.tier < tier && mod.isStackable))
                {
                    selection.AddChoice(mod, mod.weight);
                }
            }

            if (selection.Count > 0)
            {
                // The normalized float from stageRng is mapped onto the summed weights. With two
                // choices weighted 1 and 1, each has even odds.
                return selection.Evaluate(Run.instance.stageRng.nextNormalizedFloat);

            }
            else
            {
                Log.Warning($"{nameof(SelectModifier)}: Selection is empty for Type: {portalType}, Tier: {tier}, banlist:");
                foreach (var ban in banned) { Log.Warning("\t" + ban); }
                return null;
            }
        }

    }
}
