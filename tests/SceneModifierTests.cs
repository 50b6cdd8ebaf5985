/*
 * Scene modifier tests reserve modifiers on the director, play the next stage so that the director
 * starts them there, and then check inventories, spawned interactables, the teleporter and the log
 * text Session.Play returns. Playing "leave" ends the stage, and its log is checked for each
 * modifier's end line. Apply always replays run 11 on golemplains before goolake, so counts depend
 * on that seed. WithConfig plays an empty session before changing a config entry and restores the
 * old value in finally, so one fact's setting does not leak into the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using RiskOfRoutes;
using RiskOfRoutes.Items;
using RoR2;
using RoR2.UI;
using SamplePlugin;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Mod = RiskOfRoutes.RiskOfRoutes;
using Object = UnityEngine.Object;

// The effects of the scene, printer, drone, repair, mountain, soul-cost and lunar-item modifiers (reserved as a portal does, started by the
// director on the next stage, ended when it is left), and the teleporter holograms, Mystery artifact, soul cost and False Son's Heart.
public class SceneModifierTests
{
    static StageModifierDirector Director => StageModifierDirector.instance;
    /// <summary>
    /// The first player's master; Count reads that player's permanent item count by catalog name.
    /// </summary>
    static CharacterMaster Player => PlayerCharacterMasterController.instances[0].master;
    static Inventory Inv => Player.inventory;
    static int Count(string item) => Inv.GetItemCountPermanent(ItemCatalog.FindItemIndex(item));

    // Starts run 11 on golemplains, plays `before`, reserves the modifiers ("Name=stack,...") and begins goolake, where they start.
    static string Apply(string mods, params string[] before)
    {
        Session.Play(new[] { "run 11", "stage golemplains" }.Concat(before).ToArray());
        // Each "Name=stack" pair becomes one ModifierSync; a pair without a stack makes int.Parse
        // throw.
        foreach (var m in mods.Split(',')) Director.reservedModifiers.Add(new ModifierSync { name = m.Split('=')[0], stack = int.Parse(m.Split('=')[1]) });
        return Session.Play("stage goolake", "frame");
    }

    /// <summary>
    /// Unity names spawned copies prefab + "(Clone)", so this picks the printers of one prefab.
    /// </summary>
    static List<ShopTerminalBehavior> Printers(string prefab) => Object.FindObjectsOfType<ShopTerminalBehavior>().Where(s => s.name == prefab + "(Clone)").ToList();
    /// <summary>
    /// The spawn card is loaded synchronously with WaitForCompletion and placed with a default
    /// placement rule.
    /// </summary>
    static GameObject Spawn(string card) => DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(
        UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<SpawnCard>(card).WaitForCompletion(), new DirectorPlacementRule(), Run.instance.stageRng));
    static ItemDef Item(ShopTerminalBehavior s) => ItemCatalog.GetItemDef(PickupCatalog.GetPickupDef(s.pickupIndex).itemIndex);
    static void WithConfig<T>(BepInEx.Configuration.ConfigEntry<T> entry, T value, Action body)
    {
        Session.Play();
        var old = entry.Value;
        entry.Value = value;
        try { body(); } finally { entry.Value = old; }
    }

    [Fact]
    public void MoreDronesSpendsItsShareOfTheSceneBudgetOnDrones()
    {
        var log = Apply("MoreDrones=2");
        // Reads placements logged after the modifier's start line and stops at the first name not
        // starting with "iscBroken", so only the drones the modifier placed are counted.
        var placed = Regex.Matches(log.Substring(log.IndexOf("MoreDronesModifier start")), @"Succesfully placed (\w+)").Select(m => m.Groups[1].Value).TakeWhile(n => n.StartsWith("iscBroken")).ToList();
        var spawned = int.Parse(Regex.Match(log, @"Spawned (\d+) more drones").Groups[1].Value);
        Assert.Equal(placed.Count, spawned);
        var cards = ClassicStageInfo.instance.interactableCategories.categories.Single(c => c.name == "Drones").cards;
        // Budget is scene credits times stack 2 times 0.33, truncated, e.g. 100 credits give 66;
        // with a cheapest card of 15, spent must lie in 52..66, allowing a remainder smaller than
        // one card.
        int budget = (int)(ClassicStageInfo.instance.sceneDirectorInteractibleCredits * 2 * 0.33f), spent = placed.Sum(n => cards.First(c => c.spawnCard.name == n).cost);
        Assert.InRange(spent, budget - cards.Min(c => c.cost) + 1, budget);
        Assert.Contains("MoreDronesModifier end", Session.Play("leave"));

        // With the stack percent at 0 the budget share is nothing and no drones spawn.
        WithConfig(Mod.droneStackPercent, 0, () => Assert.Contains("Spawned 0 more drones", Apply("MoreDrones=3")));
    }

    [Fact]
    public void UpgradeDronesUpgradesEachOfThePlayersDronesOncePerStack()
    {
        Session.Play("run 11", "stage golemplains");
        // Money to buy both broken drones so the player owns two minions.
        Player.GiveMoney(1000);
        Spawn("RoR2/Base/Drones/iscBrokenDrone1.asset");
        Spawn("RoR2/Base/Drones/iscBrokenMegaDrone.asset");
        Session.Play("buy Drone1Broken", "buy MegaDroneBroken");
        var drones = Object.FindObjectsOfType<MinionOwnership>().Where(m => m.ownerMaster == Player).Select(m => m.GetComponent<CharacterMaster>()).ToList();
        Assert.Equal(2, drones.Count);
        Director.reservedModifiers.Add(new ModifierSync { name = "UpgradeDrones", stack = 2 });
        Session.Play("stage goolake");
        // Each owned drone gets one hidden upgrade per stack, 2 here, while the player's own
        // inventory gets none.
        Assert.All(drones, d => Assert.Equal(2, d.inventory.GetItemCountPermanent(DLC3Content.Items.DroneUpgradeHidden)));
        Assert.Equal(0, Inv.GetItemCountPermanent(DLC3Content.Items.DroneUpgradeHidden));
        Session.Play("leave");
        // The upgrades stay on the drones after the stage ends.
        Assert.All(drones, d => Assert.Equal(2, d.inventory.GetItemCountPermanent(DLC3Content.Items.DroneUpgradeHidden)));
    }

    [Fact]
    public void EachItemPrinterIsThePrinterOfItsItemsTierAndPrintsThatItem()
    {
        Apply("Mushroom_Printer=1,Infusion_Printer=1");
        // Several white printers may exist, so only those printing Mushroom are kept.
        var white = Printers("Duplicator").Where(p => Item(p).name == "Mushroom").ToList();
        var green = Printers("DuplicatorLarge");
        Assert.NotEmpty(white);
        Assert.Single(green, p => Item(p).name == "Infusion");
        Assert.All(green, p => Assert.Equal(ItemTier.Tier2, Item(p).tier));
        // With selfGeneratePickup off, the printer keeps the item the modifier set instead of
        // rolling its own.
        Assert.All(white.Concat(green), p => Assert.False(p.selfGeneratePickup));
        // The green printer charges a green item.
        Assert.Equal(CostTypeIndex.GreenItem, green[0].GetComponent<PurchaseInteraction>().costType);
        Assert.Contains("PrinterItemModifier end", Session.Play("leave"));
    }

    [Fact]
    public void YellowAndRedPrintersPrintItemsOfTheirTagOrAnyWhenNoneHasIt()
    {
        // RedPrinter_Healing at stack 2 plus RedPrinter at stack 1 give 3 red printers; the two
        // yellow modifiers give 2 yellow printers.
        var log = Apply("RedPrinter_Healing=2,YellowPrinter_Damage=1,YellowPrinter_FoodRelated=1,RedPrinter=1");
        var red = Printers("DuplicatorMilitary").Select(Item).ToList();
        var yellow = Printers("DuplicatorWild").Select(Item).ToList();
        Assert.Equal(3, red.Count);
        Assert.All(red, i => Assert.Equal(ItemTier.Tier3, i.tier));
        Assert.True(red.Count(i => i.tags.Contains(ItemTag.Healing)) >= 2);
        Assert.Equal(2, yellow.Count);
        Assert.All(yellow, i => Assert.Equal(ItemTier.Boss, i.tier));
        Assert.Contains(yellow, i => i.tags.Contains(ItemTag.Damage));
        // No yellow item carries FoodRelated, which is logged, yet that printer still appears
        // among the two, printing a yellow item of another tag.
        Assert.Contains("No yellow items available for tag FoodRelated", log);
        Assert.DoesNotContain("No red items available for tag Any", log); // the untagged printer takes any red item
        var end = Session.Play("leave");
        Assert.Contains("RedPrinter on end", end);
        Assert.Contains("YellowPrinterModifier on end", end);
    }

    [Fact]
    public void RepairTurnsConsumedItemsBackExceptTheOnesThatStayConsumed()
    {
        Apply("Repair=1", "give ExtraLifeConsumed", "give FragileDamageBonusConsumed 2", "give HealingPotionConsumed", "give RegeneratingScrapConsumed", "give Syringe 3");
        // Worked through: one ExtraLifeConsumed becomes one ExtraLife, two
        // FragileDamageBonusConsumed become two, one HealingPotion is restored,
        // RegeneratingScrapConsumed stays consumed and the 3 Syringes are untouched.
        Assert.Equal((1, 2, 1, 0, 0, 0), (Count("ExtraLife"), Count("FragileDamageBonus"), Count("HealingPotion"), Count("ExtraLifeConsumed"), Count("FragileDamageBonusConsumed"), Count("HealingPotionConsumed")));
        Assert.Equal((1, 0, 3), (Count("RegeneratingScrapConsumed"), Count("RegeneratingScrap"), Count("Syringe")));
        Assert.Contains("Repair on end", Session.Play("leave"));
        // Repaired items stay after the stage ends.
        Assert.Equal(1, Count("ExtraLife"));
    }

    [Fact]
    public void WanderingChefPlacesTheChefsStationOneUnitAboveItsSpot()
    {
        var log = Apply("WanderingChef=1");
        // Pulls the x, y and z the modifier logged for the chef's spot.
        var at = Regex.Match(log, @"placed Wandering Chef on \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)").Groups;
        var chef = Object.FindObjectsOfType<Transform>().Single(t => t.name == "mealPrep(Clone)");
        // Compared to 2 decimal places: y is the logged y plus 1, x is unchanged.
        Assert.Equal(float.Parse(at[2].Value) + 1f, chef.position.y, 2);
        Assert.Equal(float.Parse(at[1].Value), chef.position.x, 2);
        Assert.Contains("WanderingChef on end", Session.Play("leave"));
    }

    [Fact]
    public void MountainGivesTheTeleporterItsStacksWhenTheStageBeginsUntilItEnds()
    {
        Apply("Mountain=3");
        // The teleporter's bonus stacks equal the modifier stack on this stage and are back to 0
        // on the next one.
        Assert.Equal(3, TeleporterInteraction.instance.shrineBonusStacks);
        Session.Play("leave", "stage foggyswamp");
        Assert.Equal(0, TeleporterInteraction.instance.shrineBonusStacks);
    }

    [Fact]
    public void SoulCostCursesLunarPurchasesOnlyWhileItsStageLasts()
    {
        Apply("SoulCost=2");
        Assert.Equal(2, Director.cursePerStack);
        Spawn("RoR2/Base/ShrineCleanse/iscShrineCleanse.asset");
        Spawn("RoR2/Base/Drones/iscBrokenDrone1.asset");
        // Each cleansing shrine purchase adds one curse; the drone bought with money below leaves
        // the count at 2.
        Session.Play("buy ShrineCleanse", "buy ShrineCleanse");
        Assert.Equal(2, Inv.GetItemCountPermanent(ModItemsManager.soulCostCurse));
        Player.GiveMoney(100);
        Session.Play("buy Drone1Broken");
        Assert.Equal(2, Inv.GetItemCountPermanent(ModItemsManager.soulCostCurse));
        Session.Play("leave");
        Assert.Equal(0, Inv.GetItemCountPermanent(ModItemsManager.soulCostCurse));
        var body = Player.GetBody();
        // With the curses gone, max health is back to base health.
        Assert.Equal(body.baseMaxHealth, body.maxHealth, 3);
        Session.Play("stage foggyswamp");
        Spawn("RoR2/Base/ShrineCleanse/iscShrineCleanse.asset");
        Session.Play("buy ShrineCleanse");
        // On a stage without the modifier, the shrine purchase adds no curse.
        Assert.Equal(0, Inv.GetItemCountPermanent(ModItemsManager.soulCostCurse));
        // A player who is dead when the stage ends loses the curse as well.
        Apply("SoulCost=1");
        Spawn("RoR2/Base/ShrineCleanse/iscShrineCleanse.asset");
        Session.Play("buy ShrineCleanse");
        Player.GetBody().healthComponent.Suicide();
        Session.Play("frame", "leave");
        Assert.Equal(0, Inv.GetItemCountPermanent(ModItemsManager.soulCostCurse));
    }

    [Fact]
    public void LunarItemIsLentForTheStageShownGreyAndPurifiedIntoAPearlWhenSet()
    {
        Apply("GoldOnHit_LunarItem=1,LunarDagger_LunarItem=1");
        // Each lunar item modifier lends one of its item for the stage.
        Assert.Equal((1, 1), (Count("GoldOnHit"), Count("LunarDagger")));
        var icon = new GameObject("icon").AddComponent<ItemIcon>();
        icon.image = icon.gameObject.AddComponent<RawImage>();
        icon.SetItemIndex(ItemCatalog.FindItemIndex("LunarDagger"), 1, 1f);
        // The icon of a lent item is tinted grey, while a normal item's icon stays white.
        Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 1), icon.image.color);
        icon.SetItemIndex(ItemCatalog.FindItemIndex("Syringe"), 1, 1f);
        Assert.Equal(Color.white, icon.image.color);
        Session.Play("leave");
        // On leaving, both lent items are taken back and two pearls of either kind are given in
        // their place.
        Assert.Equal((0, 0, 2), (Count("GoldOnHit"), Count("LunarDagger"), Count("Pearl") + Count("ShinyPearl")));
        icon.image.color = Color.red;
        icon.SetItemIndex(ItemCatalog.FindItemIndex("LunarDagger"), 1, 1f);
        // Once the item is no longer lent, SetItemIndex leaves the icon's colour as it was set.
        Assert.Equal(Color.red, icon.image.color);

        WithConfig(Mod.lunarTurnToPearl, false, () =>
        {
            Apply("LunarDagger_LunarItem=1");
            Session.Play("leave");
            // With turning into pearls off, the lent item is still taken back but no pearl is
            // given.
            Assert.Equal((0, 0), (Count("LunarDagger"), Count("Pearl") + Count("ShinyPearl")));
        });
    }

    [Fact]
    public void TeleporterHologramsShowTheBossRewardIconsInTheirColours()
    {
        static Material Tint(string icon) => TeleporterInteraction.instance.transform.Find($"TeleporterBaseMesh/HologramPivot/ShrineBossIndicator/{icon}/{icon}_Visual").GetComponent<MeshRenderer>().material;
        static bool Shown(string icon) => TeleporterInteraction.instance.transform.Find($"TeleporterBaseMesh/HologramPivot/ShrineBossIndicator/{icon}").gameObject.activeInHierarchy;
        Apply("Aurelionite=1,DroneBossRed=1,BossYellowItem=1,Mountain=1");
        var holo = TeleporterInteraction.instance.GetComponent<ModifierHologramController>();
        Assert.True(Shown("Hologram_Aurelionite") && Shown("Hologram_Drone") && Shown("Hologram_Reward"));
        // Each shown hologram is tinted with the colour field the controller holds for its reward
        // kind.
        Assert.Equal((holo.aurelionite, holo.legendary, holo.boss), (Tint("Hologram_Aurelionite").GetColor("_TintColor"), Tint("Hologram_Drone").GetColor("_TintColor"), Tint("Hologram_Reward").GetColor("_TintColor")));
        Assert.Same(AssetManager.droneSymbolTexture, Tint("Hologram_Drone").GetTexture("_MainTex"));
        WithConfig(Mod.hologramsAreColored, false, () =>
            Assert.All(new[] { "Hologram_Aurelionite", "Hologram_Drone", "Hologram_Reward" }, i => Assert.Equal(holo.mountain, Tint(i).GetColor("_TintColor"))));
        // After the setting comes back on, the drone hologram shows its legendary colour again.
        Assert.Equal(holo.legendary, Tint("Hologram_Drone").GetColor("_TintColor"));
        Session.Play("charge");
        // Charging the teleporter hides the reward hologram.
        Assert.False(Shown("Hologram_Reward"));

        Apply("DroneBossGreen=1,BossRedItem=1");
        holo = TeleporterInteraction.instance.GetComponent<ModifierHologramController>();
        Assert.False(Shown("Hologram_Aurelionite"));
        // A green drone boss gives the uncommon colour and a red boss item the legendary one; no
        // Aurelionite hologram shows without that modifier.
        Assert.Equal((holo.uncommon, holo.legendary), (Tint("Hologram_Drone").GetColor("_TintColor"), Tint("Hologram_Reward").GetColor("_TintColor")));
    }

    [Fact]
    public void MysteryArtifactHidesPickupsTheirNamesAndInspectInfo()
    {
        foreach (var mystery in new[] { true, false })
        {
            // Buying the Duplicator with the two Syringes drops one pickup, read below with and
            // without the Mystery artifact.
            Session.Play(mystery ? "run 5 artifacts Mystery" : "run 5", "stage golemplains", "give Syringe 2", "buy Duplicator", "frame");
            var shop = Printers("Duplicator").First();
            Assert.Equal(mystery, shop.hidden);
            Assert.Equal(mystery, shop.GetComponentInChildren<PickupDisplay>().modelObject.name == "PickupMystery");
            var pickup = Object.FindObjectsOfType<GenericPickupController>().Single();
            Assert.Equal(mystery, pickup.pickupDisplay.hidden);
            var name = Language.GetString(PickupCatalog.GetPickupDef(pickup.pickupIndex).nameToken);
            Assert.Equal(mystery ? "???" : name, pickup.GetDisplayName());
            // Under Mystery the pickup gives no inspect info provider and shows "???" as its name.
            Assert.Equal(mystery, pickup.GetInspectInfoProvider() == null);
        }
    }

    [Fact]
    public void SoulCostShowsTheSoulPriceAndCursesHealthPerSoulAndStack()
    {
        // Builds the styled cost string for a price of 25 of the given cost type.
        static string Price(CostTypeIndex type) { var sb = new StringBuilder(); CostTypeCatalog.GetCostTypeDef(type).BuildCostStringStyled(25, sb, false, true); return sb.ToString(); }
        Apply("SoulCost=3");
        Assert.Contains("+ 7% Soul", Price(CostTypeIndex.Money)); // 3% + 2 stacks x 2%, the health each soul takes
        Assert.DoesNotContain("Soul", Price(CostTypeIndex.LunarItemOrEquipment));
        var body = Player.GetBody();
        foreach (var (percent, taken) in new[] { (2, 0.14f), (10, 0.46f), (60, 0.99f) }) // 2 souls x (3% + 2 stacks x min(percent, 25%)), at most 99%
            WithConfig(Mod.soulCostStackPercent, percent, () =>
            {
                Inv.GiveItem(ModItemsManager.soulCostCurse, 2);
                // Worked example: at percent 10, 2 souls × (3% + 2 × 10%) take 46%, leaving 0.54
                // of base health; at 60 the cap leaves 1%.
                Assert.Equal(body.baseMaxHealth * (1 - taken), body.maxHealth, 2);
                Inv.RemoveItem(ModItemsManager.soulCostCurse, 2);
                Assert.Equal(body.baseMaxHealth, body.maxHealth, 2);
            });
        WithConfig(Mod.soulCostCurseShared, true, () =>
        {
            Spawn("RoR2/Base/ShrineCleanse/iscShrineCleanse.asset");
            Session.Play("buy ShrineCleanse");
            // With the curse shared, a single purchase gives this player one curse.
            Assert.Equal(1, Inv.GetItemCountPermanent(ModItemsManager.soulCostCurse));
        });
        Session.Play("leave");
        // Once the stage is left, money prices show no soul cost.
        Assert.DoesNotContain("Soul", Price(CostTypeIndex.Money));
    }

    [Fact]
    public void FalseSonDropsHisHeartWhenTheRewardIsOnAndItsHolderGetsAurelioniteOnEveryPortal()
    {
        Session.Play();
        foreach (var reward in new[] { false, true })
            WithConfig(Mod.enableFalseSonReward, reward, () =>
            {
                // Reaches meridian through the first portal, kills everything, spawns False Son as
                // the boss, and the next kill must hit just him.
                Session.Play("run 9", "stage golemplains", "charge", "enter 0", "stage meridian", "kill", "spawn cscFalseSonBoss boss");
                var log = Session.Play("kill");
                Assert.Contains("killed 1", log);
                var hearts = Object.FindObjectsOfType<GenericPickupController>().Where(p => p.pickupIndex == PickupCatalog.FindPickupIndex(ModItemsManager.falseSonBless.itemIndex)).ToList();
                Assert.Equal(reward ? 1 : 0, hearts.Count);
                // The dropped heart is picked up by having the player's body interact with it.
                if (reward) Player.GetBody().GetComponent<Interactor>().AttemptInteraction(hearts[0].gameObject);
            });
        // Only the rewarded pass drops a heart, so the player ends holding exactly one.
        Assert.Equal(1, Inv.GetItemCountPermanent(ModItemsManager.falseSonBless));
        Session.Play("stage golemplains", "charge");
        // While the heart is held, every portal carries "Aurelionite=1=False".
        Assert.All(Host.Portals(), p => Assert.Contains("Aurelionite=1=False", p.GetComponent<RoutePortalManager>().stageModifiers));
        Session.Play("run 9", "stage golemplains", "charge");
        // A new run with the same seed starts without the heart, and at least one portal lacks
        // Aurelionite.
        Assert.Contains(Host.Portals(), p => !p.GetComponent<RoutePortalManager>().stageModifiers.Any(m => m.StartsWith("Aurelionite")));
    }
}
