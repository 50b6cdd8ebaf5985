/*
 * Route tests drive a scripted game through Session.Play commands, then read the
 * StageModifierDirector singleton, its route map and the RoutePortalManager on each object
 * Host.Portals returns. Each fact starts its own seeded run, so the counts and indexes it asserts
 * depend on that seed and the commands played before. Portal modifiers are strings of the form
 * "Name=stack=isArtifact", and the helpers split them on '='. Config entries are changed through
 * With, which puts the old value back even when an assertion throws, so later facts start from the
 * same settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RiskOfRoutes;
using RiskOfRoutes.StageModifiers;
using RoR2;
using SamplePlugin;
using Xunit;
using Mod = RiskOfRoutes.RiskOfRoutes;
using Object = UnityEngine.Object;

// Route portals, entering them, the time-spent punishment, vanilla portals and the bazaar; the route map and modifier-slot rules.
public class RouteTests
{
    /// <summary>
    /// Expression-bodied, so each access reads the director of whichever run Session.Play last
    /// started rather than a cached one.
    /// </summary>
    static StageModifierDirector D => StageModifierDirector.instance;
    /// <summary>
    /// Order follows Host.Portals, which is also the index the "enter N" command uses; a portal
    /// object without the component gives a null entry.
    /// </summary>
    static List<RoutePortalManager> Portals() => Host.Portals().Select(p => p.GetComponent<RoutePortalManager>()).ToList();
    /// <summary>
    /// Single throws when no portal or more than one portal matches the prefix, so each lookup also
    /// asserts that exactly one such portal exists.
    /// </summary>
    static RoutePortalManager Portal(string name) => Portals().Single(p => p.name.StartsWith(name));
    /// <summary>
    /// Keeps the text before the first '=', e.g. "Aurelionite=1=False" gives "Aurelionite"; a
    /// string without '=' comes back whole.
    /// </summary>
    static string[] Names(IEnumerable<string> mods) => mods.Select(m => m.Split('=')[0]).ToArray();
    /// <summary>
    /// Cast to int because the portal manager holds destinationSceneIndex as an int.
    /// </summary>
    static int Scene(string name) => (int)SceneCatalog.FindSceneIndex(name);

    // A modifier fits a node when it comes from the node type's pool (printer modifiers through their item lists),
    // from the negative pools, or is one of the rewards GetNextStageModifiers adds by node, destination or items held.
    static bool Fits(RoutePortalType type, string name)
    {
        // Negative modifiers are matched only against the negative pools; the reward names and
        // printer item lists below apply to positive ones.
        var def = StageModifierCatalog.FindModifier(name);
        if (def.isNegative) return StageModifierCatalog.GetPool(type, true).Contains(name) || StageModifierCatalog.enemyItemPool.Contains(name);
        var pool = StageModifierCatalog.GetPool(type);
        // Since && binds tighter than ||, each printer line is one alternative: an item name fits
        // when the pool holds that printer modifier and the catalog's item list of the same
        // category contains the name.
        return pool.Contains(name) || new[] { "Aurelionite", "WanderingChef", "Mountain", "Repair" }.Contains(name)
            || pool.Contains("DamagePrinterModifier") && StageModifierCatalog.damageItems.Contains(name)
            || pool.Contains("HealingPrinterModifier") && StageModifierCatalog.healingItems.Contains(name)
            || pool.Contains("UtilityPrinterModifier") && StageModifierCatalog.utilityItems.Contains(name)
            || pool.Contains("FoodRelatedPrinterModifier") && StageModifierCatalog.foodRelatedItems.Contains(name);
    }

    /// <summary>
    /// Sums the second field over negative modifiers, e.g. a negative "A=2=False" with a positive
    /// "B=1=False" gives 2; int.Parse throws on a string with no stack part.
    /// </summary>
    static int NegativeStacks(RoutePortalManager p) =>
        p.stageModifiers.Select(m => m.Split('=')).Where(m => StageModifierCatalog.FindModifier(m[0]).isNegative).Sum(m => int.Parse(m[1]));

    /// <summary>
    /// Because the restore sits in finally, a failing assertion inside act cannot leave the changed
    /// value behind for other facts.
    /// </summary>
    static void With<T>(BepInEx.Configuration.ConfigEntry<T> entry, T value, Action act)
    {
        var old = entry.Value;
        entry.Value = value;
        try { act(); } finally { entry.Value = old; }
    }

    [Fact]
    public void ChargedTeleporterSpawnsOnePortalPerNextNodeWithFittingModifiers()
    {
        // Charging the teleporter spawns the route portals; the items are held so that item-based
        // rewards can appear among the modifiers that Fits must accept.
        Session.Play("run 7", "stage golemplains", "give Hoof 2", "give Syringe 3", "charge");
        var next = D.currentNode.GetPaths();
        var portals = Portals();
        // Seed 7 on golemplains gives three next nodes; the comparisons below use sets, so portal
        // order does not matter.
        Assert.Equal(3, portals.Count);
        Assert.Equal(next.ToHashSet(), portals.Select(p => p.routeNode).ToHashSet());
        // No two portals lead to the same scene.
        Assert.Equal(portals.Count, portals.Select(p => p.destinationSceneIndex).Distinct().Count());
        foreach (var p in portals)
        {
            // The portal stores its type as an int, so the node's enum is cast to compare.
            Assert.Equal((int)p.routeNode.portalType, p.portalType);
            Assert.True(p.isUsingModifiers && p.isUsingSceneExit);
            Assert.Equal(SceneType.Stage, SceneCatalog.GetSceneDef((SceneIndex)p.destinationSceneIndex).sceneType);
            var defs = Names(p.stageModifiers).Select(StageModifierCatalog.FindModifier).ToList();
            // Each portal must carry at least one positive and one negative modifier.
            Assert.Contains(defs, d => !d.isNegative);
            Assert.Contains(defs, d => d.isNegative);
            Assert.All(defs, d => Assert.True(Fits(p.routeNode.portalType, d.name), $"{d.name} on {p.routeNode.portalType}"));
            Assert.DoesNotContain(defs, d => D.bannedModifiersRun.Contains(d.name));
        }
    }

    [Fact]
    public void EnteringAPortalOrTheTeleporterReservesModifiersAndMovesTheNode()
    {
        Session.Play("run 7", "stage golemplains", "charge");
        // Sorted copy of the run-wide ban list, taken before entering, so the check after entering
        // shows that entering a portal does not change it.
        var bannedRun = D.bannedModifiersRun.OrderBy(n => n).ToList();
        var portal = Portals()[1];
        var (node, dest, mods) = (portal.routeNode, portal.destinationSceneIndex, portal.stageModifiers.ToList());
        Session.Play("enter 1");
        Assert.Same(node, D.currentNode);
        Assert.Equal(dest, (int)Stage.instance.sceneDef.sceneDefIndex);
        // The synced list must match the portal's strings exactly and in order, including the
        // stack and the bool rendered by interpolation, e.g. "Name=2=False".
        Assert.Equal(mods, D.modifiersSynced.Select(m => $"{m.name}={m.stack}={m.isArtifact}"));
        Assert.Equal(mods.Count, D.activeModifiers.Count);
        Assert.Equal(bannedRun, D.bannedModifiersRun.OrderBy(n => n).ToList());
        // The per-stage ban set ends up holding exactly the entered modifiers' names.
        Assert.Equal(Names(mods).ToHashSet(), D.bannedModifiersStage);

        // The teleporter takes a random portal's node and, with the setting on, that same portal's modifiers.
        Session.Play("run 102", "stage golemplains", "charge");
        // Node and joined names are kept as one tuple per portal, so the match on the next check
        // proves both came from the same portal rather than from two different ones.
        var offered = Portals().Select(p => (p.routeNode, mods: string.Join(",", Names(p.stageModifiers)))).ToList();
        Session.Play("teleport");
        Assert.Contains((D.currentNode, string.Join(",", D.modifiersSynced.Select(m => m.name))), offered);

        With(Mod.teleporterUseRandomMods, false, () =>
        {
            Session.Play("run 204", "stage golemplains");
            for (int i = 0; i < 2; i++) // the second stage, entered without modifiers, offers only its own portals
            {
                Session.Play("charge");
                var nodes = Portals().Select(p => p.routeNode).ToList();
                Session.Play("teleport");
                // With the setting off, the teleporter still moves onto one of the offered nodes,
                // but the stage starts with no modifiers, on both passes of the loop.
                Assert.Contains(D.currentNode, nodes);
                Assert.Empty(D.modifiersSynced);
            }
        });

        // A stage-5 teleporter with no route portals left still takes the player on.
        Session.Play("run 7", "stage skymeadow");
        // Floor 4 is the top row of a map of height 5, as the map fact checks, so the current node
        // is placed on the last floor.
        D.currentNode = D.routeMap.GetRandomNodeOnFloor(4, Run.instance.stageRng);
        Session.Play("charge", "teleport");
        Assert.Equal("moon2", Stage.instance.sceneDef.baseSceneName);
    }

    [Fact]
    public void TimeSpentPastPunishmentTimeAddsNegativeStacksToTheNextPortals()
    {
        // The "frame" run is the reference: the same seed is replayed below with the clock
        // advanced, so differences come from the time spent.
        Session.Play("run 12", "stage golemplains", "frame", "charge");
        var calm = Portals()[0];
        var (calmMods, calmStacks) = (calm.stageModifiers.ToList(), NegativeStacks(calm));
        // Advancing the clock by 1000 passes the punishment time before the teleporter is charged.
        var log = Session.Play("run 12", "stage golemplains", "clock 1000", "charge");
        Assert.Contains("Adding 2 punishment stacks", log);
        var late = Portals()[0];
        // Assert.Subset takes the superset first: every modifier name of the calm portal must
        // still be on the late portal, which may add new ones.
        Assert.Subset(Names(late.stageModifiers).ToHashSet(), Names(calmMods).ToHashSet());
        Assert.True(NegativeStacks(late) > calmStacks, $"{string.Join(",", late.stageModifiers)} vs {string.Join(",", calmMods)}");
        // New negative modifiers added for punishment are resolved as the others are: no bare EnemyItemModifier.
        Session.Play("run 76", "stage golemplains", "clock 2880", "charge");
        Assert.DoesNotContain("EnemyItemModifier", Portals().SelectMany(p => Names(p.stageModifiers)));
        // A stage entered without modifiers counts its own time.
        With(Mod.teleporterUseRandomMods, false, () =>
            Assert.DoesNotContain("punishment stacks", Session.Play("run 12", "stage golemplains", "clock 400", "charge", "teleport", "clock 200", "charge")));
        // `punish N` adds to the time's stacks; with the punishment setting off there are none.
        With(Mod.allowDebug, true, () => Assert.Contains("Adding 3 punishment stacks", Session.Play("run 5", "stage golemplains", "clock 1000", "punish 1", "charge")));
        With(Mod.negativeStackPunishment, false, () =>
        {
            var log = Session.Play("run 5", "stage golemplains", "clock 1000", "charge");
            // With punishment off the director's punishment time is -1.
            Assert.Equal(-1f, D.punishmentTime);
            Assert.DoesNotContain("punishment stacks", log);
        });
    }

    [Fact]
    public void DirectorSpawnedVanillaPortalsGetTheirRouteNodeDestinationAndModifiers()
    {
        With(Mod.allowDebug, true, () =>
        {
            // Debug commands spawn each kind of vanilla portal; the frame lets them pick up their
            // route data before they are read.
            Session.Play("run 11", "stage golemplains", "greenportal", "shopportal", "goldportal", "virtualportal", "spawn iscDestinationPortal", "frame");
            var first = D.currentNode.GetPaths()[0];
            var green = Portal("PortalColossus");
            // The green portal gets its own Colossus node on floor 1, leads to lemuriantemple and
            // carries the Aurelionite reward.
            Assert.Equal((RoutePortalType.Colossus, 1), (green.routeNode.portalType, green.routeNode.y));
            Assert.Equal(Scene("lemuriantemple"), green.destinationSceneIndex);
            Assert.Contains("Aurelionite", Names(green.stageModifiers));
            var shop = Portal("PortalShop");
            // The shop portal reuses the first next node but neither uses the scene exit nor holds
            // modifiers.
            Assert.Same(first, shop.routeNode);
            Assert.False(shop.isUsingSceneExit);
            Assert.Empty(shop.stageModifiers);
            var gold = Portal("PortalGoldshores");
            Assert.Same(first, gold.routeNode);
            Assert.False(gold.isUsingModifiers);
            var hardware = Portal("HardwareProgPortal_Haunt");
            // The hardware portal gets a Hardware node on floor 1 and no modifiers.
            Assert.Equal((RoutePortalType.Hardware, 1), (hardware.routeNode.portalType, hardware.routeNode.y));
            Assert.False(hardware.isUsingModifiers);
            var destination = Portal("PM DestinationPortal");
            Assert.Same(first, destination.routeNode);
            // The destination portal leads to the run's next stage scene with modifiers on the
            // first next node.
            Assert.Equal((int)Run.instance.nextStageScene.sceneDefIndex, destination.destinationSceneIndex);
            Assert.NotEmpty(destination.stageModifiers);
            EntersWithNodeAndModifiers(green, "lemuriantemple");

            Session.Play("stage arena", "frame");
            var exit = Portal("PortalArena");
            Assert.Same(D.currentNode, exit.routeNode);
            // The arena's exit keeps the current node, uses modifiers and does not use the scene
            // exit.
            Assert.True(exit.isUsingModifiers && !exit.isUsingSceneExit);
            Assert.NotEmpty(exit.stageModifiers);
            EntersWithNodeAndModifiers(exit, Run.instance.nextStageScene.cachedName);
        });
        // Without the Routes expansion the arena keeps the game's exit.
        Assert.DoesNotContain("Arena portal was replaced", Session.Play("run 3 noexpansion", "stage arena"));
    }

    // Entering the portal leads to the scene with its node current and its modifiers applied.
    static void EntersWithNodeAndModifiers(RoutePortalManager portal, string scene)
    {
        // Node and modifiers are read before entering, since the checks afterwards compare the new
        // stage with what the portal offered.
        var (node, mods) = (portal.routeNode, portal.stageModifiers.ToList());
        // The enter command takes the portal's index in Host.Portals, so the index is looked up
        // from its game object.
        Session.Play($"enter {Host.Portals().IndexOf(portal.gameObject)}");
        Assert.Equal(scene, Stage.instance.sceneDef.cachedName);
        Assert.Same(node, D.currentNode);
        Assert.Equal(mods, D.modifiersSynced.Select(m => $"{m.name}={m.stack}={m.isArtifact}"));
    }

    [Fact]
    public void BazaarSeersAndShopExitCarryTheRouteNodeDestinationAndModifiers()
    {
        With(Mod.allowDebug, true, () =>
        {
            // With the teleporter uncharged, the shop portal is index 0; the two frames let the
            // bazaar's portals and seers set up before they are read.
            Session.Play("run 11", "stage golemplains", "shopportal", "frame", "enter 0", "frame", "frame");
            Assert.Equal("bazaar", Stage.instance.sceneDef.baseSceneName);
            var shop = Portal("PortalShop");
            Assert.Same(D.currentNode, shop.routeNode);
            Assert.Equal((int)Run.instance.nextStageScene.sceneDefIndex, shop.destinationSceneIndex);
            Assert.NotEmpty(shop.stageModifiers);
            // The bazaar's arena portal leads to the arena scene.
            Assert.Equal(Scene("arena"), Portal("PortalArena").destinationSceneIndex);
            var seers = Object.FindObjectsOfType<SeerStationController>().Select(s => s.GetComponent<RoutePortalManager>()).ToList();
            Assert.Equal(2, seers.Count);
            foreach (var seer in seers)
            {
                Assert.True(seer.isSeerStation);
                Assert.Equal(seer.GetComponent<SeerStationController>().targetSceneDefIndex, seer.destinationSceneIndex);
                var intermission = SceneCatalog.GetSceneDef((SceneIndex)seer.destinationSceneIndex).sceneType == SceneType.Intermission;
                // Seers pointing at an intermission scene carry no modifiers; the others use
                // modifiers and hold at least one.
                Assert.Equal(!intermission, seer.isUsingModifiers && seer.stageModifiers.Count > 0);
            }
            var bought = Object.FindObjectsOfType<PurchaseInteraction>().First(p => p.name.StartsWith("SeerStation")).GetComponent<RoutePortalManager>();
            var seerMods = bought.stageModifiers.ToList();
            Session.Play("buy SeerStation", "frame");
            // Buying a seer moves its destination and modifier strings onto the shop portal, and
            // entering it then applies them.
            Assert.Equal(bought.destinationSceneIndex, shop.destinationSceneIndex);
            Assert.Equal(seerMods, shop.stageModifiers);
            Session.Play("enter 0");
            Assert.Equal(bought.destinationSceneIndex, (int)Stage.instance.sceneDef.sceneDefIndex);
            Assert.Equal(seerMods, D.modifiersSynced.Select(m => $"{m.name}={m.stack}={m.isArtifact}"));
        });
    }

    [Fact]
    public void RouteMapIsConfigWideWithThreeStartsAndNonCrossingOneFloorPaths()
    {
        Session.Play();
        With(Mod.routeMapWidth, 6, () =>
        {
            for (ulong seed = 1; seed <= 12; seed++)
            {
                Session.Play("run " + seed);
                var map = D.routeMap;
                // Width is the configured 6 and height 5; the grid has one more column than the
                // width, which holds the extra Hardware node.
                Assert.Equal((6, 5, 7), (map.width, map.height, map.mapGrid.GetLength(0)));
                Assert.Equal(3, map.root.GetPaths().Count);
                Assert.Same(map.root, D.currentNode);
                // Counts, for each node, how many nodes list it as a path.
                var parents = new Dictionary<RouteMap.RouteNode, int>();
                foreach (var n in map.mapGrid) if (n != null) foreach (var c in n.GetPaths()) parents[c] = parents.GetValueOrDefault(c) + 1;
                // True for a node with at most one parent; the root, which has none, counts as
                // single.
                bool Single(RouteMap.RouteNode n) => parents.GetValueOrDefault(n) <= 1;
                for (int y = 0; y < map.height; y++)
                    for (int x = 0; x < map.width; x++)
                    {
                        var n = map.mapGrid[x, y];
                        if (n == null) continue;
                        // Every path leads exactly one floor up.
                        Assert.All(n.GetPaths(), k => Assert.Equal(y + 1, k.y));
                        // Above floor 0, left, front and right point to x-1, x and x+1 on the next
                        // floor; the root is left out since its three starts need not follow that
                        // layout.
                        if (y > 0) Assert.True(n.left == null || (n.left.x, n.left.y) == (x - 1, y + 1));
                        if (y > 0) Assert.True(n.front == null || (n.front.x, n.front.y) == (x, y + 1));
                        if (y > 0) Assert.True(n.right == null || (n.right.x, n.right.y) == (x + 1, y + 1));
                        // A node's right edge and its right neighbour's left edge would cross, so
                        // both may not exist together.
                        Assert.False(x + 1 < map.width && n.right != null && map.mapGrid[x + 1, y]?.left != null, $"paths cross at {x},{y}");
                        var kids = n.GetPaths();
                        Assert.All(kids, k => Assert.NotEqual(RoutePortalType.None, k.portalType));
                        // Types differ along a path and between siblings where no node is shared by two parents.
                        if (!Single(n) || !kids.All(Single)) continue;
                        Assert.DoesNotContain(kids, k => k.portalType == n.portalType);
                        Assert.Equal(kids.Count, kids.Select(k => k.portalType).Distinct().Count());
                    }
            }
        });
    }

    [Fact]
    public void ColossusAndHardwareNodesGoOnTheNextFloorOrTheExtraColumn()
    {
        Session.Play("run 4");
        var map = D.routeMap;
        // From the root, a Colossus node goes on floor 1 inside the normal width, becomes the
        // root's portalNode and leads on to floor 2; a second call returns the same node.
        var colossus = map.CreateColossusNode(map.root);
        Assert.Equal((RoutePortalType.Colossus, 1), (colossus.portalType, colossus.y));
        Assert.True(colossus.x < map.width);
        Assert.Same(colossus, map.root.portalNode);
        Assert.Equal(2, colossus.front.y);
        Assert.Same(colossus, map.CreateColossusNode(map.root));
        var hardware = map.CreateHardwareNode(map.root);
        // A Hardware node goes in the extra column x == width on floor 1, is stored in the grid
        // there and is likewise made only once.
        Assert.Equal((RoutePortalType.Hardware, map.width, 1), (hardware.portalType, hardware.x, hardware.y));
        Assert.Same(hardware, map.mapGrid[map.width, 1]);
        Assert.Same(hardware, map.CreateHardwareNode(map.root));
        var floor2 = map.GetRandomNodeOnFloor(2, Run.instance.stageRng);
        // From a floor-2 node the Colossus call gives a FalseSon node on floor 3, whose front
        // stays on floor 3.
        var falseSon = map.CreateColossusNode(floor2);
        Assert.Equal((RoutePortalType.FalseSon, 3), (falseSon.portalType, falseSon.y));
        Assert.Equal(3, falseSon.front.y);
        // From floor 3 the Hardware call gives a SolusWing node, while the Colossus call from
        // floor 3 or floor 4 gives null.
        Assert.Equal(RoutePortalType.SolusWing, map.CreateHardwareNode(map.GetRandomNodeOnFloor(3, Run.instance.stageRng)).portalType);
        Assert.Null(map.CreateColossusNode(map.GetRandomNodeOnFloor(4, Run.instance.stageRng)));
        Assert.Null(map.CreateColossusNode(map.GetRandomNodeOnFloor(3, Run.instance.stageRng)));
    }

    [Fact]
    public void ModifierSlotsGiveRareNodesTier3AndFallBackToTier2AndStacksScaleByTier()
    {
        Session.Play("run 3", "stage golemplains");
        // Fixed seed 9 makes the slot draws repeatable.
        var rng = new Xoroshiro128Plus(9);
        var none = new HashSet<string>();
        var rare = Enumerable.Range(0, 20).Select(_ => D.GetModifierSlots(rng, RoutePortalType.Rare, none)).ToList();
        // Over 20 draws, every Rare slot set has a Tier3 positive slot and at least one negative
        // slot.
        Assert.All(rare, c => Assert.True(c.positive.ContainsKey(ModifierTier.Tier3) && c.negative.Count > 0));
        var combat = Enumerable.Range(0, 30).Select(_ => D.GetModifierSlots(rng, RoutePortalType.Combat, none)).ToList();
        // Over 30 Combat draws, some sets have a Tier3 slot and some do not.
        Assert.Contains(combat, c => !c.positive.ContainsKey(ModifierTier.Tier3));
        Assert.Contains(combat, c => c.positive.ContainsKey(ModifierTier.Tier3));
        var allRare = StageModifierCatalog.GetPool(RoutePortalType.Rare).ToHashSet();
        // With the whole Rare pool excluded, no Tier3 modifier is available, so the set falls back
        // to a count of two Tier2 slots.
        var fallback = D.GetModifierSlots(rng, RoutePortalType.Rare, allRare);
        Assert.False(fallback.positive.ContainsKey(ModifierTier.Tier3));
        Assert.Equal(2, fallback.positive[ModifierTier.Tier2]);

        // CalculateStack is a private instance method, so it is reached by reflection.
        var stack = typeof(StageModifierDirector).GetMethod("CalculateStack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        int Stack(ModifierTier def, ModifierTier slot) => (int)stack.Invoke(D, new object[] { new ModifierDef("x", def), slot });
        // A modifier in a slot of its own tier stacks 1, one tier below the slot stacks 2, two
        // tiers below stacks 3, e.g. a Tier1 modifier in a Tier3 slot gives 3; a modifier above
        // its slot still gets 1.
        Assert.Equal(1, Stack(ModifierTier.Tier2, ModifierTier.Tier2));
        Assert.Equal(2, Stack(ModifierTier.Tier1, ModifierTier.Tier2));
        Assert.Equal(2, Stack(ModifierTier.Tier2, ModifierTier.Tier3));
        Assert.Equal(3, Stack(ModifierTier.Tier1, ModifierTier.Tier3));
        Assert.Equal(1, Stack(ModifierTier.Tier3, ModifierTier.Tier1));
    }
}
