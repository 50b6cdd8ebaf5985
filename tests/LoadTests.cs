using System.IO;
using System.Linq;
using RiskOfOptions;
using RoR2;
using Xunit;

public class LoadTests
{
    [Fact]
    public void LoadingThePlugInWritesConfigRegistersContentAndLoadsAssets()
    {
        Session.Play();
        Assert.Contains("CheckAssetsLoaded: All assets loaded", Session.startLog);
        var config = File.ReadAllText(Path.Combine("BepInEx", "config", "dalreria.RiskOfRoutes.cfg"));
        Assert.Contains("Route Map Width = 4", config);
        Assert.Contains("BannedLunarConfig = ", config);
        Assert.True(ModSettingsManager.mods.Values.Single().options.Count > 50);
        Assert.Contains(RiskOfRoutes.RoutesExpansion.routesExpansion, RoR2.ExpansionManagement.ExpansionCatalog.expansionDefs);
        Assert.NotNull(ArtifactCatalog.FindArtifactDef("Mystery"));
        Assert.NotEqual(ItemIndex.None, RiskOfRoutes.Items.ModItemsManager.falseSonBless.itemIndex);
        Assert.Contains(R2API.PrefabAPI.networkPrefabs, p => p.name == "somethingUnique");
    }
}
