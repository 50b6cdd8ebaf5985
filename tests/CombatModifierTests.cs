/*
 * Each test plays a session to a stage and gets modifiers running, either by building one from its
 * def name and calling OnStart itself or by letting the director apply reserved names on the next
 * stage. It then reads game state before and after OnEnd. That state includes masters by team or
 * name, the stage's monster cards and deck, elite tier costs, pickups, drones and artifacts.
 * Several tests then move to a fresh stage to show that an ended modifier's hooks no longer act.
 * The helpers at the top read this state, one of them by reflection into CombatDirector's private
 * elite tiers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RiskOfRoutes.StageModifiers;
using RoR2;
using SamplePlugin;
using SamplePlugin.StageModifiers;
using SamplePlugin.StageModifiers.CombatModifiers;
using SamplePlugin.StageModifiers.OtherModifiers;
using Xunit;
using Object = UnityEngine.Object;

// Reserved modifiers applied on the next stage, ended when it is left, a new map after a loop; and the effects of the combat,
// boss-reward and artifact modifiers: each made by StageModifierCatalog.StageModifierFromDef and started/ended as the director does.
public class CombatModifierTests
{
    static StageModifierDirector Director => StageModifierDirector.instance;
    static CharacterMaster Player => PlayerCharacterMasterController.instances[0].master;

    /// <summary>
    /// Starts run 7 on golemplains with any extra commands and calls OnStart directly, skipping the
    /// director's reserve-and-apply path. Nothing ends the modifier for the caller, so tests call
    /// OnEnd themselves.
    /// </summary>
    static StageModifier Begin(string def, int stack = 1, params string[] lines)
    {
        Session.Play(new[] { "run 7", "stage golemplains" }.Concat(lines).ToArray());
        var modifier = StageModifierCatalog.StageModifierFromDef(def, stack);
        Assert.NotNull(modifier);
        modifier.OnStart();
        return modifier;
    }

    static List<CharacterMaster> Masters(string prefix) => Object.FindObjectsOfType<CharacterMaster>().Where(m => m.name.StartsWith(prefix)).ToList();
    static List<CharacterMaster> Monsters() => Object.FindObjectsOfType<CharacterMaster>().Where(c => c.teamIndex == TeamIndex.Monster).ToList();
    /// <summary>
    /// Where(m =&gt; m) keeps only members that still count as true as Unity objects, which drops
    /// destroyed bosses.
    /// </summary>
    static List<CharacterMaster> Bosses() => TeleporterInteraction.instance.bossGroup.combatSquad.readOnlyMembersList.Where(m => m).ToList();
    static List<SpawnCard> Deck()
    {
        var s = ClassicStageInfo.instance.monsterSelection;
        // Reads the spawn cards out of the stage's weighted monster selection, one per choice.
        return Enumerable.Range(0, s.Count).Select(i => s.GetChoice(i).value.spawnCard).ToList();
    }
    /// <summary>
    /// Single throws if the category is missing or appears twice.
    /// </summary>
    static DirectorCard[] Category(string name) => ClassicStageInfo.instance.monsterCategories.categories.Single(c => c.name == name).cards;
    /// <summary>
    /// The elite tiers are a private static field, so they are read by reflection. The tests
    /// compare costMultiplier values of that array before and after a modifier runs.
    /// </summary>
    static CombatDirector.EliteTierDef[] EliteTiers() => (CombatDirector.EliteTierDef[])typeof(CombatDirector).GetField("eliteTiers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    [Fact]
    public void EnteringAPortalAppliesItsModifiersOnTheNextStageEndsThemOnLeavingAndALoopMakesANewMap()
    {
        // Charging the teleporter makes the route portals appear. Each portal's stageModifiers
        // entries are "name=stack" strings.
        Session.Play("run 1", "stage golemplains", "charge");
        var portal = Host.Portals()[0].GetComponent<RiskOfRoutes.RoutePortalManager>();
        var mods = portal.stageModifiers.ToList();
        // Takes the first enemy-item entry; First throws if run 1's first portal offers none.
        var enemyItem = mods.Select(s => s.Split('=')).First(p => p[0].EndsWith("_EnemyItem"));
        var item = ItemCatalog.FindItemIndex(enemyItem[0].Replace("_EnemyItem", ""));
        var log = Session.Play("enter 0");
        Assert.Contains($"applying {mods.Count} modifiers", log);
        // The modifiers are compared by type, in the portal's order, and the reserved list is
        // emptied once they are applied.
        Assert.Equal(mods.Select(s => StageModifierCatalog.StageModifierFromDef(s.Split('=')[0], 1).GetType()), Director.activeModifiers.Select(m => m.GetType()));
        Assert.Empty(Director.reservedModifiers);
        // The expected team item count comes from GetItemStack with the entry's stack, so it
        // follows the item's tier.
        var stack = EnemyItemsModifier.GetItemStack(ItemCatalog.GetItemDef(item), int.Parse(enemyItem[1]));
        Assert.Equal(stack, Director.monsterTeamInventory.GetItemCountPermanent(item));

        log = Session.Play("leave");
        Assert.Contains($"clearing {mods.Count} modifiers", log);
        Assert.Contains("EnemyItems on end", log);
        Assert.Empty(Director.activeModifiers);
        // Ending EnemyItems takes the item back from the monster team's inventory.
        Assert.Equal(0, Director.monsterTeamInventory.GetItemCountPermanent(item));
        // Modifiers end in reverse order: two that save and restore the same elite tier cost leave it where it started.
        var costs = EliteTiers().Select(t => t.costMultiplier).ToArray();
        // Both are reserved by hand so that entering goolake applies them and leaving ends them,
        // without needing a portal.
        Director.reservedModifiers.AddRange(new[] { "MoreElites", "PowerfulElites" }.Select(n => new ModifierSync { name = n, stack = 1 }));
        Session.Play("stage goolake", "leave");
        Assert.Equal(costs, EliteTiers().Select(t => t.costMultiplier));

        // Loop end: a stage of order 5 that is left makes a new map from its start; earlier stages keep theirs.
        Session.Play("run 3", "stage golemplains", "charge", "enter 0");
        var map = Director.routeMap;
        Session.Play("stage skymeadow");
        // Moving to the next stage inside the loop keeps the same map object and advances the
        // current node off row 0.
        Assert.Same(map, Director.routeMap);
        Assert.NotEqual(0, Director.currentNode.y);
        Assert.Contains("Created new map", Session.Play("leave"));
        Assert.NotSame(map, Director.routeMap);
        // After the loop ends, the new map starts again at node (0, 0).
        Assert.Equal((0, 0), (Director.currentNode.x, Director.currentNode.y));
        // ...also when the stage has no teleporter left.
        Session.Play("run 3", "stage skymeadow");
        Object.Destroy(TeleporterInteraction.instance.gameObject);
        map = Director.routeMap;
        // "frame" lets the destruction take effect before the stage is left.
        Assert.Contains("Created new map", Session.Play("frame", "leave"));
        Assert.NotSame(map, Director.routeMap);
        // ...unless the primordial teleporter was charged: the moon is the next stage, the map is kept.
        Session.Play("run 3", "stage skymeadow", "charge");
        map = Director.routeMap;
        Session.Play("leave");
        Assert.Same(map, Director.routeMap);
        // Charging skymeadow's teleporter sends the run to the moon. The map is kept and marked as
        // visited there instead of being replaced.
        Assert.True(Director.routeMap.isMoonVisited);
    }

    [Fact]
    public void TheDirectorSkipsUnknownModifierNames()
    {
        Session.Play("run 7", "stage golemplains");
        Director.reservedModifiers.Add(new ModifierSync { name = "Nope", stack = 1 });
        Director.reservedModifiers.Add(new ModifierSync { name = "VoidEnemies", stack = 1 });
        var log = Session.Play("stage goolake");
        // The unknown name is logged and skipped, and the valid name after it is still applied.
        Assert.Contains("Modifier with def Nope is null", log);
        Assert.IsType<VoidEnemiesModifier>(Assert.Single(Director.activeModifiers));
        // A void jailer card in the deck shows that VoidEnemies really started.
        Assert.Contains(Deck(), c => c.prefab.name == "VoidJailerMaster");
    }

    [Fact]
    public void AurelioniteJoinsThePlayersForTheTeleporterEventAndLeaves()
    {
        var m = Begin("Aurelionite");
        Session.Play("teleport");
        // The gold titan joins the players' team when the teleporter event starts.
        var gold = Assert.Single(Masters("TitanGold"));
        Assert.Equal(TeamIndex.Player, gold.teamIndex);
        Assert.True(gold.GetBody().healthComponent.alive);
        Session.Play("charge");
        // Finishing the event removes it; the destroyed object converts to false.
        Assert.False(gold);
        Session.Play("stage goolake", "teleport");
        // The modifier was never ended, so the titan comes back on the next stage's teleporter
        // event.
        gold = Assert.Single(Masters("TitanGold"));
        m.OnEnd();
        Assert.False(gold);
        Session.Play("stage foggyswamp", "teleport");
        // After OnEnd, no titan joins on a later stage.
        Assert.Empty(Masters("TitanGold"));
    }

    [Theory]
    [InlineData("BossRedItem", ItemTier.Tier3)]
    [InlineData("BossYellowItem", ItemTier.Boss)]
    public void BossItemModifiersDropARewardOfTheirTierPerPlayer(string def, ItemTier tier)
    {
        var m = Begin(def);
        Session.Play("charge");
        var drops = Object.FindObjectsOfType<GenericPickupController>().Select(p => PickupCatalog.GetPickupDef(p.pickupIndex).itemTier).ToList();
        // There is one drop per player; this session has one player, so the list holds a single
        // drop of the given tier.
        Assert.Equal(new[] { tier }, drops);
        m.OnEnd();
        Session.Play("stage goolake", "charge");
        Assert.Empty(Object.FindObjectsOfType<GenericPickupController>());
    }

    [Theory]
    [InlineData("DroneBossGreen", "MissileDroneBroken", "FlameDroneBroken")]
    [InlineData("DroneBossRed", "MegaDroneBroken", "MegaDroneBroken")]
    public void DroneBossModifiersLeaveAFreeDroneOfTheirTierAtTheTeleporter(string def, string drone1, string drone2)
    {
        var m = Begin(def);
        Session.Play("charge");
        var free = Object.FindObjectsOfType<PurchaseInteraction>().Where(p => p.cost == 0 && p.name.Contains("Drone")).ToList();
        var d = Assert.Single(free);
        Assert.True(d.name.StartsWith(drone1) || d.name.StartsWith(drone2), d.name);
        // The free drone stands between 5 and 20 units from the teleporter.
        Assert.InRange((d.transform.position - TeleporterInteraction.instance.transform.position).magnitude, 5f, 20f);
        m.OnEnd();
        Session.Play("stage goolake", "charge");
        Assert.DoesNotContain(Object.FindObjectsOfType<PurchaseInteraction>(), p => p.cost == 0 && p.name.Contains("Drone"));
    }

    [Fact]
    public void MoreElitesLowersEveryEliteTierCostButTheLunarOneAndRestoresIt()
    {
        Session.Play("run 7", "stage golemplains");
        var before = EliteTiers().Select(t => t.costMultiplier).ToArray();
        var m = StageModifierCatalog.StageModifierFromDef("MoreElites", 2);
        m.OnStart();
        // Stack 2 applies one extra discount on top of the base 0.33. For example, with
        // elitesStackPercent at 10, f = 1 - 0.33 - 0.1 = 0.57, so a tier cost of 6 becomes 3.42.
        float f = 1f - 0.33f - RiskOfRoutes.RiskOfRoutes.elitesStackPercent.Value / 100f;
        var after = EliteTiers().Select(t => t.costMultiplier).ToArray();
        // The first tier already costs 1 and stays there, because costs are floored at 1 by Max.
        Assert.Equal(1f, after[0]);
        for (int i = 1; i < before.Length - 1; i++) Assert.Equal(System.Math.Max(before[i] * f, 1f), after[i], 3);
        // The last tier, the lunar one, keeps its cost.
        Assert.Equal(before[^1], after[^1]);
        m.OnEnd();
        // OnEnd puts back the exact saved costs.
        Assert.Equal(before, EliteTiers().Select(t => t.costMultiplier));
    }

    [Fact]
    public void PowerfulElitesBringsPostLoopElitesBeforeTheLoopAndTakesThemBack()
    {
        var m = Begin("PowerfulElites", 2);
        var tier = EliteTiers().Single(t => t.eliteTypes.Contains(RoR2Content.Elites.Poison));
        Assert.True(tier.isAvailable(SpawnCard.EliteRules.Default));
        Assert.False(tier.isAvailable(SpawnCard.EliteRules.Lunar));
        // The tier's base cost is 36, and stack 2 gives one discount. For example, 20 percent
        // gives 36 * 0.8 = 28.8.
        Assert.Equal(36f * (1f - RiskOfRoutes.RiskOfRoutes.tier2ElitesStackPercent.Value / 100f), tier.costMultiplier, 3);
        // The combat director, rich enough, now spawns a Malachite or Celestine elite on stage 1.
        var director = CombatDirector.instancesList[0];
        // The credit is raised so that the spawn attempt can afford an elite, and the test can
        // check which elite equipment the spawned monsters carry.
        director.monsterCredit = 100000f;
        Assert.True(director.AttemptSpawnOnTarget(Player.GetBody().transform));
        var spawned = Object.FindObjectsOfType<CharacterMaster>().Where(c => c.teamIndex == TeamIndex.Monster).Select(c => c.inventory.currentEquipmentIndex);
        Assert.Contains(spawned, e => e == RoR2Content.Elites.Poison.eliteEquipmentDef.equipmentIndex || e == RoR2Content.Elites.Haunted.eliteEquipmentDef.equipmentIndex);
        m.OnEnd();
        // After OnEnd the tier is no longer available under default rules and is back to its base
        // cost.
        Assert.False(tier.isAvailable(SpawnCard.EliteRules.Default));
        Assert.Equal(36f, tier.costMultiplier);
    }

    [Fact]
    public void LunarEnemiesAddsLunarMonstersToTheStageCardsAtAStackDiscount()
    {
        Session.Play("run 7", "stage golemplains");
        int basic = Category("Basic Monsters").Max(c => c.cost), mini = Category("Minibosses").Max(c => c.cost);
        StageModifierCatalog.StageModifierFromDef("LunarEnemies", 3).OnStart();
        // Stack 3 gives two stack discounts. For example, with lunarStackPercent at 10, f = 0.8,
        // and a top basic cost of 40 becomes (int)(40 * 0.8) = 32; the int cast drops any
        // fraction.
        float f = 1f - RiskOfRoutes.RiskOfRoutes.lunarStackPercent.Value * 2 / 100f;
        var exploder = Category("Basic Monsters").Single(c => c.spawnCard.prefab.name == "LunarExploderMaster");
        Assert.Equal((int)(basic * f), exploder.cost);
        // The selection weight equals the stack, 3.
        Assert.Equal(3, exploder.selectionWeight);
        Assert.All(Category("Minibosses").Where(c => c.spawnCard.prefab.name.StartsWith("Lunar")), c => Assert.Equal((int)(mini * f), c.cost));
        Assert.Equal(new[] { "LunarExploderMaster", "LunarGolemMaster", "LunarWispMaster" }, Deck().Select(c => c.prefab.name).Where(n => n.StartsWith("Lunar")).OrderBy(n => n));
        Session.Play("stage goolake");
        // The next stage's deck has no lunar monsters even though this modifier was never ended.
        Assert.DoesNotContain(Deck(), c => c.prefab.name.StartsWith("Lunar"));
    }

    [Fact]
    public void VoidEnemiesAddsVoidMonstersToTheStageCardsAndRemovesThem()
    {
        Session.Play("run 7", "stage golemplains");
        int mini = Category("Minibosses").Max(c => c.cost);
        var deck = Deck().Count;
        var m = StageModifierCatalog.StageModifierFromDef("VoidEnemies", 2);
        m.OnStart();
        var jailer = Category("Minibosses").Single(c => c.spawnCard.prefab.name == "VoidJailerMaster");
        // Stack 2 gives one discount off the most expensive miniboss cost, and the weight is 2.
        Assert.Equal((int)(mini * (1f - RiskOfRoutes.RiskOfRoutes.voidStackPercent.Value / 100f)), jailer.cost);
        Assert.Equal(2, jailer.selectionWeight);
        Assert.Contains(Category("Basic Monsters"), c => c.spawnCard.prefab.name == "VoidBarnacleMaster");
        // The modifier adds exactly three cards to the deck, and OnEnd takes back both the deck
        // entries and the category cards.
        Assert.Equal(deck + 3, Deck().Count);
        Assert.Contains(Deck(), c => c.prefab.name == "NullifierMaster");
        m.OnEnd();
        Assert.Equal(deck, Deck().Count);
        Assert.DoesNotContain(ClassicStageInfo.instance.monsterCategories.categories.SelectMany(c => c.cards), c => c.spawnCard.prefab.name.StartsWith("Void") || c.spawnCard.prefab.name.StartsWith("Nullifier"));
    }

    [Fact]
    public void OnlyFlyingKeepsOnlyAirMonstersInTheDeckAndRestoresIt()
    {
        Session.Play("run 7", "stage golemplains");
        var initial = ClassicStageInfo.instance.monsterSelection;
        // A card is set here so the test can see OnStart clear it: the combat director must not
        // keep a ground monster it already picked.
        CombatDirector.instancesList[0].currentMonsterCard = new DirectorCard();
        var m = StageModifierCatalog.StageModifierFromDef("OnlyFlying");
        m.OnStart();
        Assert.NotEmpty(Deck());
        Assert.All(Deck(), c => Assert.Equal(RoR2.Navigation.MapNodeGroup.GraphType.Air, c.nodeGraphType));
        Assert.True(initial.Count > Deck().Count);
        Assert.Null(CombatDirector.instancesList[0].currentMonsterCard);
        m.OnEnd();
        // OnEnd restores the original selection object itself, not a rebuilt copy.
        Assert.Same(initial, ClassicStageInfo.instance.monsterSelection);
    }

    [Fact]
    public void EnemyItemGivesTheMonsterTeamAndEachSpawnedMonsterTheItemAndCleansUp()
    {
        var m = Begin("Hoof_EnemyItem", 2);
        var second = StageModifierCatalog.StageModifierFromDef("Syringe_EnemyItem", 1);
        second.OnStart();
        var hoof = ItemCatalog.FindItemIndex("Hoof");
        // The monster team holds commonDefaultStack Hoofs per stack, so stack 2 gives twice that
        // number.
        Assert.Equal(Director.commonDefaultStack * 2, Director.monsterTeamInventory.GetItemCountPermanent(hoof));
        var before = Monsters();
        Session.Play("spawn cscBeetle");
        var beetle = Monsters().Except(before).Single().inventory; // each item once, however many EnemyItem modifiers run
        Assert.Equal(Director.commonDefaultStack * 2, beetle.GetItemCountPermanent(hoof));
        // Syringe at stack 1 gives one commonDefaultStack.
        Assert.Equal(Director.commonDefaultStack, beetle.GetItemCountPermanent(ItemCatalog.FindItemIndex("Syringe")));
        m.OnEnd();
        second.OnEnd();
        Assert.Equal(0, Director.monsterTeamInventory.GetItemCountPermanent(hoof));
        before = Monsters();
        Session.Play("spawn cscLesserWisp");
        // After both modifiers end, a new spawn gets no Hoof.
        Assert.Equal(0, Monsters().Except(before).Single().inventory.GetItemCountPermanent(hoof));
    }

    [Fact]
    public void EnemyItemStackFollowsTheItemTierAndTheExtraChance()
    {
        var chance = RiskOfRoutes.RiskOfRoutes.chanceForExtra;
        ItemDef Of(ItemTier t) => ItemCatalog.allItemDefs.First(d => d.tier == t);
        var old = chance.Value;
        try
        {
            chance.Value = 0;
            Session.Play("run 7");
            // With the extra chance off, stack 3 gives 5 per stack for Tier1 and VoidTier1, 3 for
            // Tier2, 1 for Tier3 and Boss, and a single Lunar item whatever the stack.
            var expected = new Dictionary<ItemTier, int> { [ItemTier.Tier1] = 15, [ItemTier.Tier2] = 9, [ItemTier.Tier3] = 3, [ItemTier.Boss] = 3, [ItemTier.VoidTier1] = 15, [ItemTier.Lunar] = 1 };
            foreach (var (tier, stack) in expected) Assert.Equal(stack, EnemyItemsModifier.GetItemStack(Of(tier), 3));
            chance.Value = 100;
            Session.Play("run 7");
            // At 100 percent every stack gets the extra: +3 for Tier1 and +2 for Tier2 at stack 3.
            Assert.Equal(15 + 3, EnemyItemsModifier.GetItemStack(Of(ItemTier.Tier1), 3));
            Assert.Equal(9 + 2, EnemyItemsModifier.GetItemStack(Of(ItemTier.Tier2), 3));
            // The chance is a percentage: at 10% most stacks get no extra.
            chance.Value = 10;
            Session.Play("run 7", "stage golemplains");
            // At 10 percent, about 20 of 200 Tier3 stacks should get an extra; the range 5 to 45
            // leaves room for chance.
            Assert.InRange(Enumerable.Range(0, 200).Count(_ => EnemyItemsModifier.GetItemStack(Of(ItemTier.Tier3), 1) > 1), 5, 45);
        }
        finally { chance.Value = old; }
    }

    [Fact]
    public void DoppelgangerSendsACopyOfThePlayerAfterTheCooldownUntilEnded()
    {
        var m = Begin("Doppelganger", 1, "give Hoof 2", "clock 600"); // the cooldown runs on Run.fixedTime, not the run clock
        Session.Play("frame 14000");
        // No doppelganger exists before the cooldown ends, even though the run clock was set
        // forward.
        Assert.DoesNotContain(Object.FindObjectsOfType<CharacterMaster>(), c => c.inventory.GetItemCountPermanent(RoR2Content.Items.InvadingDoppelganger) > 0);
        Session.Play("frame 500");
        var doppel = Assert.Single(Object.FindObjectsOfType<CharacterMaster>(), c => c.inventory.GetItemCountPermanent(RoR2Content.Items.InvadingDoppelganger) > 0);
        Assert.Equal(TeamIndex.Monster, doppel.teamIndex);
        // The copy carries the player's two Hoofs and uses the player's body prefab.
        Assert.Equal(2, doppel.inventory.GetItemCountPermanent(ItemCatalog.FindItemIndex("Hoof")));
        Assert.Equal(Player.bodyPrefab, doppel.bodyPrefab);
        // The copy belongs to the combat squad of the ShadowClone encounter.
        Assert.Contains(Object.FindObjectsOfType<CombatSquad>(), s => s.name.StartsWith("ShadowCloneEncounter") && s.readOnlyMembersList.Contains(doppel));
        m.OnEnd();
        Session.Play("frame 14500");
        // After OnEnd, more frames bring no second copy; the one already sent stays.
        Assert.Single(Object.FindObjectsOfType<CharacterMaster>(), c => c.inventory.GetItemCountPermanent(RoR2Content.Items.InvadingDoppelganger) > 0);
    }

    [Fact]
    public void BossAspectMakesTheTeleporterBossAFireElite()
    {
        var m = Begin("BossAspectModifier");
        // A beetle is spawned first so there is a non-boss monster to check that it stays without
        // the fire aspect.
        Session.Play("spawn cscBeetle", "charge");
        var fire = RoR2Content.Equipment.AffixRed.equipmentIndex;
        Assert.Equal(fire, Assert.Single(Bosses()).inventory.currentEquipmentIndex);
        Assert.All(Monsters().Except(Bosses()), c => Assert.NotEqual(fire, c.inventory.currentEquipmentIndex));
        m.OnEnd();
        Session.Play("stage goolake", "charge");
        Assert.NotEqual(fire, Assert.Single(Bosses()).inventory.currentEquipmentIndex);
    }

    [Fact]
    public void BossSwarmMakesTenWeakerTeleporterBosses()
    {
        var m = Begin("BossSwarmModifier");
        Session.Play("charge");
        var bosses = Bosses();
        Assert.Equal(10, bosses.Count);
        // Each of the ten bosses carries 5 CutHp.
        Assert.All(bosses, b => Assert.Equal(5, b.inventory.GetItemCountPermanent(RoR2Content.Items.CutHp)));
        m.OnEnd();
        Session.Play("stage goolake", "charge");
        Assert.Equal(0, Assert.Single(Bosses()).inventory.GetItemCountPermanent(RoR2Content.Items.CutHp));
    }

    [Fact]
    public void EachArtifactModifierEnablesItsArtifactForTheStageOnly()
    {
        Session.Play("run 7", "stage golemplains");
        // Mystery is added to the tier table's keys; the count check only makes sure the list was
        // filled.
        var names = StageModifierCatalog.artifactTiers.Keys.Append("Mystery").ToList();
        Assert.True(names.Count > 15);
        foreach (var name in names)
        {
            var def = ArtifactCatalog.FindArtifactDef(name);
            Assert.True(def, name);
            var m = StageModifierCatalog.StageModifierFromDef(name);
            Assert.IsType<ArtifactModifier>(m);
            // Each artifact must start off, which also shows that the previous loop pass's OnEnd
            // turned its own artifact off.
            Assert.False(RunArtifactManager.instance.IsArtifactEnabled(def), name);
            m.OnStart();
            Assert.True(RunArtifactManager.instance.IsArtifactEnabled(def), name);
            m.OnEnd();
            Assert.False(RunArtifactManager.instance.IsArtifactEnabled(def), name);
        }
    }
}
