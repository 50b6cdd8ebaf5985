/*
 * Bootstraps the mod under BepInEx. Awake binds the config entries and mirrors most of them into
 * the in-game options menu, builds two network prefabs, loads the asset bundle that sits beside
 * the plugin DLL, and starts the UI, catalog, artifact, expansion, soul-cost and item subsystems
 * in a fixed order. When the game reports it has loaded, PopulateLists turns comma-separated
 * config strings into the public static HashSets of banned and modded definitions. OpenPopoutMenu
 * builds or reuses one toggle panel per category and hands it a definition list, the matching
 * static ban set and the config entries tied to that category. Update adds server-only debug
 * hotkeys while debugging is enabled.
 */
using BepInEx;
using BepInEx.Configuration;
using R2API;
using RiskOfOptions;
using RiskOfOptions.Options;
using RiskOfOptions.OptionConfigs;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Networking;

using RoR2.ExpansionManagement;
using System.IO;
using static UnityEngine.UI.GridLayoutGroup;

using SamplePlugin;
using RiskOfRoutes.UI;
using RiskOfRoutes.ModSupport;
using RiskOfRoutes.StageModifiers;
using RiskOfRoutes.Items;

namespace RiskOfRoutes
{
    /// <summary>
    /// Hard dependencies must be present or BepInEx will not load this plugin, and they load before
    /// it. The soft dependency only orders loading when a plugin with exactly that GUID string is
    /// installed; otherwise this plugin still loads.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.items", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("LordVGames-CleanestHud-2.0.2", BepInDependency.DependencyFlags.SoftDependency)]
    
    public class RiskOfRoutes : BaseUnityPlugin
    {
        /// <summary>
        /// BepInEx identifies the plugin by this GUID and names its config file after it, so
        /// changing it would start a fresh config file and drop every saved setting.
        /// </summary>
        public const string PluginGUID = "dalreria.RiskOfRoutes";
        public const string PluginAuthor = "dalreria";
        public const string PluginName = "RiskOfRoutes";
        public const string PluginVersion = "1.1.1";

        /// <summary>
        /// Bound in BindConfig with a default of 4 and offered in the menu as a slider from 3 to 5.
        /// </summary>
        public static ConfigEntry<int> routeMapWidth;
        public static ConfigEntry<bool> showIntermissionNodes;
        public static ConfigEntry<string> tier1Artifacts;
        public static ConfigEntry<string> tier2Artifacts;
        public static ConfigEntry<string> tier3Artifacts;
        public static ConfigEntry<bool> allowMysteryArtifact;
        public static ConfigEntry<bool> allowChaosArtifact;
        public static ConfigEntry<bool> allowCommandArtifact;
        public static ConfigEntry<bool> allowDeathArtifact;
        public static ConfigEntry<bool> allowDelusionArtifact;
        public static ConfigEntry<bool> allowDevotionArtifact;
        public static ConfigEntry<bool> allowDissonanceArtifact;
        public static ConfigEntry<bool> allowEnigmaArtifact;
        public static ConfigEntry<bool> allowEvolutionArtifact;
        public static ConfigEntry<bool> allowFrailtyArtifact;
        public static ConfigEntry<bool> allowGlassArtifact;
        public static ConfigEntry<bool> allowHonorArtifact;
        public static ConfigEntry<bool> allowKinArtifact;
        public static ConfigEntry<bool> allowMetamorphosisArtifact;
        public static ConfigEntry<bool> allowRebirthArtifact;
        public static ConfigEntry<bool> allowSacrificeArtifact;
        public static ConfigEntry<bool> allowSoulArtifact;
        public static ConfigEntry<bool> allowSpiteArtifact;
        public static ConfigEntry<bool> allowSwarmsArtifact;
        public static ConfigEntry<bool> allowVengeanceArtifact;

        /// <summary>
        /// When true, the soul cost curse is described as applying across all players rather than
        /// per player.
        /// </summary>
        public static ConfigEntry<bool> soulCostCurseShared;

        /// <summary>
        /// These are whole numbers read as percent or seconds per modifier stack, so the default 33
        /// means 33 percent, and doppelStackTime's default of 30 means 30 seconds.
        /// </summary>
        public static ConfigEntry<int> droneStackPercent;
        public static ConfigEntry<int> doppelStackTime;
        public static ConfigEntry<int> elitesStackPercent;
        public static ConfigEntry<int> lunarStackPercent;
        public static ConfigEntry<int> voidStackPercent;
        public static ConfigEntry<int> soulCostStackPercent;
        public static ConfigEntry<int> tier2ElitesStackPercent;


        public static ConfigEntry<ItemPoolOptions> printerItemPool;
        public static ConfigEntry<ItemPoolOptions> enemyItemPool;
        /// <summary>
        /// Filled by PopulateLists from the matching comma-separated config strings. Each set keeps
        /// only names that resolved in a game or mod catalog, and as HashSets they collapse
        /// repeated names. OpenPopoutMenu passes the same set instances to the popout controller
        /// rather than copies.
        /// </summary>
        public static HashSet<string> bannedModifierDefs = new HashSet<string>();
        public static HashSet<string> bannedArtifactDefs = new HashSet<string>();
        public static HashSet<string> bannedPrinterItems = new HashSet<string>();
        public static HashSet<string> bannedEnemyItems = new HashSet<string>();
        public static HashSet<string> bannedLunarDefs = new HashSet<string>();
        /// <summary>
        /// Parsed from "name=sign=tier" entries in moddedArtifactsConfig and moddedLunarsConfig.
        /// Each entry becomes a DefInfo carrying the name, a negative flag and a ModifierTier.
        /// </summary>
        public static HashSet<DefInfo> moddedArtifactsInfo = new HashSet<DefInfo>();
        public static HashSet<DefInfo> moddedLunarsInfo = new HashSet<DefInfo>();

        public static ConfigEntry<bool> canAppearWithAIBlacklisted;
        public static ConfigEntry<bool> enemyItemsModifierCanStack;
        public static ConfigEntry<bool> enemyItemsAllowBoss;
        public static ConfigEntry<bool> enemyItemsAllowVoid;

