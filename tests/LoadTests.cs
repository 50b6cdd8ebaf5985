/*
 * Starts the session once and checks what loading the plug-in leaves behind: the startup log, the
 * written config file, an options entry for each bound config entry, the registered expansion,
 * artifact, items and network prefab, and the chef station prefab.
 */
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
        // The config file is read from the BepInEx folder under the working directory.
        var config = File.ReadAllText(Path.Combine("BepInEx", "config", "dalreria.RiskOfRoutes.cfg"));
        Assert.Contains("Route Map Width = 4", config);
        Assert.Contains("BannedLunarConfig = ", config);
        var options = ModSettingsManager.mods.Values.Single().options;
        var entries = options.OfType<RiskOfOptions.Options.ConfigOption>().ToList();
        // The counts must match one to one, and each entry's key must also appear in the file.
        Assert.Equal(Host.pluginObject.GetComponent<RiskOfRoutes.RiskOfRoutes>().Config.Count, entries.Count); // every bound entry has its option
        Assert.All(entries, o => Assert.Contains($"{o.entry.Definition.Key} = ", config));
        // Besides the config options, exactly thirteen button options are registered.
        Assert.Equal(13, options.OfType<RiskOfOptions.Options.GenericButtonOption>().Count());
        Assert.Contains(RiskOfRoutes.RoutesExpansion.routesExpansion, RoR2.ExpansionManagement.ExpansionCatalog.expansionDefs);
        Assert.NotNull(ArtifactCatalog.FindArtifactDef("Mystery"));
        Assert.NotEqual(ItemIndex.None, RiskOfRoutes.Items.ModItemsManager.falseSonBless.itemIndex);
        Assert.NotEqual(ItemIndex.None, RiskOfRoutes.Items.ModItemsManager.soulCostCurse.itemIndex);
        Assert.Contains(R2API.PrefabAPI.networkPrefabs, p => p.name == "somethingUnique");
        // the chef's station takes copies of the game's props and leaves the game's assets as they are
        Assert.NotNull(RiskOfRoutes.AssetManager.chefPrefab.transform.Find("lunarTable"));
        // The original prefab still has no parent, which shows it was not moved under the chef
        // station.
        Assert.Null(UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<UnityEngine.GameObject>("RoR2/Base/bazaar/Bazaar_LunarTable.prefab").WaitForCompletion().transform.parent);
    }
}
