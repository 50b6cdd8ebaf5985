/*
 * Drives the mod's settings popouts through host "option" lines, then clicks choices and presses
 * the All, None and Default buttons by invoking their onClick handlers directly. After each step
 * the tests check the checkbox state, the in-memory ban set and the config string. Each test first
 * copies the config value and ban set and restores them in finally, after destroying every popout.
 * Plug-in state and the session persist from one test to the next. Two tests also play "run" lines
 * to check that the written config reaches the director's per-run banned list.
 */
using System.Collections.Generic;
using System.Linq;
using RiskOfRoutes;
using RiskOfRoutes.StageModifiers;
using RiskOfRoutes.UI;
using RoR2;
using RoR2.UI;
using SamplePlugin;
using UnityEngine;
using Xunit;
using Plugin = RiskOfRoutes.RiskOfRoutes;

// The Risk Of Options button entries, their popouts, the popout state cycle and the config strings they write.
public class SettingsTests
{
    /// <summary>
    /// The name the modded-artifact test registers when the catalog has no artifact by that name,
    /// so the popout has exactly one entry to list.
    /// </summary>
    public const string ModdedArtifact = "TestModdedArtifact";

    // Presses the option button (host word) and returns the popout it opened: the newest under the mod's menu canvas.
    static RoutesPopoutController Open(string option)
    {
        Session.Play("option " + option);
        var canvas = ModUIManager.globalCanvas.transform;
        // The newest child is last in sibling order, so index childCount - 1 picks it. If the
        // press created nothing and the canvas is empty, Unity's GetChild throws and the test
        // fails here.
        return canvas.GetChild(canvas.childCount - 1).GetComponent<RoutesPopoutController>();
    }

    // Closes the popouts again, so later tests' frames do not step them.
    static void Close()
    {
        // DestroyImmediate removes the child at once, so childCount drops on every pass and the
        // loop ends; a deferred Destroy would leave the count unchanged and never exit.
        var canvas = ModUIManager.globalCanvas.transform;
        while (canvas.childCount > 0) Object.DestroyImmediate(canvas.GetChild(0).gameObject);
    }

    /// <summary>
    /// One controller per child of the popout's container, in sibling order; a child lacking the
    /// component contributes null.
    /// </summary>
    static List<PopoutChoiceController> Choices(RoutesPopoutController popout) =>
        Enumerable.Range(0, popout.container.childCount).Select(i => popout.container.GetChild(i).GetComponent<PopoutChoiceController>()).ToList();

    /// <summary>
    /// Calling the UnityEvent directly runs the listeners without pointer input or the button's
    /// interactable check.
    /// </summary>
    static void Click(PopoutChoiceController choice) => choice.hgButton.onClick.Invoke();
    static void Press(GameObject button) => button.GetComponent<HGButton>().onClick.Invoke();

    [Fact]
    public void StageModifierPopoutTogglesBansAndWritesTheConfig()
    {
        // No lines: this only makes sure the plug-in has started, so the config entries read next
        // exist.
        Session.Play();
        var config = Plugin.bannedModifierConfig.Value;
        // Copied into a new set because the test mutates the plug-in's set in place, and finally
        // needs the original names back.
        var bans = new HashSet<string>(Plugin.bannedModifierDefs);
        try
        {
            var popout = Open("Toggle Stage Modifiers");
            Assert.Equal("Stage Modifiers", popout.title.token);
            var choices = Choices(popout);
            // The press is repeated mid-test to prove reuse: same instance and an unchanged child
            // count.
            Assert.Same(popout, Open("Toggle Stage Modifiers")); // the second press reuses it, listing each def once
            Assert.Equal(choices.Count, Choices(popout).Count);
            Assert.Equal(StageModifierCatalog.AllGeneralDefs.Select(d => d.name).Distinct().OrderBy(n => n), choices.Select(c => c.defName).Distinct().OrderBy(n => n));
            var elites = choices.First(c => c.defName == "MoreElites");
            var flying = choices.First(c => c.defName == "OnlyFlying");
            Click(elites);
            Click(flying);
            // A click on an enabled general modifier goes from DefaultEnabled to DefaultDisabled
            // and greys its image to 0.3.
            Assert.Equal(CheckboxState.DefaultDisabled, elites.currentIndex);
            Assert.Equal(new Color(0.3f, 0.3f, 0.3f), elites.image.color);
            // Subset here checks that both clicked names are now in the banned set.
            Assert.Subset(Plugin.bannedModifierDefs, new HashSet<string> { "MoreElites", "OnlyFlying" });
            Assert.Contains("MoreElites", Plugin.bannedModifierConfig.Value.Split(','));
            // A second click on the same choice un-bans it and drops it from the config, while the
            // other ban stays.
            Click(elites);
            Assert.Equal(CheckboxState.DefaultEnabled, elites.currentIndex);
            Assert.DoesNotContain("MoreElites", Plugin.bannedModifierDefs);
            Assert.DoesNotContain("MoreElites", Plugin.bannedModifierConfig.Value);
            Assert.Contains("OnlyFlying", Plugin.bannedModifierConfig.Value);

            Press(popout.noneButton);
            Assert.All(choices, c => Assert.Equal(CheckboxState.DefaultDisabled, c.currentIndex));
            // None bans every def, so the config holds one entry per distinct def name, separated
            // by ", ".
            Assert.Equal(choices.Select(c => c.defName).Distinct().Count(), Plugin.bannedModifierConfig.Value.Split(", ").Length);
            Press(popout.allButton);
            Assert.Empty(Plugin.bannedModifierDefs);
            // All leaves the config as an empty string, so a Split on it would give one empty
            // entry, not zero.
            Assert.Equal("", Plugin.bannedModifierConfig.Value);
            Press(popout.noneButton);
            Press(popout.defaultButton); // no default bans for stage modifiers: clears the list and the config
            Assert.Empty(Plugin.bannedModifierDefs);
            Assert.Equal("", Plugin.bannedModifierConfig.Value);
            Assert.All(choices, c => Assert.Equal(CheckboxState.DefaultEnabled, c.currentIndex));
        }
        finally
        {
            Close();
            // Restoring the config and refilling the same set object keeps references held
            // elsewhere valid.
            Plugin.bannedModifierConfig.Value = config;
            Plugin.bannedModifierDefs.Clear();
            Plugin.bannedModifierDefs.UnionWith(bans);
        }
    }