        /// <summary>
        /// Per-tier item counts for enemy items. The defaults are 5 common, 3 uncommon, 1 legendary
        /// and 1 boss.
        /// </summary>
        public static ConfigEntry<int> commonDefaultStack;
        public static ConfigEntry<int> uncommonDefaultStack;
        public static ConfigEntry<int> legendaryDefaultStack;
        public static ConfigEntry<int> bossDefaultStack;

        /// <summary>
        /// Per-tier extra stack amounts, bound as plain integer fields. The chance that gates them,
        /// chanceForExtra, defaults to 0.
        /// </summary>
        public static ConfigEntry<int> commonExtraRange;
        public static ConfigEntry<int> uncommonExtraRange;
        public static ConfigEntry<int> legendaryExtraRange;
        public static ConfigEntry<int> bossExtraRange;
        public static ConfigEntry<int> chanceForExtra;

        public static ConfigEntry<ItemPoolOptions> lunarItemPool;
        public static ConfigEntry<string> tier1LunarItems;
        public static ConfigEntry<string> tier2LunarItems;
        public static ConfigEntry<string> tier3LunarItems;
        /// <summary>
        /// When true, the lunar item granted by the lunar modifier is described as turning into a
        /// pearl at stage end.
        /// </summary>
        public static ConfigEntry<bool> lunarTurnToPearl;


        /// <summary>
        /// Gates the hotkeys in Update; with this off, Update returns at once.
        /// </summary>
        public static ConfigEntry<bool> allowDebug;
        public static ConfigEntry<bool> enableFalseSonReward;
        /// <summary>
        /// These are static auto-properties rather than fields. Callers read them the same way,
        /// through .Value.
        /// </summary>
        public static ConfigEntry<bool> useUniqueDestinations { get; set; }
        public static ConfigEntry<bool> teleporterUseRandomMods { get; set; }
        public static ConfigEntry<bool> modifiersCanBeBanned { get; set; }
        public static ConfigEntry<int> punishmentTimeMinutes { get; set; }
        public static ConfigEntry<bool> negativeStackPunishment { get; set; }
        public static ConfigEntry<bool> cleanestHudCompat { get; set; }


        public static ConfigEntry<bool> usePortalMaterial { get; set; }
        public static ConfigEntry<bool> usePositiveNegativeColors { get; set; }
        public static ConfigEntry<bool> usePortalTypeColors { get; set; }
        public static ConfigEntry<bool> showPortalDestination { get; set; }

        /// <summary>
        /// Panel size is a percentage with a default of 95; icon size defaults to 100.
        /// </summary>
        public static ConfigEntry<int> routeMapSize { get; set; }
        public static ConfigEntry<int> routeMapIconSize { get; set; }
        public static ConfigEntry<bool> routePanelShowsOnlyNames { get; set; }


        /// <summary>
        /// Stored through the MapOrientation enum. BepInEx writes enum settings by member name, so
        /// renaming a member would invalidate values already saved.
        /// </summary>
        public static ConfigEntry<MapOrientation> punishmentBarOrientation { get; set; }
        public static ConfigEntry<CleanestHUDOptions> cleanestHudOption { get; set; }
        public static ConfigEntry<bool> hologramsAreColored { get; set; }
        public static ConfigEntry<Color> punishmentBarColor { get; set; }



        /// <summary>
        /// Pool choices for item-based modifiers. Like the other enums, these persist by name in
        /// the config file.
        /// </summary>
        public enum ItemPoolOptions
        {
            Default,
            VanillaEntire,
            Entire,
            None
        }
        /// <summary>
        /// Used as the value type of punishmentBarOrientation.
        /// </summary>
        public enum MapOrientation
        {
            Vertical,
            Horizontal
        }
        /// <summary>
        /// Used as the value type of cleanestHudOption, which chooses where the route map sits when
        /// the HUD compatibility mode is active.
        /// </summary>
        public enum CleanestHUDOptions
        {
            BottomCenter,
            BottomRight
        }
        /// <summary>
        /// Network prefab holding an Inventory, a TeamFilter and an
        /// EnemyInfoPanelInventoryProvider. This gives a team a networked inventory that the enemy
        /// info panel can display.
        /// </summary>
        public static GameObject networkedInventoryPrefab;
        /// <summary>
        /// Network prefab carrying StageModifierDirector and MyNetworkComponent. It is handed to
        /// RoutesExpansion.InitializeExpansion during Awake.
        /// </summary>
        internal static GameObject CentralNetworkObject;
        private static GameObject _centralNetworkObjectSpawned;


