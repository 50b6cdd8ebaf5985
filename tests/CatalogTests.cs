/*
 * Drives a hosted game session with text commands through Session.Play and checks the modifier
 * catalog: the defs built at load from the game's item and artifact catalogs, the pools and ban
 * lists, the per-run defs and bans built when a run starts, random selection, modded tier strings,
 * failed lookups and formatted names. Session.Capture runs code and returns what it logged, so log
 * lines are asserted as text. Catalog collections and the plugin's config entries are static and
 * shared by all tests in the session. The two tests here that change a config value save it first
 * and undo the change in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RiskOfRoutes.StageModifiers;
using RoR2;
using SamplePlugin;
using Xunit;
using Console = System.Console;
using Plugin = RiskOfRoutes.RiskOfRoutes;

// The modifier catalog and the run start, and the catalog rules they rest on.
public class CatalogTests
{
    // The onLoad handler that reads the ban lists from the config, as RoR2Application.onLoad runs it.
    static string PopulateLists() => Session.Capture(() => typeof(Plugin).GetMethod("PopulateLists", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
        .Invoke(Host.pluginObject.GetComponent<Plugin>(), null));

    /// <summary>
    /// Draws n selections for a Combat portal and keeps only the distinct names, so the result is
    /// the set of everything the catalog can offer for that tier and pool. A null result is stored
    /// as the string "null", so "nothing can be offered" shows up as the set {"null"}. The draws
    /// are random, so n must be large enough for every candidate to show up: if a candidate had a
    /// one-in-three chance on each draw, the chance it is missed in all 200 draws is (2/3)^200.
    /// </summary>
    static HashSet<string> Picks(HashSet<string> banned, ModifierTier tier, List<string> pool, int n = 200)
    {
        var picks = new HashSet<string>();
        // Capture keeps the catalog's log lines out of the test output; the picks are gathered
        // through the closure, not from the returned log.
        Session.Capture(() => { for (int i = 0; i < n; i++) picks.Add(StageModifierCatalog.SelectModifier(banned, RoutePortalType.Combat, tier, pool)?.name ?? "null"); });
        return picks;
    }

    [Fact]
    public void LoadBuildsEveryModifierDefPoolsAndBanLists()
    {
        Session.Play();
        var all = StageModifierCatalog.AllDefs;
        // Distinct counts names rather than entries, so a def listed twice in AllGeneralDefs would
        // not raise the count above 34.
        Assert.Equal(34, StageModifierCatalog.AllGeneralDefs.Select(d => d.name).Distinct().Count());
        Assert.All(StageModifierCatalog.AllGeneralDefs, d => Assert.True(all.ContainsKey(d.name), d.name));
        foreach (var item in ItemCatalog.itemDefs)
        {
            // Each bool comparison below checks both directions: the def exists exactly when the
            // condition holds. For example, a hidden Tier1 item gets no def at all, and a visible
            // Lunar item gets only its _LunarItem def.
            bool listed = !item.hidden && item.tier != ItemTier.NoTier && !item.ContainsTag(ItemTag.WorldUnique);
            bool printable = listed && (item.tier == ItemTier.Tier1 || item.tier == ItemTier.Tier2) && !item.ContainsTag(ItemTag.CannotCopy);
            Assert.True(printable == all.ContainsKey(item.name + "_Printer"), item.name + "_Printer");
            Assert.True((listed && item.tier != ItemTier.Lunar) == all.ContainsKey(item.name + "_EnemyItem"), item.name + "_EnemyItem");
            Assert.True((listed && item.tier == ItemTier.Lunar) == all.ContainsKey(item.name + "_LunarItem"), item.name + "_LunarItem");
        }
        // The artifact added by the settings tests is skipped, because it has no def in the
        // load-time table.
        foreach (var artifact in ArtifactCatalog.artifactDefs.Where(a => a.cachedName != SettingsTests.ModdedArtifact))
            Assert.True(all[artifact.cachedName].isArtifact, artifact.cachedName);
        // The count covers every Lunar-tier item, hidden or tagged, with none of the filters used
        // for the _LunarItem defs above.
        Assert.Equal(ItemCatalog.itemDefs.Count(i => i.tier == ItemTier.Lunar), StageModifierCatalog.lunarRegisteredDefs.Count);
        // tiers from the mod's tables, tokens from the game's defs
        Assert.True(all["Sacrifice"].tier == ModifierTier.Tier3 && all["Sacrifice"].isNegative && all["Sacrifice"].nameToken == RoR2Content.Artifacts.Sacrifice.nameToken);
        Assert.Equal(ModifierTier.Tier2, all["GoldOnHit_LunarItem"].tier);
        Assert.Equal("MODIFIER_MOREELITES_NAME", all["MoreElites"].nameToken);
        // every pool name resolves, printer sub-pools by tag
        foreach (var pool in new[] { StageModifierCatalog.generalNegativePool, StageModifierCatalog.itemTypePool, StageModifierCatalog.combatPool, StageModifierCatalog.healPool,
                     StageModifierCatalog.utilityPool, StageModifierCatalog.droneTypePool, StageModifierCatalog.rarePool, StageModifierCatalog.chefPool, StageModifierCatalog.enemyItemPool })
            Assert.All(pool, name => Assert.True(all.ContainsKey(name), name));
        // Printer defs go into the general item pool and also into tag-based sub-lists such as
        // damageItems and utilityItems.
        Assert.Contains("Syringe_Printer", StageModifierCatalog.itemTypePool);
        Assert.Contains("Syringe_Printer", StageModifierCatalog.damageItems);
        Assert.Contains("Hoof_Printer", StageModifierCatalog.utilityItems);
        Assert.Contains("Behemoth_EnemyItem", StageModifierCatalog.enemyItemPool);
        // ban lists read from the (default) config, default bans from the tables
        Assert.Contains("BearVoid", Plugin.bannedEnemyItems);
        Assert.Contains("LunarSun", Plugin.bannedLunarDefs);
        Assert.Contains("Command", Plugin.bannedArtifactDefs);
        Assert.Contains("Command", StageModifierCatalog.artifactDefaultBanList);
        Assert.DoesNotContain("Sacrifice", StageModifierCatalog.artifactDefaultBanList);
        Assert.Contains("LunarSun", StageModifierCatalog.lunarDefaultBanList);
    }

    [Fact]
    public void ConfigBanListsKeepKnownNamesAndBannedModifiersAreNeverOffered()
    {
        Session.Play();
        // The config values are saved so that the finally block can put them back for the tests
        // that run later.
        string modifiers = Plugin.bannedModifierConfig.Value, printers = Plugin.bannedPrinterConfig.Value;
        try
        {
            Plugin.bannedModifierConfig.Value = "MoreElites, Doppelganger, NotAModifier";
            Plugin.bannedPrinterConfig.Value = "Syringe, NoSuchItem";
            StageModifierCatalog.RunDefs.Clear(); // as at load: no run has built its defs yet
            // The handler is private, so it is called through reflection; its log is kept to check
            // the warning for the unknown item.
            var log = PopulateLists();
            Assert.Contains("MoreElites", Plugin.bannedModifierDefs);
            Assert.Contains("Doppelganger", Plugin.bannedModifierDefs);
            // Names that match no modifier are dropped from the list instead of being kept.
            Assert.DoesNotContain("NotAModifier", Plugin.bannedModifierDefs);
            Assert.Contains("Syringe", Plugin.bannedPrinterItems);
            Assert.DoesNotContain("NoSuchItem", Plugin.bannedPrinterItems);
            Assert.Contains("Couldnt find the def by NoSuchItem", log);

            // Starting a run builds bannedModifiersRun from the plugin's lists; the printer ban
            // "Syringe" shows up there as "Syringe_Printer".
            Session.Play("run 11");
            var banned = StageModifierDirector.instance.bannedModifiersRun;
            // xUnit's Subset takes the superset first, so this checks that all three names are in
            // the run's bans.
            Assert.Subset(banned, new HashSet<string> { "MoreElites", "Doppelganger", "Syringe_Printer" });
            var offered = Picks(banned, ModifierTier.Tier3, StageModifierCatalog.generalNegativePool);
            // MoreElites is a Tier1 stackable def, so a Tier3 request can still offer it; only the
            // ban keeps it out of these picks.
            Assert.DoesNotContain("MoreElites", offered);
            Assert.DoesNotContain("Doppelganger", offered);
            // With no bans, MoreElites does appear, which shows that it was missing above because
            // of the ban and not because of its tier. Each draw here comes from the whole general
            // negative pool, so 400 draws are used instead of 200.
            Assert.Contains("MoreElites", Picks(new HashSet<string>(), ModifierTier.Tier3, StageModifierCatalog.generalNegativePool, 400));
        }
        finally
        {
            Plugin.bannedModifierConfig.Value = modifiers;
            Plugin.bannedPrinterConfig.Value = printers;
            // PopulateLists filled these sets from the changed config, so restoring the config
            // strings alone would leave the test's names banned. They are removed here by hand.
            Plugin.bannedModifierDefs.ExceptWith(new[] { "MoreElites", "Doppelganger" });
            Plugin.bannedPrinterItems.Remove("Syringe");
        }
    }

    [Fact]
    public void StartingARunBuildsTheRunBansAndRunDefs() // its map: RouteTests
    {
        Session.Play("run 7");
        var director = StageModifierDirector.instance;
        Assert.NotNull(director);
        // The default bans from the tables reach the run with their suffixes: BearVoid as an enemy
        // item, LunarSun as a lunar item and Command as an artifact.
        Assert.Subset(director.bannedModifiersRun, new HashSet<string> { "BearVoid_EnemyItem", "LunarSun_LunarItem", "Command" });
        Assert.DoesNotContain("GoldOnHit_LunarItem", director.bannedModifiersRun);
        // Keys are sorted on both sides because dictionary order is not part of the comparison.
        Assert.Equal(StageModifierCatalog.AllDefs.Keys.OrderBy(k => k), StageModifierCatalog.RunDefs.Keys.OrderBy(k => k));
        // With the default config, negative artifact and lunar defs such as these join the general
        // negative pool. The modded-tier test moves Sacrifice out of it.
        Assert.Contains("Sacrifice", StageModifierCatalog.generalNegativePool);
        Assert.Contains("GoldOnHit_LunarItem", StageModifierCatalog.generalNegativePool);
    }

    [Fact]
    public void SelectModifierKeepsBansTierStackingAndAvailability()
    {
        Session.Play("run 5");
        var none = new HashSet<string>();
        // MoreElites T1 stackable, DroneBossGreen T1 not, OnlyFlying T2, Doppelganger T2 stackable, SoulCost T3
        var pool = new List<string> { "MoreElites", "DroneBossGreen", "OnlyFlying", "Doppelganger", "SoulCost", "NoSuchModifier" };
        // A Tier2 request gives the Tier2 defs plus the Tier1 ones that can stack. DroneBossGreen
        // (Tier1, not stackable) and SoulCost (Tier3) are never picked, and the unknown name is
        // skipped.
        Assert.Equal(new[] { "Doppelganger", "MoreElites", "OnlyFlying" }, Picks(none, ModifierTier.Tier2, pool).OrderBy(s => s));
        // A banned name is dropped from the candidates even when its tier fits.
        Assert.Equal(new[] { "Doppelganger", "MoreElites" }, Picks(new HashSet<string> { "OnlyFlying" }, ModifierTier.Tier2, pool).OrderBy(s => s));
        // At Tier1 a def does not have to be stackable, so DroneBossGreen is included.
        Assert.Equal(new[] { "DroneBossGreen", "MoreElites" }, Picks(none, ModifierTier.Tier1, pool).OrderBy(s => s));
        // Contains and not Equal, because a Tier3 request may also give stackable lower-tier defs.
        Assert.Contains("SoulCost", Picks(none, ModifierTier.Tier3, pool));
        // error paths: unknown name skipped, nothing left, empty pool
        var log = Session.Capture(() => Assert.Null(StageModifierCatalog.SelectModifier(none, RoutePortalType.Rare, ModifierTier.Tier1, new List<string> { "NoSuchModifier" })));
        // The unknown name is logged and skipped. With nothing left, the empty selection is logged
        // and null is returned.
        Assert.Contains("SelectModifier: Returning null for name NoSuchModifier", log);
        Assert.Contains("Selection is empty", log);
        log = Session.Capture(() => Assert.Null(StageModifierCatalog.SelectModifier(none, RoutePortalType.Rare, ModifierTier.Tier1, new List<string>())));
        // An empty pool gives a different log line, one that names the portal type.
        Assert.Contains("Couldnt get pool for portal type - Rare", log);
        // isAvailable: the yellow printer needs a player holding a boss item
        var printer = new List<string> { "YellowPrinter" };
        // Only one candidate is possible here, so three draws are enough. Without a boss item in
        // any player's inventory, every draw gives null.
        Assert.Equal(new[] { "null" }, Picks(none, ModifierTier.Tier1, printer, 3));
        Session.Play("give Knurl");
        Assert.Equal(new[] { "YellowPrinter" }, Picks(none, ModifierTier.Tier1, printer, 3));
    }

    [Fact]
    public void CreateRunPoolsAppliesModdedTierStrings()
    {
        Session.Play();
        // These are saved so the finally block can restore them and rebuild a default run.
        string artifacts = Plugin.moddedArtifactsConfig.Value, lunars = Plugin.moddedLunarsConfig.Value;
        try
        {
            // Each entry is name=sign=tier: "+" makes the def not negative, "-" makes it negative,
            // and the number sets the tier. For example, Sacrifice=+=2 becomes a Tier2,
            // non-negative Sacrifice def, and Bomb=-=1 a negative Tier1 Bomb.
            Plugin.moddedArtifactsConfig.Value = "Sacrifice=+=2,Bomb=-=1,broken";
            // Lunar entries use the bare item name; the tier lands on the _LunarItem def, as with
            // GoldOnHit_LunarItem below.
            Plugin.moddedLunarsConfig.Value = "GoldOnHit=+=3,RepeatHeal=-=2";
            Session.Play("run 9");
            var run = StageModifierCatalog.RunDefs;
            Assert.True(run["Sacrifice"].tier == ModifierTier.Tier2 && !run["Sacrifice"].isNegative && run["Sacrifice"].isArtifact);
            // A modded def gets a new tier and sign but keeps the game's name token.
            Assert.Equal(StageModifierCatalog.AllDefs["Sacrifice"].nameToken, run["Sacrifice"].nameToken);
            Assert.True(run["Bomb"].tier == ModifierTier.Tier1 && run["Bomb"].isNegative);
            Assert.True(run["GoldOnHit_LunarItem"].tier == ModifierTier.Tier3 && !run["GoldOnHit_LunarItem"].isNegative);
            Assert.Equal(ModifierTier.Tier2, run["RepeatHeal_LunarItem"].tier);
            // Defs with no modded entry are the very same objects as the load-time defs, not
            // copies.
            Assert.Same(StageModifierCatalog.AllDefs["Swarms"], run["Swarms"]);
            // Modded defs that are no longer negative move to the rare pool; Bomb, still negative,
            // stays in the general negative pool.
            Assert.Contains("Sacrifice", StageModifierCatalog.rarePool);
            Assert.Contains("GoldOnHit_LunarItem", StageModifierCatalog.rarePool);
            Assert.DoesNotContain("Sacrifice", StageModifierCatalog.generalNegativePool);
            Assert.Contains("Bomb", StageModifierCatalog.generalNegativePool);
            // During a run, FindModifier returns the run's def, so the modded tier is the one
            // used.
            Assert.Same(run["Sacrifice"], StageModifierCatalog.FindModifier("Sacrifice"));
            // a modded tier keeps the def's availability: an artifact already on in the run is not offered
            Session.Play("run 9 artifacts Sacrifice");
            // Sacrifice is already enabled for this run, so a Tier2 request for it gives only
            // null.
            Assert.Equal(new[] { "null" }, Picks(new HashSet<string>(), ModifierTier.Tier2, new List<string> { "Sacrifice" }, 3));
        }
        finally
        {
            Plugin.moddedArtifactsConfig.Value = artifacts;
            Plugin.moddedLunarsConfig.Value = lunars;
            // The RunDefs and pools were built from the modded strings, so a new run rebuilds them
            // from the restored config.
            Session.Play("run 9");
        }
    }

    [Fact]
    public void UnknownModifierNamesGiveNullWithALogLine()
    {
        Session.Play("run 3");
        var log = Session.Capture(() =>
        {
            Assert.Null(StageModifierCatalog.FindModifier("NoSuchModifier"));
            // A name without a known suffix is looked up as an artifact, which gives the second
            // log line.
            Assert.Null(StageModifierCatalog.StageModifierFromDef("NoSuchModifier"));
            // The _Printer suffix is removed before the item lookup, so the log names NoSuchItem.
            Assert.Null(StageModifierCatalog.StageModifierFromDef("NoSuchItem_Printer"));
            Assert.NotNull(StageModifierCatalog.StageModifierFromDef("Syringe_Printer"));
        });
        Assert.Contains("FindModifier: Missing the host modifier with name NoSuchModifier", log);
        Assert.Contains("Could not find artifact by the name NoSuchModifier", log);
        Assert.Contains("Could not find item by the name NoSuchItem", log);
    }

    [Fact]
    public void NamesAndDescriptionsAreFormattedPerKind()
    {
        Session.Play("run 4");
        var all = StageModifierCatalog.AllDefs;
        // Both helpers format a ModifierSync with the given stack against the load-time def.
        string Name(string def, int stack = 1) => StageModifierCatalog.GetModifierNameFormatted(new ModifierSync(all[def], stack), all[def]);
        string Desc(string def, int stack = 1) => StageModifierCatalog.GetModifierDescriptionFormatted(new ModifierSync(all[def], stack), all[def]);
        Assert.Equal("More Elites", Name("MoreElites"));
        // A stack above 1 adds " - x" and the stack number to the plain name.
        Assert.Equal("More Elites - x2", Name("MoreElites", 2));
        // Item-based names wrap the game's item name in a color tag, then add the kind of
        // modifier.
        Assert.Equal("<color=#FFFFFF>Soldier's Syringe</color> Printer", Name("Syringe_Printer"));
        Assert.Equal("A printer that prints <color=#FFFFFF>Soldier's Syringe</color> appears on the stage.", Desc("Syringe_Printer"));
        Assert.Equal("Enemy <color=#E7543A>Brilliant Behemoth</color> x2", Name("Behemoth_EnemyItem", 2));
        // The number shown is the item count, not the modifier stack. At stack 2, Ukulele (a Tier2
        // item) shows 6 and Brilliant Behemoth (Tier3) shows 2, the same 3-per-stack and
        // 1-per-stack counts that GetItemStack gives with the extra chance off.
        Assert.Equal("Enemy <color=#77FF17>Ukulele</color> x6", Name("ChainLightning_EnemyItem", 2));
        Assert.Equal("Lunar <color=#307FFF>Brittle Crown</color>", Name("GoldOnHit_LunarItem"));
        // The lunar description depends on this director flag, so the test sets it both ways and
        // leaves it false.
        StageModifierDirector.instance.purifyLunarItemModifier = true;
        Assert.EndsWith("turned into a pearl.", Desc("GoldOnHit_LunarItem"));
        StageModifierDirector.instance.purifyLunarItemModifier = false;
        Assert.EndsWith("It is taken away when the stage ends.", Desc("GoldOnHit_LunarItem"));
        Assert.Equal("<style=cWorldEvent>Monsters drop items on death, but Chests no longer spawn.</style>", Desc("Sacrifice"));
        // The Doppelganger description includes its cooldown text for the given stack.
        Assert.Contains(RiskOfRoutes.StageModifiers.CombatModifiers.DoppelgangerModifier.GetCooldownString(2), Desc("Doppelganger", 2));
        var unknown = new ModifierDef("NoSuchItem_Printer", ModifierTier.Tier1);
        // For an item name that is not found, the printer name falls back to the name before the
        // suffix with " Printer" added, and no color tag.
        Assert.Equal("NoSuchItem Printer", StageModifierCatalog.GetModifierNameFormatted(new ModifierSync(unknown), unknown));
    }
}
