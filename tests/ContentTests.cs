/*
 * Checks content that needs little live play: that the language file resolves every token used by
 * the modifier catalog, the portal types and the HUD, and that the scene helper's green-portal,
 * colossus and intermission answers follow the stage order as the run moves on.
 */
using System;
using System.Linq;
using RiskOfRoutes.Helpers;
using RiskOfRoutes.StageModifiers;
using RoR2;
using Xunit;

public class ContentTests
{
    static SceneIndex Scene(string name) => SceneCatalog.FindSceneIndex(name);

    [Fact]
    public void LanguageFileHoldsEveryTokenTheCatalogAndTheMapGenerate()
    {
        // A Play with no steps only starts the session, so the catalogs and the language are
        // loaded.
        Session.Play();
        // Two tokens are made from each portal type's upper-cased name, skipping None; e.g.
        // Colossus gives ROUTENODE_COLOSSUS_NAME and ROUTENODE_COLOSSUS_DESCRIPTION.
        var tokens = StageModifierCatalog.AllGeneralDefs.SelectMany(d => new[] { d.nameToken, d.descriptionToken })
            .Concat(Enum.GetNames(typeof(RoutePortalType)).Where(n => n != "None").SelectMany(n => new[] { $"ROUTENODE_{n.ToUpper()}_NAME", $"ROUTENODE_{n.ToUpper()}_DESCRIPTION" }))
            .Concat(new[] { "EXPANSION_ROUTES_NAME", "ARTIFACT_MYSTERY_NAME", "ENTER_ROUTE_PORTAL", "SOUL", "POSITIVE", "NEGATIVE", "PUNISHMENT_BAR_NAME",
                RiskOfRoutes.Items.ModItemsManager.falseSonBless.nameToken, RiskOfRoutes.Items.ModItemsManager.soulCostCurse.descriptionToken }).ToList();
        // The lower bound keeps an almost empty catalog from making the All check pass trivially.
        Assert.True(tokens.Count > 80);
        // Language.GetString gives back the token itself when no string is found, so a different
        // result shows the token is defined.
        Assert.All(tokens, token => Assert.NotEqual(token, Language.GetString(token)));
    }

    [Fact]
    public void GreenPortalAndColossusScenesFollowTheStageOrder()
    {
        Session.Play("run 3", "stage golemplains");
        Assert.Equal((int)Scene("lemuriantemple"), SceneHelper.GetGreenPortalSceneIndex());
        // The second argument flips the answer: lemuriantemple counts as a colossus scene only
        // with false, habitat only with true.
        Assert.True(SceneHelper.IsSceneColossus(Scene("lemuriantemple"), false));
        Assert.False(SceneHelper.IsSceneColossus(Scene("habitat"), false));
        Assert.True(SceneHelper.IsSceneColossus(Scene("habitat"), true));
        Assert.False(SceneHelper.IsSceneColossus(Scene("goolake"), true));
        Assert.All(SceneHelper.GetNextStagesScenesList().choices.Select(c => c.value), s => Assert.Equal(2, s.stageOrder));

        Session.Play("stage goolake");
        Assert.True(SceneHelper.IsSceneColossus(Scene("habitatfall"), false));
        Session.Play("stage frozenwall");
        Assert.Equal((int)Scene("meridian"), SceneHelper.GetGreenPortalSceneIndex());
        Session.Play("stage dampcavesimple");
        // On dampcavesimple there is no green portal, which the helper reports as
        // SceneIndex.Invalid cast to int.
        Assert.Equal((int)SceneIndex.Invalid, SceneHelper.GetGreenPortalSceneIndex());
        Assert.False(SceneHelper.IsSceneColossus(Scene("meridian"), false));

        Assert.True(SceneHelper.IsSceneIntermission(Scene("bazaar")));
        Assert.False(SceneHelper.IsSceneIntermission(Scene("golemplains")));
    }
}