    [Fact]
    public void ArtifactPopoutShowsTiersCyclesStatesAndDefaultRestoresDefaultBans()
    {
        Session.Play();
        var config = Plugin.bannedArtifactConfig.Value;
        var bans = new HashSet<string>(Plugin.bannedArtifactDefs);
        try
        {
            var popout = Open("Toggle Artifact Modifiers");
            var choices = Choices(popout);
            // The artifact popout lists exactly the keys of artifactTiers, no more and no fewer.
            Assert.Equal(StageModifierCatalog.artifactTiers.Keys.OrderBy(k => k), choices.Select(c => c.defName).OrderBy(k => k));
            var sacrifice = choices.First(c => c.defName == "Sacrifice");
            var command = choices.First(c => c.defName == "Command");
            // An artifact that is not banned shows its tier state; Sacrifice is enabled at the
            // start and shows Negative_Tier3.
            Assert.Equal(CheckboxState.Negative_Tier3, sacrifice.currentIndex);
            // checkboxStates is indexed by the enum's int value, and the active child is the
            // visible checkbox.
            Assert.True(sacrifice.checkboxStates[(int)CheckboxState.Negative_Tier3].activeSelf);
            Assert.Equal(CheckboxState.DefaultDisabled, command.currentIndex);
            Click(sacrifice);
            Assert.Equal(CheckboxState.DefaultDisabled, sacrifice.currentIndex);
            // Banning hides the tier checkbox that was active.
            Assert.False(sacrifice.checkboxStates[(int)CheckboxState.Negative_Tier3].activeSelf);
            Assert.Contains("Sacrifice", Plugin.bannedArtifactDefs);
            Assert.Contains("Sacrifice", Plugin.bannedArtifactConfig.Value.Split(','));
            Click(command);
            Assert.Equal(CheckboxState.Negative_Tier3, command.currentIndex); // artifactTiers: Command is tier 3, negative
            // GetState maps a tier and a flag to a state: tier 2 with false gives Positive_Tier2,
            // so true selects the negative states.
            Assert.Equal(CheckboxState.Positive_Tier2, PopoutChoiceController.GetState(2, false));
            // Tier 0 gives DefaultEnabled even with the negative flag set.
            Assert.Equal(CheckboxState.DefaultEnabled, PopoutChoiceController.GetState(0, true));
            Assert.DoesNotContain("Command", Plugin.bannedArtifactDefs);
            Press(popout.defaultButton);
            // Default replaces the whole set with artifactDefaultBanList, not merging it, and
            // writes it joined by ", ".
            Assert.Equal(StageModifierCatalog.artifactDefaultBanList.OrderBy(n => n), Plugin.bannedArtifactDefs.OrderBy(n => n));
            Assert.Equal(StageModifierCatalog.artifactDefaultBanList.OrderBy(n => n), Plugin.bannedArtifactConfig.Value.Split(", ").OrderBy(n => n));
            // Sacrifice is back to enabled and Command back to banned, the same states they
            // started with.
            Assert.Equal(CheckboxState.Negative_Tier3, sacrifice.currentIndex);
            Assert.Equal(CheckboxState.DefaultDisabled, command.currentIndex);
        }
        finally
        {
            Close();
            Plugin.bannedArtifactConfig.Value = config;
            Plugin.bannedArtifactDefs.Clear();
            Plugin.bannedArtifactDefs.UnionWith(bans);
        }
    }