        /// <summary>
        /// Raw comma-separated lists under the Debugging section. PopulateLists parses them into
        /// the HashSets above, and OpenPopoutMenu passes them to the popout as its configString or
        /// moddedConfig.
        /// </summary>
        public static ConfigEntry<string> bannedModifierConfig;
        public static ConfigEntry<string> bannedArtifactConfig;
        public static ConfigEntry<string> bannedPrinterConfig;
        public static ConfigEntry<string> bannedEnemyConfig;
        public static ConfigEntry<string> bannedLunarConfig;
        public static ConfigEntry<string> moddedArtifactsConfig;
        public static ConfigEntry<string> moddedLunarsConfig;
        /// <summary>
        /// Runs once when BepInEx loads the plugin. The order matters: config before subsystems,
        /// network prefabs before the expansion that receives one, and the asset bundle before
        /// anything that reads AssetManager.
        /// </summary>
        public void Awake()
        {
            // Binding comes first so every ConfigEntry used below and in the subsystems started
            // here already exists.
            BindConfig();

            // Hands the BepInEx logger to Log so the Log.Info and Log.Warning calls that follow
            // have a sink.
            Log.Init(Logger);

            // A throwaway template that carries only a NetworkIdentity. Both prefabs below are
            // cloned from it.
            GameObject tmpGo = new GameObject("tmpGo");
            tmpGo.AddComponent<NetworkIdentity>();
            // The false argument skips network registration inside InstantiateClone.
            // RegisterNetworkPrefab runs explicitly afterwards, once the components are attached,
            // so the registered prefab already has its full component set.
            CentralNetworkObject = PrefabAPI.InstantiateClone(tmpGo, "somethingUnique", false);
            CentralNetworkObject.AddComponent<SamplePlugin.StageModifierDirector>();
            CentralNetworkObject.AddComponent<MyNetworkComponent>();
            PrefabAPI.RegisterNetworkPrefab(CentralNetworkObject);
            // Cloned from the same template, so this copy starts with only the NetworkIdentity;
            // the components added to CentralNetworkObject went onto that clone, not onto tmpGo.
            networkedInventoryPrefab = PrefabAPI.InstantiateClone(tmpGo, "monsterInventory", false);
            networkedInventoryPrefab.AddComponent<Inventory>();
            networkedInventoryPrefab.AddComponent<TeamFilter>();
            networkedInventoryPrefab.AddComponent<EnemyInfoPanelInventoryProvider>();
            PrefabAPI.RegisterNetworkPrefab(networkedInventoryPrefab);
            // Both prefabs are independent clones, so the template is no longer needed.
            UnityEngine.Object.Destroy(tmpGo);
            // Info.Location is the plugin DLL path, so the bundle file named riskofroutes must sit
            // in the same folder as the DLL.
            string assetBundlePath = Path.Combine(Path.GetDirectoryName(Info.Location), "riskofroutes");
            AssetBundle bundle = AssetBundle.LoadFromFile(assetBundlePath);
            // AssetManager has to be initialized before ModUIManager and before SetModIcon reads
            // AssetManager.modIcon below.
            AssetManager.Initialize(bundle);
            ModUIManager.Initialize();

            // Deferred until the game has finished loading, when game catalogs and the other
            // plugins are available. The lambda captures the local bundle so the catalog can load
            // its assets from it later.
            RoR2.RoR2Application.onLoad += () => {
                // The compatibility hooks are installed only if the soft-dependency HUD mod
                // reports itself enabled at load time; otherwise this just logs.
                if (ModSupport.CleanestHudCompat.enabled) {
                    Log.Info("Cleanest hud enabled");
                    CleanestHudCompat.Hooks();
                }
                else {
                    Log.Info("NOt enabled");
                }
                // Builds StageModifierCatalog, which both PopulateLists and OpenPopoutMenu read.
                StageModifierCatalog.Init(bundle);
            };
            // Subscribed after the lambda above. A multicast delegate runs its handlers in
            // subscription order, so StageModifierCatalog.AllDefs exists before PopulateLists
            // checks banned modifier names against it.
            RoR2.RoR2Application.onLoad += PopulateLists;
            MysteryArtifact.InitializeArtifact();
            // Receives the network prefab built above, which is why the prefab is created earlier
            // in Awake.
            RoutesExpansion.InitializeExpansion(CentralNetworkObject);
            SoulCostController.Initialize();
            // Depends on AssetManager.Initialize having run, since it reads the loaded mod icon.
            ModSettingsManager.SetModIcon(AssetManager.modIcon);
            ModSettingsManager.SetModDescription("Risk Of Routes. Mod that adds routing system and run map to the game.");
            ModItemsManager.InitializeItems();
        }
        /// <summary>
        /// Runs at game load. Each config string is split on commas with empty pieces dropped, and
        /// each piece is trimmed; for example "A, B,,C" yields "A", "B" and "C". A name is added to
        /// its set only when the relevant catalog knows it, so misspelled names are ignored. The
        /// sets are only added to here, never cleared.
        /// </summary>
        private void PopulateLists() {
            var bannedModifierToList = bannedModifierConfig.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            foreach (var def in bannedModifierToList) {
                Log.Info("\t" + def);
                // Modifier names are checked against the keys of StageModifierCatalog.AllDefs,
                // which is why that catalog must be built first.
                if (StageModifierCatalog.AllDefs.ContainsKey(def))
                    bannedModifierDefs.Add(def);
            }
            var bannedArtifactList = bannedArtifactConfig.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            foreach (var def in bannedArtifactList) {
                Log.Info("\t" + def);
                // Artifact names are resolved with ArtifactCatalog.FindArtifactDef, so they must
                // match artifact def names rather than display names.
                if (ArtifactCatalog.FindArtifactDef(def) != null)
                    bannedArtifactDefs.Add(def);
            }
            var printerBanList = bannedPrinterConfig.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            foreach (var name in printerBanList) {
                Log.Info("\t" + name);
                // Of the item lists, only the printer list logs a warning for a name the
                // ItemCatalog cannot resolve. The enemy and lunar lists below drop unknown names
                // silently.
                if (ItemCatalog.FindItemIndex(name) != ItemIndex.None) {
                    bannedPrinterItems.Add(name);
                }
                else {
                    Log.Warning("Couldnt find the def by " + name);
                }
            }
            var bannedEnemyItemMods = bannedEnemyConfig.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            foreach (var name in bannedEnemyItemMods) {
                if (ItemCatalog.FindItemIndex(name) != ItemIndex.None) {
                    bannedEnemyItems.Add(name);
                }
            }
            var bannedLunarList = bannedLunarConfig.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            foreach (var name in bannedLunarList) {
                if (ItemCatalog.FindItemIndex(name) != ItemIndex.None) {
                    RiskOfRoutes.bannedLunarDefs.Add(name);
                }
            }
            // Logs every loaded content pack identifier, which helps when writing modded names
            // into the lists.
            Log.Info("Content manager");
            foreach (var v in ContentManager.allLoadedContentPacks) {
                Log.Info("\t" + v.identifier);
            }
            // Each modded entry has the form name=sign=tier. For example "MyArtifact=-=2" gives
            // name "MyArtifact", isNegative true and tier (ModifierTier)2.
            var modArtifacts = moddedArtifactsConfig.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();

            foreach(var item in modArtifacts) {
                var info = item.Split('=');
                // An entry with fewer than three parts, or with a third part that is not an
                // integer, such as "MyArtifact=+=x", is skipped. Parts after the third are
                // ignored. The sign must be exactly "-" with no spaces to count as negative, and
                // any other sign means positive. The integer is cast to ModifierTier as given.
                if (info.Length < 3 || !int.TryParse(info[2], out int tierIndex)) continue;
                moddedArtifactsInfo.Add(new DefInfo() {
                    name = info[0],
                    isNegative = info[1] == "-",
                    tier = (ModifierTier)tierIndex
                });
            }
            // Same name=sign=tier format and skip rules as the modded artifact list, feeding
            // moddedLunarsInfo.
            var modLunar = moddedLunarsConfig.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();

            foreach (var item in modLunar) {
                var info = item.Split('=');
                if (info.Length < 3 || !int.TryParse(info[2], out int tierIndex)) continue;

                moddedLunarsInfo.Add(new DefInfo() {
                    name = info[0],
                    isNegative = info[1] == "-",
                    tier = (ModifierTier)tierIndex
                });
            }
        }
        /// <summary>
        /// Each Config.Bind is followed by AddOption so the in-game menu edits the same ConfigEntry
        /// that the code reads. The section and key strings identify entries in the config file, so
        /// changing either binds a new entry and leaves the user's old value behind.
        /// </summary>
        private void BindConfig() {
            useUniqueDestinations = Config.Bind("General", "Unique Destinations", true, "Makes each route portal have unique scene as destination, otherwise they might repeat.");
            ModSettingsManager.AddOption(new CheckBoxOption(useUniqueDestinations));
            teleporterUseRandomMods = Config.Bind("General", "Teleporter Use Random mods", true, "Makes the teleporter use random modifiers of spawned route portals after interacting with it, set false if you want it to not have any stage modifiers.");
            ModSettingsManager.AddOption(new CheckBoxOption(teleporterUseRandomMods));
            modifiersCanBeBanned = Config.Bind("General", "Modifiers Can Be Banned", true, "Prevents some of the stage modifiers appearing on the next stage, if they were active on the current stage.");
            ModSettingsManager.AddOption(new CheckBoxOption(modifiersCanBeBanned));
            routeMapWidth = Config.Bind("General", "Route Map Width", 4, "Width of the map created at the start of each loop.");
            // The slider config limits only what the menu offers. The entry itself is bound
            // without an acceptable range, so a hand-edited config file can still hold other
            // values.
            ModSettingsManager.AddOption(new IntSliderOption(routeMapWidth, new IntSliderConfig { min = 3, max = 5 }));
            negativeStackPunishment = Config.Bind("General", "Time Spent Punishment", true, "Adds one negative stack per punishment. Punishment is given by spending too much time on current stage, by default it's 8 minutes.");
            ModSettingsManager.AddOption(new CheckBoxOption(negativeStackPunishment));
            // Paired with negativeStackPunishment: the toggle enables the penalty, and this sets
            // the minutes on a stage per negative stack, from 1 to 20 in the menu with a default
            // of 8.
            punishmentTimeMinutes = Config.Bind("General", "Punishment Time", 8, "Adds one negative stack per punishment, punishment is given by spending too much time on current stage, by default it's 8 minutes.");
            ModSettingsManager.AddOption(new IntSliderOption(punishmentTimeMinutes, new IntSliderConfig { min = 1, max = 20 }));

            usePositiveNegativeColors = Config.Bind("Visual", "Use Positive/Negative colors", true, "Makes bubbles on portals red and green, otherwise they are just blue.");
            ModSettingsManager.AddOption(new CheckBoxOption(usePositiveNegativeColors));
            usePortalTypeColors = Config.Bind("Visual", "Portal Color Type", true, "Portal color is changed according to its node type, otherwise they are just blue.");
            ModSettingsManager.AddOption(new CheckBoxOption(usePortalTypeColors));
            routeMapSize = Config.Bind("Visual", "Route Map Panel Size", 95, "Size of Route Map panel in percents.");
            ModSettingsManager.AddOption(new IntSliderOption(routeMapSize));
            routeMapIconSize = Config.Bind("Visual", "Route Map Icons Size", 100, "Size of icons on Route Map panel.");
            ModSettingsManager.AddOption(new IntSliderOption(routeMapIconSize));
            showIntermissionNodes = Config.Bind("Visual", "Show Intermission Nodes", true, "Shows nodes for intermission stages.");
            ModSettingsManager.AddOption(new CheckBoxOption(showIntermissionNodes));
            routePanelShowsOnlyNames = Config.Bind("Visual", "Route Panel Shows Only Names", false, "Makes route portal panel show only names of modifiers. Use if descriptions seem too cluttered.");
            ModSettingsManager.AddOption(new CheckBoxOption(routePanelShowsOnlyNames));


            // ChoiceOption builds its dropdown from the enum's members.
            punishmentBarOrientation = Config.Bind("Visual", "Punishment Bar Orientation", MapOrientation.Vertical, "Orientation of punishment bar.");
            ModSettingsManager.AddOption(new ChoiceOption(punishmentBarOrientation));
            punishmentBarColor = Config.Bind("Visual", "Punishment Bar Color", Color.red, "Color of punishment bar.");
            ModSettingsManager.AddOption(new ColorOption(punishmentBarColor));
            hologramsAreColored = Config.Bind("Visual", "Holograms Are Colored", true, "Makes teleporter holograms colored according to active modifiers, otherwise they are just blue.");
            ModSettingsManager.AddOption(new CheckBoxOption(hologramsAreColored));
            // This toggle and the position choice below only affect layout when the
            // soft-dependency HUD mod is present.
            cleanestHudCompat = Config.Bind("Visual", "Cleanest HUD Compat", true, "Disable if you encounter any bugs with CleanestHUD mod");
            ModSettingsManager.AddOption(new CheckBoxOption(cleanestHudCompat));

            cleanestHudOption = Config.Bind("Visual", "CleanestHUD Position", CleanestHUDOptions.BottomCenter, "Position of route map with CleanestHUD mod.");
            ModSettingsManager.AddOption(new ChoiceOption(cleanestHudOption));
            usePortalMaterial = Config.Bind("Visual", "WIP Use Scene Material", false, "[WIP] Sets destination scene portrait as a portal texture.");
            ModSettingsManager.AddOption(new CheckBoxOption(usePortalMaterial));

            droneStackPercent = Config.Bind("Modifier Options", "Drone Increase", 33, "Percent per stack of initial scene director budget, used only to spawn additional drones. By default it's 33%.");
            ModSettingsManager.AddOption(new IntFieldOption(droneStackPercent));
            elitesStackPercent = Config.Bind("Modifier Options", "Elite Increase", 33, "Percent of elite discount for director. By default it's 33%.");
            ModSettingsManager.AddOption(new IntFieldOption(elitesStackPercent));
            doppelStackTime = Config.Bind("Modifier Options", "Doppelganger Decrease", 30, "Cooldown reduction with one stack in seconds. By default it's 30s.");
            ModSettingsManager.AddOption(new IntFieldOption(doppelStackTime));
            lunarStackPercent = Config.Bind("Modifier Options", "Lunar Enemies Discount", 15, "Discount on lunar enemies in percents for more than one stack. By default it's 15%.");
            ModSettingsManager.AddOption(new IntFieldOption(lunarStackPercent));
            voidStackPercent = Config.Bind("Modifier Options", "Void Enemies Discount", 15, "Discount on void enemies in percents for more than one stack. By default it's 15%.");
            ModSettingsManager.AddOption(new IntFieldOption(voidStackPercent));
            tier2ElitesStackPercent = Config.Bind("Modifier Options", "Post-Loop Elites Increase", 15, "Discount on tier2 elites in percents for more than one stack. By default it's 15%.");
            ModSettingsManager.AddOption(new IntFieldOption(tier2ElitesStackPercent));

            soulCostStackPercent = Config.Bind("Modifier Options", "Soul Cost Increase", 2, "Percents added to hp curse for stack. By default it's 2%.");
            ModSettingsManager.AddOption(new IntFieldOption(soulCostStackPercent));
            soulCostCurseShared = Config.Bind("Modifier Options", "Soul Cost Curse Shared", false, "Soul Cost curse is shared between all players.");
            ModSettingsManager.AddOption(new CheckBoxOption(soulCostCurseShared));


            // These buttons hold no config of their own; each opens a popout. The first string
            // passed to OpenPopoutMenu is the panel type key and must exactly match a branch
            // there, or the panel opens with an empty list.
            ModSettingsManager.AddOption(new GenericButtonOption("Toggle White Printer Items", "Printer Items", "Use it if you want to ban items from appearing in printer item modifier, by default all registered items are used", "Open Menu", () => OpenPopoutMenu("whitePrinterItems", "Printer Items", "Toggle White Items")));
            ModSettingsManager.AddOption(new GenericButtonOption("Toggle Green Printer Items", "Printer Items", "Use it if you want to ban items from appearing in printer item modifier, by default all registered items are used", "Open Menu", () => OpenPopoutMenu("greenPrinterItems", "Printer Items", "Toggle Green Items")));

            ModSettingsManager.AddOption(new GenericButtonOption("Toggle Stage Modifiers", "StageModifier Toggle", "Use it if you want to ban certain stage modifiers from appearing", "Open Menu", () => OpenPopoutMenu("stageModifiersGeneral", "Stage Modifiers", "Toggle Stage Modifiers")));
            ModSettingsManager.AddOption(new GenericButtonOption("Toggle Artifact Modifiers", "Artifact Toggle", "Configure what vanilla artifacts are available as ArtifactModifier", "Open Menu", () => OpenPopoutMenu("vanillaArtifacts", "Vanilla Artifacts", "Toggle Artifacts")));
            ModSettingsManager.AddOption(new GenericButtonOption("Configure Modded Artifacts", "Artifact Toggle", "Configure what modded artifacts are available as ArtifactModifier. You can also choose their tier and if they are positive or negative. Positive artifact modifier appears on the 'Rare' node", "Open Menu", () => OpenPopoutMenu("moddedArtifacts", "Modded artifacts", "Configure their type, tier and pos/negative")));

            ModSettingsManager.AddOption(new GenericButtonOption("Toggle White Enemy Items", "Enemy Items", "Configure stuff in here", "Open menu", () => OpenPopoutMenu("enemyWhiteItems", "Enemy White Items", "Toggle enemy white items")));
            ModSettingsManager.AddOption(new GenericButtonOption("Toggle Green Enemy Items", "Enemy Items", "Configure stuff in here", "Open menu", () => OpenPopoutMenu("enemyGreenItems", "Enemy Green Items", "Toggle enemy green items")));
            ModSettingsManager.AddOption(new GenericButtonOption("Toggle Red Enemy Items", "Enemy Items", "Configure stuff in here", "Open menu", () => OpenPopoutMenu("enemyRedItems", "Enemy Red Items", "Toggle enemy red items")));
            ModSettingsManager.AddOption(new GenericButtonOption("Toggle Yellow Items", "Enemy Items", "Configure stuff in here", "Open Menu", () => OpenPopoutMenu("enemyYellowItems", "Enemy Yellow Items", "Toggle enemy yellow items")));
            ModSettingsManager.AddOption(new GenericButtonOption("Toggle Void Items", "Enemy Items", "Configure stuff in here", "Open Menu", () => OpenPopoutMenu("enemyVoidItems", "Enemy Void Items", "Toggle enemy void items")));
            ModSettingsManager.AddOption(new GenericButtonOption("Toggle AIBlacklisted Items", "Enemy Items", "Configure stuff in here", "Open Menu", () => OpenPopoutMenu("enemyBlacklistedItems", "Enemy AIBlacklisted", "Toggle AIBlacklisted")));

            // Per-tier enemy item counts and extras, kept as integer fields except the chance,
            // which is a slider.
            commonDefaultStack = Config.Bind("Enemy Items", "Common Default Stack", 5, "Default amount per stack.");
            ModSettingsManager.AddOption(new IntFieldOption(commonDefaultStack));
            uncommonDefaultStack = Config.Bind("Enemy Items", "Uncommon Default Stack", 3, "Default amount per stack.");
            ModSettingsManager.AddOption(new IntFieldOption(uncommonDefaultStack));
            legendaryDefaultStack = Config.Bind("Enemy Items", "Legendary Default Stack", 1, "Default amount per stack.");
            ModSettingsManager.AddOption(new IntFieldOption(legendaryDefaultStack));
            bossDefaultStack = Config.Bind("Enemy Items", "Boss Default Stack", 1, "Default amount per stack.");
            ModSettingsManager.AddOption(new IntFieldOption(bossDefaultStack));
            chanceForExtra = Config.Bind("Enemy Items", "Chance For Extra", 0, "Chance for enemy items to have extra stacks.");
            ModSettingsManager.AddOption(new IntSliderOption(chanceForExtra));
            commonExtraRange = Config.Bind("Enemy Items", "Common Extra Range", 3, "Amount of item stacks added as extra.");
            ModSettingsManager.AddOption(new IntFieldOption(commonExtraRange));
            uncommonExtraRange = Config.Bind("Enemy Items", "Uncommon Extra Range", 2, "Amount of item stacks added as extra.");
            ModSettingsManager.AddOption(new IntFieldOption(uncommonExtraRange));
            legendaryExtraRange = Config.Bind("Enemy Items", "Legendary Extra Range", 1, "Amount of item stacks added as extra.");
            ModSettingsManager.AddOption(new IntFieldOption(legendaryExtraRange));
            bossExtraRange = Config.Bind("Enemy Items", "Boss Extra Range", 1, "Amount of item stacks added as extra.");
            ModSettingsManager.AddOption(new IntFieldOption(bossExtraRange));

            // Single toggle for the lunar modifier; which lunar items are allowed is set through
            // the two buttons below.
            lunarTurnToPearl = Config.Bind("Lunar Items", "Purify At The End", true, "By default the lunar item given by the modifier is turned into a pearl at the end of the stage.");
            ModSettingsManager.AddOption(new CheckBoxOption(lunarTurnToPearl));

            ModSettingsManager.AddOption(new GenericButtonOption("Toggle Lunar Items", "Lunar Items", "Configure what vanilla lunar items are available as modifier", "Open Menu", () => OpenPopoutMenu("vanillaLunar", "Vanilla Artifacts", "Use to ban")));
            ModSettingsManager.AddOption(new GenericButtonOption("Configure Modded Lunars", "Lunar Items", "Configure what modded lunar items are available as ArtifactModifier. You can also choose their tier.", "Open Menu", () => OpenPopoutMenu("moddedLunar", "Modded artifacts", "Configure their type, tier and pos/negative")));


            allowDebug = Config.Bind("Debugging", "Enable debugging", false, "For debugging purposes.");
            ModSettingsManager.AddOption(new CheckBoxOption(allowDebug));
            enableFalseSonReward = Config.Bind("Debugging", "Enable reward", false, "WIP False Son now drops new item. False Son's Heart applies Aurelinite Modifier on every stage.");
            ModSettingsManager.AddOption(new CheckBoxOption(enableFalseSonReward));
            // Stores the comma-separated ban list for stage modifiers; it starts empty, so no
            // modifier is banned until the user adds names.
            bannedModifierConfig = Config.Bind("Debugging", "BannedModifierConfig", "", "Banned modifier defs separated by comma.");
            // The defaults are artifact def names that ArtifactCatalog.FindArtifactDef resolves in
            // PopulateLists; names that do not resolve are dropped there.
            bannedArtifactConfig = Config.Bind("Debugging", "BannedArtifactConfig", "Command, Delusion, Devotion, MixEnemy, Enigma, MonsterTeamGainsItems, Glass, SingleMonsterType, RandomSurvivorOnRespawn, Rebirth, ShadowClone, Prestige", "Banned modifier defs separated by comma.");
            bannedPrinterConfig = Config.Bind("Debugging", "BannedPrinterConfig", "", "Banned modifier defs separated by comma.");
            // The defaults are item def names resolved through ItemCatalog.FindItemIndex, so
            // spelling must match internal item names.
            bannedEnemyConfig = Config.Bind("Debugging", "BannedEnemyConfig", "BearVoid, BleedOnHitVoid, ChainLightningVoid, CloverVoid, CritGlassesVoid, ElementalRingVoid, EquipmentMagazineVoid, ExplodeOnDeathVoid, ExtraLifeVoid, MissileVoid, MushroomVoid, SlowOnHitVoid, VoidMegaCrabItem, ArtifactKey, BeetleGland, BleedOnHitAndExplode, FireballsOnHit, Knurl, LightningStrikeOnHit, MinorConstructOnKill, NovaOnLowHealth, ParentEgg, Pearl, PowerPyramid, RoboBallBuddy, ShinyPearl, ShockDamageAura, SiphonOnLowHealth, SprintWisp, TitanGoldDuringTP, AlienHead, ArmorReductionOnHit, BarrierOnOverHeal, Behemoth, BoostAllStats, BounceNearby, CaptainDefenseMatrix, Clover, CritDamage, ExtraLife, GhostOnKill, Icicle, ImmuneToDebuff, IncreaseHealing, LaserTurbine, MeteorAttackOnHighDamage, MoreMissile, NovaOnHeal, PermanentDebuffOnHit, Plant, RandomEquipmentTrigger, SharedSuffering, StunAndPierce, UtilitySkillMagazine", "Banned modifier defs separated by comma.");
            bannedLunarConfig = Config.Bind("Debugging", "BannedLunarConfig", "LunarTrinket, LunarSun, LunarSpecialReplacement, RandomlyLunar, AutoCastEquipment, LunarSecondaryReplacement, OnLevelUpFreeUnlock, RandomDamageZone, TransferDebuffOnHit, LunarPrimaryReplacement", "Banned modifier defs separated by comma.");
            // The key string is used as written; these two entries hold the name=sign=tier lists
            // parsed into moddedArtifactsInfo and moddedLunarsInfo.
            moddedArtifactsConfig = Config.Bind("Debugging", "ModdedArtifactConfing", "", "Banned modifier defs separated by comma.");
            moddedLunarsConfig = Config.Bind("Debugging", "ModdedLunarConfig", "", "Banned modifier defs separated by comma.");


            // Exposes the raw list strings as text fields, so they can be edited directly as well
            // as through the popouts.
            ModSettingsManager.AddOption(new StringInputFieldOption(bannedModifierConfig));
            ModSettingsManager.AddOption(new StringInputFieldOption(bannedArtifactConfig));
            ModSettingsManager.AddOption(new StringInputFieldOption(bannedPrinterConfig));
            ModSettingsManager.AddOption(new StringInputFieldOption(bannedEnemyConfig));
            ModSettingsManager.AddOption(new StringInputFieldOption(bannedLunarConfig));
            ModSettingsManager.AddOption(new StringInputFieldOption(moddedArtifactsConfig));
            ModSettingsManager.AddOption(new StringInputFieldOption(moddedLunarsConfig));

        }

