/*
 * Registers developer console commands that run on the server. Most of them only log the state of
 * the stage modifier system: catalog pools, run definitions, banned sets, synced and reserved
 * modifiers, and route nodes. Others log game catalogs such as artifacts, items, elite tiers and
 * monster cards. The commands share no state with each other and read only
 * StageModifierDirector.instance, StageModifierCatalog's static collections and the RiskOfRoutes
 * config. A smaller group changes the live run: it sets the punish stack, replaces the route map,
 * grants items or gold, charges the teleporter, or spawns portals and shrines. Most of these check
 * both the allowDebug config entry and NetworkServer.active first. Several inspection commands
 * read the director without a null check, so they expect a run to be in progress.
 */
using BepInEx.Bootstrap;
using HG;
using RoR2;
using RiskOfRoutes.StageModifiers;
using SamplePlugin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RiskOfRoutes.Helpers
{
    /// <summary>
    /// Holds only static command methods and declares no fields or Unity callbacks, so no instance
    /// of this component carries any state the commands depend on.
    /// </summary>
    public class CommandHelper : MonoBehaviour
    {
        /// <summary>
        /// Dumps the config-side artifact and lunar info lists as they were loaded, whether or not
        /// each entry was registered or banned. It needs no director, so it also works outside a
        /// run.
        /// </summary>
        [ConCommand(commandName = "configDefs", flags = ConVarFlags.ExecuteOnServer, helpText = "Get next stages")]
        static void CCGetModdedConfig(ConCommandArgs args)
        {
            Log.Info($"Config artifact defs");
            foreach (var def in RiskOfRoutes.moddedArtifactsInfo)
            {
                Log.Info($"\tDef: {def.name} - Tier:{def.tier} - isNegative:{def.isNegative}");
            }
            Log.Info($"Config lunar defs");
            foreach (var def in RiskOfRoutes.moddedLunarsInfo)
            {
                Log.Info($"\tDef: {def.name} - Tier:{def.tier} - isNegative:{def.isNegative}");
            }
        }

        [ConCommand(commandName = "availableArtifacts", flags = ConVarFlags.ExecuteOnServer, helpText = "Get next stages")]
        static void CCArtifactsAvailable(ConCommandArgs args)
        {
            // Returns without output when no director exists, such as before a run starts, because
            // the run ban set lives on the director.
            if (StageModifierDirector.instance == null) return;
            Log.Info($"Artifacts available");
            foreach (var artifactDef in ArtifactCatalog.artifactDefs)
            {
                // Artifacts are looked up in RunDefs by their bare cached name, while the lunar
                // command below adds a suffix to build its key.
                string rollName = artifactDef.cachedName;
                bool isBanned = StageModifierDirector.instance.bannedModifiersRun.Contains(rollName);
                // RunDefs holds only the defs for this run. A vanilla artifact missing from it
                // logs a warning instead of being skipped, so catalog entries the mod never
                // registered stay visible.
                if (StageModifierCatalog.RunDefs.TryGetValue(rollName, out var def))
                {
                    string banned = isBanned ? "Banned" : "Available";
                    string negOrPos = def.isNegative ? "Negative" : "Positive";
                    Log.Info($"{banned} {rollName} - Tier: {def.tier} - Type: {negOrPos}");
                }
                else
                {
                    Log.Warning($"Not registered {rollName}");
                }

            }
        }

        [ConCommand(commandName = "availableLunars", flags = ConVarFlags.ExecuteOnServer, helpText = "Get next stages")]
        static void CCLunarsAvailable(ConCommandArgs args)
        {
            if (StageModifierDirector.instance == null) return;
            Log.Info($"Lunars available");
            // Iterates the mod's registered lunar defs rather than the game's item catalog, so
            // only lunars the catalog knows about are listed.
            foreach (var lunarDef in StageModifierCatalog.lunarRegisteredDefs)
            {
                // The lookup key is the def name plus "_LunarItem"; a def named Foo becomes
                // Foo_LunarItem. If that key is not in RunDefs, the entry logs "Not registered".
                string rollName = lunarDef.name + "_LunarItem";
                bool isBanned = StageModifierDirector.instance.bannedModifiersRun.Contains(rollName);
                if (StageModifierCatalog.RunDefs.TryGetValue(rollName, out var def))
                {
                    string banned = isBanned ? "Banned" : "Available";
                    string negOrPos = def.isNegative ? "Negative" : "Positive";
                    Log.Info($"{banned} {rollName} - Tier: {def.tier} - Type: {negOrPos}");
                }
                else
                {
                    Log.Warning($"Not registered {rollName}");
                }
            }
        }

        [ConCommand(commandName = "runPools", flags = ConVarFlags.ExecuteOnServer, helpText = "Get next stages")]
        static void CCRunPools(ConCommandArgs args)
        {
            if (StageModifierDirector.instance == null) return;
            Log.Info("active general negative pool:");
            // Run-banned names are skipped first. Names that pass the ban check but are missing
            // from RunDefs are dropped silently, with no warning like the one the availability
            // commands give.
            foreach (var name in StageModifierCatalog.generalNegativePool)
            {
                if (StageModifierDirector.instance.bannedModifiersRun.Contains(name))
                    continue;
                if (StageModifierCatalog.RunDefs.TryGetValue(name, out var def))
                    Log.Info($"\t Tier:{def.tier} - {name}");
            }
            Log.Info("active rare pool:");
            foreach (var name in StageModifierCatalog.rarePool)
            {
                if (StageModifierDirector.instance.bannedModifiersRun.Contains(name))
                    continue;
                if (StageModifierCatalog.RunDefs.TryGetValue(name, out var def))
                    Log.Info($"\t Tier:{def.tier} - {name}");
            }
        }

        [ConCommand(commandName = "nextStages", flags = ConVarFlags.ExecuteOnServer, helpText = "Get next stages")]
        static void CCGetNextStagesScenes(ConCommandArgs args)
        {
            Log.Info($"Next stages available:");
            // Lists each weighted choice the scene helper builds for the next stage, with its
            // scene's cached name and selection weight.
            foreach (var info in SceneHelper.GetNextStagesScenesList().choices)
            {
                Log.Info($"\t{info.value.cachedName}:weight - {info.weight}");
            }
            // Also logs the run's chosen next scene's destinations group, so a Run instance must
            // exist.
            Log.Info(Run.instance.nextStageScene.destinationsGroup);
        }


        [ConCommand(commandName = "enabledMods", flags = ConVarFlags.ExecuteOnServer, helpText = "Get next stages")]
        static void CCGetEnabledMods(ConCommandArgs args)
        {
            // Logs every plugin BepInEx has loaded, keyed by plugin GUID, with its metadata
            // version.
            foreach (var s in Chainloader.PluginInfos)
            {
                Log.Info($"Plugin: {s.Key}, version: {s.Value.Metadata.Version}");
            }
            Log.Info("CLeanst: LordVGames.CleanestHud");
            // ContainsKey on the GUID reports whether that one plugin is loaded; it prints True or
            // False.
            Log.Info($"Is it? {Chainloader.PluginInfos.ContainsKey("LordVGames.CleanestHud")}");
        }

        [ConCommand(commandName = "bannedStage", flags = ConVarFlags.ExecuteOnServer, helpText = "Get modifiers banned for stage")]
        static void CCGetBannedStage(ConCommandArgs args)
        {
            if (StageModifierDirector.instance == null) return;
            Log.Info($"Banned on stage: ");
            // Lists the stage-scoped ban set, which is separate from the run-scoped set printed by
            // bannedRun.
            foreach (var name in StageModifierDirector.instance.bannedModifiersStage)
            {
                Log.Info($"\t" + name);
            }
        }

        [ConCommand(commandName = "tonode", flags = ConVarFlags.ExecuteOnServer)]
        static void CCAdvanceToNode(ConCommandArgs args)
        {
            // Both gates must pass. With debug off or no active server, the command does nothing
            // and logs nothing.
            if (!RiskOfRoutes.allowDebug.Value || !NetworkServer.active)
                return;
            // TryGetArgInt yields null when the first argument is missing or not an integer, so
            // "tonode abc" logs the warning and changes nothing.
            int? arg = args.TryGetArgInt(0);
            if (!arg.HasValue)
            {
                Log.Warning($"{args.commandName}: needs a number");
                return;
            }
            int count = arg.Value;
            // Writes the same punishCommandStack field that the punish command sets, then lists
            // the current stage bans.
            StageModifierDirector.instance.punishCommandStack = count;
            Log.Info($"Set additional punish to {count}");
            Log.Info($"Banned on stage: ");
            foreach (var name in StageModifierDirector.instance.bannedModifiersStage)
            {
                Log.Info($"\t" + name);
            }
        }

        [ConCommand(commandName = "rollmap", flags = ConVarFlags.ExecuteOnServer)]
        static void CCRollMap(ConCommandArgs args)
        {
            if (!RiskOfRoutes.allowDebug.Value || !NetworkServer.active) return;
            // The floor is read from the current node before the map is replaced, so the new node
            // lands on the same floor index in the fresh map.
            int currentFloor = StageModifierDirector.instance.currentNode.y;
            Log.Info($"Creating new route map");
            // The new map is built from the run RNG, and the node on that floor is picked with the
            // stage RNG.
            var newRouteMap = new RouteMap(Run.instance.runRNG);
            var newNode = newRouteMap.GetRandomNodeOnFloor(currentFloor, Run.instance.stageRng);

            // The picked node is marked visited and logged with its coordinates and outgoing path
            // count.
            newNode.visited = true;
            Log.Info($"Current:{newNode.x},{newNode.y} that has {newNode.GetPaths(false).Count} paths");
            // The map is flagged dirty and installed on the director. Then the node object and its
            // Network-prefixed Vector2 property are set together, so the value synced to clients
            // names the same node.
            newRouteMap.isDirty = true;
            StageModifierDirector.instance.routeMap = newRouteMap;
            StageModifierDirector.instance.currentNode = newNode;
            StageModifierDirector.instance.NetworkcurrentNodeSync = new Vector2(newNode.x, newNode.y);
        }

        [ConCommand(commandName = "allDefs", flags = ConVarFlags.ExecuteOnServer)]
        static void CCAllModifierDefs(ConCommandArgs args)
        {
            Log.Info($"All modifier defs");
            // AllDefs covers every known modifier def. isAdditional shows whether each key also
            // appears in additionalDefs.
            foreach (var def in StageModifierCatalog.AllDefs)
            {
                bool isAdditional = StageModifierCatalog.additionalDefs.Contains(def.Key);
                Log.Info($"\t name:{def.Key}, tier: {def.Value.tier}, isAdditional: {isAdditional}");
            }
        }

        [ConCommand(commandName = "runDefs", flags = ConVarFlags.ExecuteOnServer)]
        static void CCRunDefs(ConCommandArgs args)
        {
            Log.Info($"All run defs");
            // Same listing as allDefs, restricted to the defs active for the current run.
            foreach (var def in StageModifierCatalog.RunDefs)
            {
                bool isAdditional = StageModifierCatalog.additionalDefs.Contains(def.Key);
                Log.Info($"\t name:{def.Key}, tier: {def.Value.tier}, isAdditional: {isAdditional}");
            }
        }

        [ConCommand(commandName = "bannedRun", flags = ConVarFlags.ExecuteOnServer, helpText = "Get modifiers banned for run")]
        static void CCGetBannedRun(ConCommandArgs args)
        {
            if (StageModifierDirector.instance == null) return;
            Log.Info($"Banned in run: ");
            // Lists the run-scoped ban set, which the availability and pool commands use to mark
            // or filter entries.
            foreach (var name in StageModifierDirector.instance.bannedModifiersRun)
            {
                Log.Info($"\t" + name);
            }
        }

        [ConCommand(commandName = "bossAspectHook", flags = ConVarFlags.ExecuteOnServer, helpText = "Get modifiers banned for run")]
        static void CCBossAspect(ConCommandArgs args)
        {
        }


        [ConCommand(commandName = "configBanned", flags = ConVarFlags.ExecuteOnServer, helpText = "Get modifiers banned for run")]
        static void CCGetConfigBanned(ConCommandArgs args)
        {
            Log.Info($"Banned in config: ");
            // Joins the config ban list with commas on a single line; an empty list logs an empty
            // line.
            Log.Info(string.Join(", ", RiskOfRoutes.bannedModifierDefs));
        }

        [ConCommand(commandName = "printerPool", flags = ConVarFlags.ExecuteOnServer, helpText = "Get printers info")]
        static void CCGetAvailablePrinters(ConCommandArgs args)
        {
            Log.Info($"Printer items: ");
            Log.Info($"\tUtility pool: ");
            // Prints the utility, heal, damage and food pools in that order, one entry per line
            // under its heading.
            foreach (var s in StageModifierCatalog.utilityPool)
            {
                Log.Info($"\t\t" + s);
            }
            Log.Info($"Heal pool: ");
            foreach (var s in StageModifierCatalog.healPool)
            {
                Log.Info($"\t\t" + s);
            }
            Log.Info($"Damage pool: ");
            foreach (var s in StageModifierCatalog.combatPool)
            {
                Log.Info($"\t\t" + s);
            }

            Log.Info($"Food-related pool: ");
            foreach (var s in StageModifierCatalog.chefPool)
            {
                Log.Info($"\t\t" + s);
            }
        }

        [ConCommand(commandName = "enemyPool", flags = ConVarFlags.ExecuteOnServer, helpText = "Get enemy info")]
        static void CCGetAvailableEnemyItems(ConCommandArgs args)
        {
            Log.Info($"Enemy items: ");
            foreach (var s in StageModifierCatalog.enemyItemPool)
            {
                // Only entries ending in "_EnemyItem" are printed, so anything else in the enemy
                // item pool is left out.
                if (s.EndsWith("_EnemyItem"))
                    Log.Info($"\t" + s);
            }
        }

        [ConCommand(commandName = "lunarPool", flags = ConVarFlags.ExecuteOnServer, helpText = "Get lunars info")]
        static void CCGetAvailableLunarItems(ConCommandArgs args)
        {
            Log.Info($"Lunar items: ");
            // Lunar items are taken from the general negative pool by their "_LunarItem" suffix.
            // Run bans are not applied here.
            foreach (var s in StageModifierCatalog.generalNegativePool)
            {
                if (s.EndsWith("_LunarItem"))
                    Log.Info($"\t" + s);
            }
        }

        [ConCommand(commandName = "artifactPool", flags = ConVarFlags.ExecuteOnServer, helpText = "Get artifacts info")]
        static void CCGetAvailableArtifacts(ConCommandArgs args)
        {
            Log.Info($"general negative pool: ");
            // The Where filter reads the director for each element with no null check first, so
            // this command expects a director. Run-banned names are excluded from both pools.
            foreach (var s in StageModifierCatalog.generalNegativePool.Where(def => !StageModifierDirector.instance.bannedModifiersRun.Contains(def)))
            {
                Log.Info($"\t" + s);
            }
            Log.Info($"rare pool: ");
            foreach (var s in StageModifierCatalog.rarePool.Where(def => !StageModifierDirector.instance.bannedModifiersRun.Contains(def)))
            {
                Log.Info($"\t" + s);
            }
        }

        [ConCommand(commandName = "artifactDefs", flags = ConVarFlags.ExecuteOnServer, helpText = "Get artifacts info")]
        static void CCGetAllArtifactDefs(ConCommandArgs args)
        {
            Log.Info($"Artifacts defs: ");
            // Prints each artifact's cached name next to its raw name token, not the localized
            // text.
            foreach (var s in ArtifactCatalog.artifactDefs)
            {
                Log.Info($"\t" + s.cachedName + " - " + s.nameToken);
            }
        }

        [ConCommand(commandName = "reinit", flags = ConVarFlags.ExecuteOnServer, helpText = "Reinit stageModifierCatalog")]
        static void CCReinit(ConCommandArgs args)
        {
            // Gated only on allowDebug, not on server state. The catalog is re-initialised from
            // the asset bundle first, then the mod items are initialised.
            if (!RiskOfRoutes.allowDebug.Value) return;
            StageModifierCatalog.Init(AssetManager.bundle);
            Items.ModItemsManager.InitializeItems();
        }
        [ConCommand(commandName = "green", flags = ConVarFlags.ExecuteOnServer, helpText = "Get nexeet stages")]
        static void CCGetNextGreenStage(ConCommandArgs args)
        {
            // Logs only the stage order of the current scene; it needs an active Stage.
            Log.Info($"Modul:{Stage.instance.sceneDef.stageOrder}");
        }

        [ConCommand(commandName = "dccs", flags = ConVarFlags.ExecuteOnServer, helpText = "Get all cards for enemies that can spawn on current stage")]
        static void CCGetDccs(ConCommandArgs args)
        {
            Log.Info($"Available enemies");
            // Reads the current stage's monster selection. When it is null, only the heading is
            // printed.
            var selection = ClassicStageInfo.instance.monsterSelection;
            if (selection != null)
            {
                for (int i = 0; i < selection.Count; i++)
                {
                    // Each weighted choice wraps a director card. The log shows its spawn card
                    // name, spawn cost and selection weight.
                    var choice = selection.GetChoice(i);
                    var card = choice.value;
                    Log.Info($"DirectorCard {card.spawnCard.name}, cost: {card.cost}, weight: {card.selectionWeight}");
                }
            }
        }
        [ConCommand(commandName = "node", flags = ConVarFlags.ExecuteOnServer, helpText = "Node info")]
        static void CCGetCurrentNode(ConCommandArgs args)
        {
            // Dumps every synced route node with its position, portal type and visited flag. An
            // empty list logs "none", and the method then continues to the current-node details.
            var list = StageModifierDirector.instance.routeNodesSynced;
            if (list.Count == 0)
                Log.Error("none");
            foreach (var node in list)
            {
                Log.Info($"{node.x}.{node.y}:{node.portalType}-{node.visited}");
            }
            var curNode = StageModifierDirector.instance.currentNode;
            // GetPaths(false) is called again for each use. Its count gives the number of child
            // nodes from the current position.
            Log.Info($"Current node is {curNode.x},{curNode.y} with {curNode.GetPaths(false).Count} children, visited {curNode.visited}");
            Log.Info($"\tNext scene:" + Run.instance.nextStageScene.cachedName);
            Log.Info($"\tCurr scene:" + Stage.instance.sceneDef.cachedName);
            Log.Info($"\tLoop clear count:{Run.instance.loopClearCount}");
            // Only the first child path is printed, and only when at least one exists, which
            // avoids indexing an empty list.
            if (curNode.GetPaths(false).Count > 0)
                Log.Info($"Child node: {curNode.GetPaths(false)[0].x}.{curNode.GetPaths(false)[0].y}: {curNode.GetPaths(false)[0].portalType}");
        }
        [ConCommand(commandName = "availableElites", flags = ConVarFlags.ExecuteOnServer, helpText = "Get all elites that can spawn on current stage")]
        static void CCGetElitesAvailable(ConCommandArgs args)
        {
            // Reads CombatDirector's private static eliteTiers array through reflection. If the
            // field lookup returns null, the command prints nothing.
            var eliteTiersField = typeof(CombatDirector).GetField("eliteTiers", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            if (eliteTiersField != null)
            {
                var eliteTiers = (CombatDirector.EliteTierDef[])eliteTiersField.GetValue(null);
                Log.Info($"Tier count{eliteTiers.Length}");
                for (int i = 0; i < eliteTiers.Length; i++)
                {
                    // Tiers are numbered from 1 in the log, although the array index starts at 0.
                    Log.Info($"Tier{i + 1}: {eliteTiers[i].availableDefs.Count}");
                    foreach (var eliteDef in eliteTiers[i].availableDefs)
                    {
                        // Null entries in a tier's available defs are skipped so the name access
                        // cannot throw.
                        if (eliteDef != null)
                            Log.Info($"\t {eliteDef.name}");
                    }
                }
            }
        }
        [ConCommand(commandName = "availableItemDefs", flags = ConVarFlags.ExecuteOnServer, helpText = "Get all itemdefs")]
        static void CCGetItemDefs(ConCommandArgs args)
        {
            Log.Info($"Enemies can have");
            // Lists every item without the AIBlacklist tag, with its required expansion, which is
            // null for base-game items.
            foreach (var def in ItemCatalog.allItemDefs.Where(def => def.DoesNotContainTag(ItemTag.AIBlacklist)))
            {
                Log.Info($"\t{def.name}, {def.requiredExpansion}");
            }
        }

        [ConCommand(commandName = "punish", flags = ConVarFlags.ExecuteOnServer, helpText = "punish <i>")]
        static void CCSetPunish(ConCommandArgs args)
        {
            // Same debug and server gates and integer parsing as tonode. It sets only the punish
            // stack and prints no ban list.
            if (!RiskOfRoutes.allowDebug.Value || !NetworkServer.active)
                return;
            int? arg = args.TryGetArgInt(0);
            if (!arg.HasValue)
            {
                Log.Warning($"{args.commandName}: needs a number");
                return;
            }
            int count = arg.Value;
            StageModifierDirector.instance.punishCommandStack = count;
            Log.Info($"Set additional punish to {count}");
        }


        [ConCommand(commandName = "numbers", flags = ConVarFlags.ExecuteOnServer, helpText = "Get all elites that can spawn on current stage")]
        static void GetCoeff(ConCommandArgs args)
        {
            if (!RiskOfRoutes.allowDebug.Value || !NetworkServer.active) return;
            // Requires both a sender master and a live body, using Unity's object truthiness, so
            // dedicated-server console input without a sender does nothing.
            if (args.senderMaster && args.senderMaster.GetBody())
            {
                // The three items are granted before the director checks run, so the logged red
                // and yellow results include the new inventory.
                args.senderMaster.GetBody().inventory.GiveItemPermanent(RoR2Content.Items.AlienHead, 1);
                args.senderMaster.GetBody().inventory.GiveItemPermanent(RoR2Content.Items.Knurl, 1);
                args.senderMaster.GetBody().inventory.GiveItemPermanent(RoR2Content.Items.ExtraLifeConsumed, 1);

                Log.Info($"Red:{StageModifierDirector.instance.CheckPlayersRedItem()}, yellow:{StageModifierDirector.instance.CheckPlayersYellowItem()}");
            }
        }

        [ConCommand(commandName = "give_money", flags = ConVarFlags.ExecuteOnServer)]
        static void CCGiveMoney(ConCommandArgs args)
        {
            if (!RiskOfRoutes.allowDebug.Value || !NetworkServer.active) return;
            // Needs a sender master. Both money calls are made on it before the log line.
            if (args.senderMaster)
            {
                args.senderMaster.GiveMoney(1000);
                args.senderMaster.GiveMoneyWithOnLevelUpFreeUnlock(1000);
                Log.Info("Gave 1000 gold to " + args.senderMaster.name);
            }
        }

        [ConCommand(commandName = "itemTags", flags = ConVarFlags.ExecuteOnServer, helpText = "ItemTags")]
        static void CCItemTags(ConCommandArgs args)
        {
            Log.Info("Items with damage tag");
            foreach (var item in ItemCatalog.allItemDefs)
            {
                // The damage, healing, utility and food sections keep only Tier1 and Tier2 items.
                // Names are shown both raw and localized through Language.
                if (item.tags.Contains(ItemTag.Damage) && (item.tier == ItemTier.Tier1 || item.tier == ItemTier.Tier2))
                {
                    Log.Info($"\t{item.name}:{Language.GetString(item.nameToken)}");
                }
            }
            Log.Info("Items with healing tag");
            foreach (var item in ItemCatalog.allItemDefs)
            {
                if (item.tags.Contains(ItemTag.Healing) && (item.tier == ItemTier.Tier1 || item.tier == ItemTier.Tier2))
                {
                    Log.Info($"\t{item.name}:{Language.GetString(item.nameToken)}");
                }
            }
            Log.Info("Items with utility tag");
            foreach (var item in ItemCatalog.allItemDefs)
            {
                if (item.tags.Contains(ItemTag.Utility) && (item.tier == ItemTier.Tier1 || item.tier == ItemTier.Tier2))
                {
                    Log.Info($"\t{item.name}:{Language.GetString(item.nameToken)}");
                }
            }
            Log.Info("Items with food-related tag");
            foreach (var item in ItemCatalog.allItemDefs)
            {
                if (item.tags.Contains(ItemTag.FoodRelated) && (item.tier == ItemTier.Tier1 || item.tier == ItemTier.Tier2))
                {
                    Log.Info($"\t{item.name}:{Language.GetString(item.nameToken)}");
                }
            }

            Log.Info("Items with ai_blacklist tag");
            foreach (var item in ItemCatalog.allItemDefs)
            {
                // The AI blacklist section applies no tier filter and lists blacklisted items of
                // every tier.
                if (item.tags.Contains(ItemTag.AIBlacklist))
                {
                    Log.Info($"\t{item.name}:{Language.GetString(item.nameToken)}");
                }
            }
        }
        [ConCommand(commandName = "activeModifiers", flags = ConVarFlags.ExecuteOnServer, helpText = "Get currently active modifiers")]
        static void CCGetActiveModifiers(ConCommandArgs args)
        {
            Log.Info("Getting synced modifiers");
            // There are three outcomes: no director prints only the heading, a null list logs an
            // error, and an empty list says so.
            if (StageModifierDirector.instance != null)
            {
                var list = StageModifierDirector.instance.modifiersSynced;
                if (list != null)
                {
                    if (list.Count > 0)
                    {
                        foreach (var def in list)
                        {
                            Log.Info($"{def.name}:{def.stack}");
                        }
                    }
                    else
                        Log.Info("There are no modifiers");
                }
                else
                {
                    Log.Error("Modifiers list is null");
                }
            }
        }

        [ConCommand(commandName = "getSyncData", flags = ConVarFlags.ExecuteOnServer, helpText = "Get syned vars values")]
        static void CCGetSyncedData(ConCommandArgs args)
        {
            Log.Info("Getting synced modifiers");
            if (StageModifierDirector.instance != null)
            {
                Log.Info($"Modifiers synced");
                // Unlike activeModifiers, this also prints each synced entry's isArtifact flag. It
                // reports a missing director explicitly but does not check the list for null.
                foreach (var mod in StageModifierDirector.instance.modifiersSynced)
                {
                    Log.Info($"{mod.name}:{mod.stack}:{mod.isArtifact}");
                }
            }
            else
            {
                Log.Info($"StageModifierDirector is null");
            }
        }

        [ConCommand(commandName = "reservedModifiers", flags = ConVarFlags.ExecuteOnServer, helpText = "Get modifiers that would be active on next stage")]
        static void CCGetReservedModifiers(ConCommandArgs args)
        {
            if (StageModifierDirector.instance != null)
            {
                // Reserved modifiers are the ones queued for the next stage. Null director, null
                // list and empty list each produce their own message.
                var list = StageModifierDirector.instance.reservedModifiers;
                if (list != null)
                {
                    if (list.Count > 0)
                    {
                        foreach (var def in list)
                        {
                            Log.Info($"{def.name}:{def.stack}");
                        }
                    }
                    else
                        Log.Info("There are no modifiers");
                }
                else
                {
                    Log.Error("Modifiers list is null");
                }
            }
            else
                Log.Error("It is null");
        }

        [ConCommand(commandName = "charge", flags = ConVarFlags.ExecuteOnServer)]
        static void CCTeleporterCharge(ConCommandArgs args)
        {
            // Returns quietly when no teleporter exists, before the debug and server gates are
            // checked.
            if (!TeleporterInteraction.instance) return;
            if (!RiskOfRoutes.allowDebug.Value || !NetworkServer.active) return;
            var teleportInteraction = TeleporterInteraction.instance;
            // Sets the holdout charge to 0.99, leaving the zone one percent short of full.
            teleportInteraction.holdoutZoneController.charge = 0.99f;
            if (teleportInteraction.bossGroup && teleportInteraction.bossGroup.combatSquad)
            {
                // The squad's members are copied into a new list first, so killing them cannot
                // change the collection being iterated.
                var bossMembers = new List<CharacterMaster>(teleportInteraction.bossGroup.combatSquad.readOnlyMembersList);
                foreach (var characterMaster in bossMembers)
                {
                    CharacterBody characterBody = characterMaster.GetBody();
                    // Only masters with a body whose health component is still alive are killed;
                    // dead or bodiless members are skipped.
                    if (characterBody && characterBody.healthComponent && characterBody.healthComponent.alive)
                    {
                        characterBody.healthComponent.Suicide();
                    }
                }
            }
        }


        [ConCommand(commandName = "greenportal", flags = ConVarFlags.ExecuteOnServer)]
        static void CCSpawnGreenPortal(ConCommandArgs args)
        {
            if (!RiskOfRoutes.allowDebug.Value || !NetworkServer.active) return;
            if (!args.senderMaster || !args.senderMaster.GetBody()) return;
            var characterBody = args.senderMaster.GetBody();
            // The spawn point is five units ahead of the sender's body, along its forward
            // direction.
            Vector3 spawnLocation = characterBody.transform.position + characterBody.transform.forward * 5;
            // Tries the legacy resources path first and falls back to the Addressables asset. If
            // neither loads, the method returns without spawning.
            var def = LegacyResourcesAPI.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscColossusPortal");
            if (!def)
            {
                def = Addressables.LoadAssetAsync<SpawnCard>("RoR2/DLC2/PortalColossus/iscPortalColossus.asset").WaitForCompletion();
            }
            if (!def)
            {
                return;
            }
            // Direct placement puts the object at the exact computed position, with no search for
            // nearby nodes.
            DirectorPlacementRule placementRule = new DirectorPlacementRule
            {
                placementMode = DirectorPlacementRule.PlacementMode.Direct,
                position = spawnLocation
            };
            // The spawn request draws from the application-wide RNG rather than the run or stage
            // RNG.
            DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(def, placementRule, RoR2Application.rng));
        }

        [ConCommand(commandName = "mount", flags = ConVarFlags.ExecuteOnServer)]
        static void CCSpawnMountainShrine(ConCommandArgs args)
        {
            if (!RiskOfRoutes.allowDebug.Value || !NetworkServer.active) return;
            if (!args.senderMaster || !args.senderMaster.GetBody()) return;
            var characterBody = args.senderMaster.GetBody();
            Vector3 spawnLocation = characterBody.transform.position + characterBody.transform.forward * 5;
            // Loaded only through Addressables, with no legacy-path attempt.
            var def = Addressables.LoadAssetAsync<SpawnCard>("RoR2/Base/ShrineBoss/iscShrineBoss.asset").WaitForCompletion();
            if (!def)
            {
                return;
            }
            DirectorPlacementRule placementRule = new DirectorPlacementRule
            {
                placementMode = DirectorPlacementRule.PlacementMode.Direct,
                position = spawnLocation
            };
            DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(def, placementRule, RoR2Application.rng));
            // The null-conditional call logs an empty value when there is no director. The shrine
            // check runs right after the spawn request in the same call.
            Log.Info($"Mount availalbe:{StageModifierDirector.instance?.CheckMountainShrine()}");
        }

        [ConCommand(commandName = "shopportal", flags = ConVarFlags.ExecuteOnServer)]
        static void CCSpawnShopPortal(ConCommandArgs args)
        {
            if (!RiskOfRoutes.allowDebug.Value || !NetworkServer.active) return;
            if (!args.senderMaster || !args.senderMaster.GetBody()) return;
            var characterBody = args.senderMaster.GetBody();
            Vector3 spawnLocation = characterBody.transform.position + characterBody.transform.forward * 5;
            // Same load-with-fallback and spawn-in-front pattern as greenportal, with the shop
            // portal spawn card.
            var def = LegacyResourcesAPI.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscShopPortal");
            if (!def)
            {
                def = Addressables.LoadAssetAsync<SpawnCard>("RoR2/Base/PortalShop/iscShopPortal.asset").WaitForCompletion();
            }
            if (!def)
            {
                return;
            }
            DirectorPlacementRule placementRule = new DirectorPlacementRule
            {
                placementMode = DirectorPlacementRule.PlacementMode.Direct,
                position = spawnLocation
            };
            DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(def, placementRule, RoR2Application.rng));
        }

        [ConCommand(commandName = "virtualportal", flags = ConVarFlags.ExecuteOnServer)]
        static void CCSpawnVirtualPortal(ConCommandArgs args)
        {
            if (!RiskOfRoutes.allowDebug.Value || !NetworkServer.active) return;
            if (!args.senderMaster || !args.senderMaster.GetBody()) return;
            var characterBody = args.senderMaster.GetBody();
            Vector3 spawnLocation = characterBody.transform.position + characterBody.transform.forward * 5;
            // Same pattern again, loading the haunt variant of the hardware portal spawn card.
            var def = LegacyResourcesAPI.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscHardwareProgPortal_Haunt");
            if (!def)
            {
                def = Addressables.LoadAssetAsync<SpawnCard>("RoR2/DLC3/iscHardwareProgPortal_Haunt.asset").WaitForCompletion();
            }
            if (!def)
            {
                return;
            }
            DirectorPlacementRule placementRule = new DirectorPlacementRule
            {
                placementMode = DirectorPlacementRule.PlacementMode.Direct,
                position = spawnLocation
            };
            DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(def, placementRule, RoR2Application.rng));
        }
        [ConCommand(commandName = "goldportal", flags = ConVarFlags.ExecuteOnServer)]
        static void CCSpawnGoldPortal(ConCommandArgs args)
        {
            if (!RiskOfRoutes.allowDebug.Value || !NetworkServer.active) return;
            if (!args.senderMaster || !args.senderMaster.GetBody()) return;
            var characterBody = args.senderMaster.GetBody();
            Vector3 spawnLocation = characterBody.transform.position + characterBody.transform.forward * 5;
            // Same pattern, loading the gold shores portal spawn card.
            var def = LegacyResourcesAPI.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/iscGoldshoresPortal");
            if (!def)
            {
                def = Addressables.LoadAssetAsync<SpawnCard>("RoR2/Base/PortalGoldshores/iscGoldshoresPortal.asset").WaitForCompletion();
            }
            if (!def)
            {
                return;
            }
            DirectorPlacementRule placementRule = new DirectorPlacementRule
            {
                placementMode = DirectorPlacementRule.PlacementMode.Direct,
                position = spawnLocation
            };
            DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(def, placementRule, RoR2Application.rng));
        }
        [ConCommand(commandName = "fing", flags = ConVarFlags.ExecuteOnServer)]
        static void CCFindNode(ConCommandArgs args)
        {
            // GameObject.Find returns the first active object named "Node", or null if there is
            // none, in which case an error is logged.
            var nodeObject = GameObject.Find("Node");
            if (nodeObject == null)
            {
                Log.Error($"Could not find it");
                return;
            }
            else
            {
                Log.Info($"Found it");
                // Logs the type of every component on the object and its children, which shows
                // what the found object is made of.
                foreach (var c in nodeObject.GetComponentsInChildren<Component>())
                {
                    Log.Info(c.GetType());
                }
                // Logs the exit controller's destination scene and whether it defers to the run's
                // next stage scene.
                var exitControl = nodeObject.GetComponent<SceneExitController>();
                Log.Info(exitControl.destinationScene);
                Log.Info(exitControl.useRunNextStageScene);
            }
        }
    }
}