    [Fact]
    public void EnemyItemPopoutDefaultRestoresTheShippedBans()
    {
        Session.Play();
        var config = Plugin.bannedEnemyConfig.Value;
        var bans = new HashSet<string>(Plugin.bannedEnemyItems);
        try
        {
            // DefaultValue is the config entry's built-in default, a ", "-separated string; the
            // query re-runs each time shipped is enumerated.
            var shipped = ((string)Plugin.bannedEnemyConfig.DefaultValue).Split(", ").OrderBy(n => n);
            var popout = Open("Toggle Red Enemy Items");
            Press(popout.noneButton);
            Press(popout.defaultButton); // the red ones back to their shipped bans, the other tiers' bans kept
            Assert.Equal(shipped, Plugin.bannedEnemyConfig.Value.Split(", ").OrderBy(n => n));
            // Starting a run makes the director build its banned list from the config just
            // written.
            Session.Play("run 3");
            // Each banned enemy item enters the run's list as its name plus "_EnemyItem".
            Assert.Equal(shipped.Select(n => n + "_EnemyItem"), StageModifierDirector.instance.bannedModifiersRun.Where(n => n.EndsWith("_EnemyItem")).OrderBy(n => n));
        }
        finally
        {
            Close();
            Plugin.bannedEnemyConfig.Value = config;
            Plugin.bannedEnemyItems.Clear();
            Plugin.bannedEnemyItems.UnionWith(bans);
        }
    }

    [Fact]
    public void ModdedArtifactPopoutWritesNameSignTierStrings()
    {
        Session.Play();
        if (ArtifactCatalog.FindArtifactDef(ModdedArtifact) == null) // as another plug-in adds its artifact
        {
            var def = ScriptableObject.CreateInstance<ArtifactDef>();
            def.cachedName = ModdedArtifact;
            // Registers the artifact through R2API's content addition so the catalog and the
            // popout can find it.
            R2API.ContentAddition.AddArtifactDef(def);
        }
        var config = Plugin.moddedArtifactsConfig.Value;
        try
        {
            // Clearing both the info and the config makes the artifact start unconfigured, which
            // shows as DefaultDisabled.
            Plugin.moddedArtifactsInfo.Clear();
            Plugin.moddedArtifactsConfig.Value = "";
            var popout = Open("Configure Modded Artifacts");
            var choice = Assert.Single(Choices(popout));
            Assert.Equal(ModdedArtifact, choice.defName);
            Assert.Equal(CheckboxState.DefaultDisabled, choice.currentIndex);
            var seen = new List<string>();
            // Seven clicks walk the whole cycle: positive tiers 1 to 3, negative tiers 1 to 3,
            // then back to an empty config.
            for (int i = 0; i < 7; i++) { Click(choice); seen.Add(Plugin.moddedArtifactsConfig.Value); }
            // Each config string is name=sign=tier. For example, the fourth click gives
            // "TestModdedArtifact=-=1".
            Assert.Equal(new[] { "=+=1", "=+=2", "=+=3", "=-=1", "=-=2", "=-=3" }.Select(s => ModdedArtifact + s).Append(""), seen);

            Press(popout.allButton);
            // All sets the first positive state, tier 1, rather than keeping any earlier state.
            Assert.Equal(ModdedArtifact + "=+=1", Plugin.moddedArtifactsConfig.Value);
            Assert.Equal(CheckboxState.Positive_Tier1, choice.currentIndex);
            Session.Play("run 2");
            // A configured modded artifact stays out of the run's ban list; once None empties the
            // config, the next run bans it.
            Assert.DoesNotContain(ModdedArtifact, StageModifierDirector.instance.bannedModifiersRun);
            Press(popout.noneButton);
            Assert.Equal("", Plugin.moddedArtifactsConfig.Value);
            Assert.Equal(CheckboxState.DefaultDisabled, choice.currentIndex);
            Session.Play("run 2");
            Assert.Contains(ModdedArtifact, StageModifierDirector.instance.bannedModifiersRun);
        }
        finally
        {
            Close();
            Plugin.moddedArtifactsConfig.Value = config;
            // The info is only cleared here, not restored, so the next use rebuilds it.
            Plugin.moddedArtifactsInfo.Clear();
        }
    }
}