        /// <summary>
        /// Opens the toggle panel for one category. The type string both names the panel object
        /// under the global canvas and selects which definitions, ban set and config entries it
        /// gets. title and desc become the panel's header tokens, and checkboxShowInfo is forced to
        /// true by the artifact and lunar branches.
        /// </summary>
        private void OpenPopoutMenu(string type, string title, string desc, bool checkboxShowInfo = false)
        {
            GameObject canvasObject = ModUIManager.globalCanvas;
            // Without the global canvas there is nowhere to attach the panel, so nothing opens.
            if (canvasObject == null)
            {
                Log.Warning("Global canvas is null, cant attach panel");
                return;
            }
            GameObject globalPopout = null;
            // Panels are found by child name, so each type key maps to at most one panel that is
            // reused on later opens.
            var existingObject = canvasObject.transform.Find(type);
            if (existingObject == null)
            {
                Log.Info("Creatring for the first time - " + type);

                // worldPositionStays false makes the panel take its layout from the canvas instead
                // of keeping the prefab's world position.
                globalPopout = GameObject.Instantiate<GameObject>(AssetManager.CreatePopoutPrefab(), canvasObject.transform, false);
                globalPopout.name = type;
                globalPopout.SetActive(true);
            }
            else
            {
                globalPopout = existingObject.gameObject;
            }
            // The prefab is expected to carry RoutesPopoutController, and without it the panel
            // cannot be filled.
            RoutesPopoutController controller = globalPopout.GetComponent<RoutesPopoutController>();
            if (controller == null)
            {
                Log.Error("HGPopout panel is nuull");
                return;
            }
            // Header text and the info flag are reapplied on every open, including when an
            // existing panel is reused.
            controller.title.token = title;
            controller.subtitle.token = desc;
            controller.checkboxShowInfo = checkboxShowInfo;
            RectTransform container = controller.container;

            // Defaults used when no branch matches: empty sets and the printer config entry for
            // both configString and moddedConfig. The branches below are separate if statements,
            // but the type keys are distinct, so at most one of them runs.
            var banList = new HashSet<string>();
            var configString = bannedPrinterConfig;
            var moddedList = new HashSet<DefInfo>();
            var moddedConfig = bannedPrinterConfig;
            var defList = new HashSet<DefInfo>();
            if (type == "whitePrinterItems")
            {
                // Only tier-1 defs from the printer registry are listed here, while the ban set
                // and config entry are shared with the green printer panel.
                foreach (var def in StageModifierCatalog.printerRegisteredDefs.Where(def => def.tier == ItemTier.Tier1))
                {
                    defList.Add(new DefInfo(def));
                }
                banList = bannedPrinterItems;
                configString = bannedPrinterConfig;
                controller.cycleOption = PopoutCycleOption.Default;
                controller.defaultBanList = StageModifierCatalog.printerDefaultBanList;
            }

            if (type == "greenPrinterItems")
            {
                foreach (var def in StageModifierCatalog.printerRegisteredDefs.Where(def => def.tier == ItemTier.Tier2))
                {
                    defList.Add(new DefInfo(def));
                }
                banList = bannedPrinterItems;
                configString = bannedPrinterConfig;
                controller.cycleOption = PopoutCycleOption.Default;
                controller.defaultBanList = StageModifierCatalog.printerDefaultBanList;
            }
            if (type == "enemyWhiteItems")
            {
                // The enemy white, green, red, yellow and void panels all leave out
                // AIBlacklist-tagged items, which are listed only in the blacklisted panel. All
                // six enemy panels share bannedEnemyItems and bannedEnemyConfig.
                foreach (var def in StageModifierCatalog.enemyRegisteredDefs.Where(def => def.tier == ItemTier.Tier1 && def.DoesNotContainTag(ItemTag.AIBlacklist)))
                {
                    defList.Add(new DefInfo(def));
                }
                banList = bannedEnemyItems;
                configString = bannedEnemyConfig;
                controller.cycleOption = PopoutCycleOption.Default;
                controller.defaultBanList = StageModifierCatalog.enemyDefaultBanList;
            }
            if (type == "enemyGreenItems")
            {
                foreach (var def in StageModifierCatalog.enemyRegisteredDefs.Where(def => def.tier == ItemTier.Tier2 && def.DoesNotContainTag(ItemTag.AIBlacklist)))
                {
                    defList.Add(new DefInfo(def));
                }
                banList = bannedEnemyItems;
                configString = bannedEnemyConfig;
                controller.cycleOption = PopoutCycleOption.Default;
                controller.defaultBanList = StageModifierCatalog.enemyDefaultBanList;
            }
            if (type == "enemyRedItems")
            {
                foreach (var def in StageModifierCatalog.enemyRegisteredDefs.Where(def => def.tier == ItemTier.Tier3 && def.DoesNotContainTag(ItemTag.AIBlacklist)))
                {
                    defList.Add(new DefInfo(def));
                }
                banList = bannedEnemyItems;
                configString = bannedEnemyConfig;
                controller.cycleOption = PopoutCycleOption.Default;
                controller.defaultBanList = StageModifierCatalog.enemyDefaultBanList;
            }
            if (type == "enemyYellowItems")
            {
                foreach (var def in StageModifierCatalog.enemyRegisteredDefs.Where(def => def.tier == ItemTier.Boss && def.DoesNotContainTag(ItemTag.AIBlacklist)))
                {
                    defList.Add(new DefInfo(def));
                }
                banList = bannedEnemyItems;
                configString = bannedEnemyConfig;
                controller.cycleOption = PopoutCycleOption.Default;
                controller.defaultBanList = StageModifierCatalog.enemyDefaultBanList;
            }
            if (type == "enemyVoidItems")
            {
                // Void items across all four void tiers go into a single panel.
                foreach (var def in StageModifierCatalog.enemyRegisteredDefs.Where(def => (def.tier == ItemTier.VoidTier1 || def.tier == ItemTier.VoidTier2 || def.tier == ItemTier.VoidTier3 || def.tier == ItemTier.VoidBoss) && def.DoesNotContainTag(ItemTag.AIBlacklist)))
                {
                    defList.Add(new DefInfo(def));
                }
                banList = bannedEnemyItems;
                configString = bannedEnemyConfig;
                controller.cycleOption = PopoutCycleOption.Default;
                controller.defaultBanList = StageModifierCatalog.enemyDefaultBanList;
            }
            if (type == "enemyBlacklistedItems")
            {
                foreach (var def in StageModifierCatalog.enemyRegisteredDefs.Where(def => def.ContainsTag(ItemTag.AIBlacklist)))
                {
                    defList.Add(new DefInfo(def));
                }
                banList = bannedEnemyItems;
                configString = bannedEnemyConfig;
                controller.cycleOption = PopoutCycleOption.Default;
                controller.defaultBanList = StageModifierCatalog.enemyDefaultBanList;
            }
            // This branch sets no defaultBanList, so the controller keeps whatever default list it
            // already held.
            if (type == "stageModifiersGeneral")
            {
                foreach (var def in StageModifierCatalog.AllGeneralDefs)
                {
                    defList.Add(new DefInfo(def));
                }
                banList = bannedModifierDefs;
                configString = bannedModifierConfig;
                controller.cycleOption = PopoutCycleOption.Default;
            }
            if (type == "vanillaArtifacts")
            {
                // Builds rows from the vanilla artifact tier table, then overwrites each row's
                // tier and negative flag with the values stored in that table.
                foreach (var key in StageModifierCatalog.artifactTiers.Keys) {
                    var defInfo = new DefInfo(ArtifactCatalog.FindArtifactDef(key));
                    ModifierInfo modifierInfo = StageModifierCatalog.artifactTiers[key];
                    defInfo.tier = (ModifierTier)modifierInfo.tier;
                    defInfo.isNegative = modifierInfo.isNegative;
                    defList.Add(defInfo);
                }
                banList = bannedArtifactDefs;
                configString = bannedArtifactConfig;
                controller.cycleOption = PopoutCycleOption.Default;
                controller.checkboxShowInfo = true;
                controller.defaultBanList = StageModifierCatalog.artifactDefaultBanList;
            }
            if (type == "moddedArtifacts")
            {
                // Every artifact whose cachedName is not a key of the vanilla tier table counts as
                // modded here. The cycle option All allows the full range of choices, and the row
                // settings go to moddedArtifactsInfo and moddedArtifactsConfig.
                foreach (var artifactDef in ArtifactCatalog.artifactDefs)
                {
                    if (!StageModifierCatalog.artifactTiers.Keys.Contains(artifactDef.cachedName))
                        defList.Add(new DefInfo(artifactDef));
                }
                banList = bannedArtifactDefs;
                configString = bannedArtifactConfig;
                controller.cycleOption = PopoutCycleOption.All;
                moddedList = moddedArtifactsInfo;
                moddedConfig = moddedArtifactsConfig;
            }
            if (type == "vanillaLunar")
            {
                // Like the vanilla artifacts branch, but rows come from the lunar item tier table,
                // with item defs resolved by name through ItemCatalog.
                foreach (var key in StageModifierCatalog.lunarItemTiers.Keys)
                {
                    var defInfo = new DefInfo(ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex(key)));
                    ModifierInfo modifierInfo = StageModifierCatalog.lunarItemTiers[key];
                    defInfo.tier = (ModifierTier)modifierInfo.tier;
                    defInfo.isNegative = modifierInfo.isNegative;
                    defList.Add(defInfo);
                }
                banList = bannedLunarDefs;
                configString = bannedLunarConfig;
                controller.moddedList = moddedLunarsInfo;
                controller.cycleOption = PopoutCycleOption.Default;
                controller.checkboxShowInfo = true;
                controller.defaultBanList = StageModifierCatalog.lunarDefaultBanList;
            }
            if (type == "moddedLunar")
            {
                // Registered lunar item defs whose name is not in the vanilla lunar table are
                // treated as modded. The cycle option here is Negative rather than All.
                foreach (var itemDef in StageModifierCatalog.lunarRegisteredDefs)
                {
                    if (!StageModifierCatalog.lunarItemTiers.Keys.Contains(itemDef.name))
                        defList.Add(new DefInfo(itemDef));
                }
                banList = bannedLunarDefs;
                configString = bannedLunarConfig;
                controller.moddedList = moddedLunarsInfo;
                controller.cycleOption = PopoutCycleOption.Negative;

                moddedList = moddedLunarsInfo;
                moddedConfig = moddedLunarsConfig;
            }

            

            // The chosen lists are handed over at the end. The ban sets are the same instances as
            // the static fields, not copies.
            controller.defList = defList;
            controller.banList = banList;
            controller.configString = configString;
            controller.moddedList = moddedList;
            controller.moddedConfig = moddedConfig;
            // Rows are built only when the panel is first created; reopening an existing panel
            // keeps its rows and only refreshes the fields set above.
            if (existingObject == null) controller.Populate();
        }

        /// <summary>
        /// Shaped as a hook around GameEndReportPanelController.SetDisplayData. The original runs
        /// first so the vanilla report is built, then the route map panel is moved into the stats
        /// scroll content, with worldPositionStays false so it takes that content's layout.
        /// </summary>
        private static void AddToStats(On.RoR2.UI.GameEndReportPanelController.orig_SetDisplayData orig, RoR2.UI.GameEndReportPanelController self, RoR2.UI.GameEndReportPanelController.DisplayData newDisplayData)
        {
            orig.Invoke(self, newDisplayData);
            Transform content = self.transform.Find("SafeArea (JUICED)/BodyArea/StatsAndChatArea/StatsContainer/Stats Body/ScrollView/Viewport/Content");
            if (content != null)
                Log.Info("Found it");
            ModUIManager.routeMapPanel.transform.SetParent(content, false);
            Log.Info("Found it set");
        }

        /// <summary>
        /// Debug hotkeys act only when debugging is enabled and this instance is the server, so
        /// clients pressing the keys do nothing.
        /// </summary>
        private void Update() {
            if (!allowDebug.Value) return;
            if (!NetworkServer.active) return;
            if (Input.GetKeyDown(KeyCode.F2)) {
                // Uses the first player's body position as the anchor for spawning the route
                // portals.
                UnityEngine.Transform t = PlayerCharacterMasterController.instances[0].master.GetBodyObject().transform;
                RoutesExpansion.SpawnRoutePortals(t.position);
            }
            if (Input.GetKeyDown(KeyCode.F4)) {
                UnityEngine.Transform t = PlayerCharacterMasterController.instances[0].master.GetBodyObject().transform;
                Log.Info($"Pplayer pressed F2. Spawning our custom item at coordinates {t.position}");
                // Drops the falseSonBless item as a pickup droplet at the player's position,
                // launched along the player's forward direction at 20 units.
                RoR2.PickupDropletController.CreatePickupDroplet(RoR2.PickupCatalog.FindPickupIndex(ModItemsManager.falseSonBless.itemIndex), t.position, t.forward * 20f);
            }
        }
    }
}
