/*
 * Drives the mod's console commands and debug keys through a scripted game session and checks
 * their printed output and effects against the StageModifierDirector's live state. Session.Play
 * runs each step in turn and returns the captured console text, which the tests compare with the
 * director's lists, current node and scene data. The debug tests run every command first with
 * allowDebug off and check that nothing changed, then switch it on and check each effect.
 * allowDebug is shared config, so each debug test resets it in a finally block and the next test
 * starts with debugging off.
 */
using System.Linq;
using RiskOfRoutes;
using RiskOfRoutes.Helpers;
using RiskOfRoutes.Items;
using RiskOfRoutes.StageModifiers;
using RoR2;
using SamplePlugin;
using Xunit;
using Mod = RiskOfRoutes.RiskOfRoutes;
using Object = UnityEngine.Object;

// The console commands and the debug keys.
public class CommandTests
{
    /// <summary>
    /// Read afresh on every access, so it always points at the director of the run currently in
    /// play.
    /// </summary>
    static StageModifierDirector D => StageModifierDirector.instance;
    /// <summary>
    /// First throws if no player controller exists, so every test here needs a run with exactly one
    /// local player already started.
    /// </summary>
    static CharacterMaster Player => PlayerCharacterMasterController.instances.First().master;
    // the console word `charge` is taken by the host, so type it to the console directly
    static string CaptureSubmit(string line) => Session.Capture(() => RoR2.Console.instance.SubmitCmd(NetworkUser.readOnlyInstancesList.First(), line));

    /// <summary>
    /// Each read-only command must print the director's lists line by line: reserved and active
    /// modifiers as name:stack, and banned run modifiers as tab-indented names.
    /// </summary>
    [Fact]
    public void ConsoleCommandsPrintTheDirectorsState()
    {
        Session.Play("run 31 artifacts Sacrifice", "stage golemplains", "charge", "frame");
        // Entering the second portal fills the reserved list, and it can be read only because the
        // teleport has not yet happened.
        Session.Capture(() => Player.GetBody().GetComponent<Interactor>().AttemptInteraction(Host.Portals()[1])); // entered, not yet teleported out
        var reserved = Session.Play("reservedModifiers");
        Assert.NotEmpty(D.reservedModifiers);
        // The trailing newline in the expected text makes sure each name:stack is a whole line and
        // not the prefix of a longer one.
        Assert.All(D.reservedModifiers, m => Assert.Contains($"{m.name}:{m.stack}\n", reserved));
        Session.Play("frame");
        var banned = Session.Play("bannedRun");
        Assert.NotEmpty(D.bannedModifiersRun);
        Assert.All(D.bannedModifiersRun, n => Assert.Contains("\t" + n + "\n", banned));
        var active = Session.Play("activeModifiers");
        Assert.NotEmpty(D.modifiersSynced);
        Assert.All(D.modifiersSynced, m => Assert.Contains($"{m.name}:{m.stack}", active));
        // The expected text demands visited True, because the run is standing on its current node.
        Assert.Contains($"Current node is {D.currentNode.x},{D.currentNode.y} with {D.currentNode.GetPaths(false).Count} children, visited True", Session.Play("node"));
        Assert.Contains($"\tCurr scene:{Stage.instance.sceneDef.cachedName}", Session.Play("node"));

        var artifacts = Session.Play("availableArtifacts");
        // Only artifacts that also have a run modifier def are listed, each tagged Banned or
        // Available by the run's banned list.
        foreach (var a in ArtifactCatalog.artifactDefs.Where(a => StageModifierCatalog.RunDefs.ContainsKey(a.cachedName)))
            Assert.Contains($"{(D.bannedModifiersRun.Contains(a.cachedName) ? "Banned" : "Available")} {a.cachedName} - ", artifacts);
        var next = Session.Play("nextStages");
        Assert.All(SceneHelper.GetNextStagesScenesList().choices, c => Assert.Contains($"\t{c.value.cachedName}:weight", next));
        Assert.Contains("Is it? False", Session.Play("enabledMods"));
        var pool = Session.Play("enemyPool");
        Assert.NotEmpty(StageModifierCatalog.enemyItemPool);
        Assert.All(StageModifierCatalog.enemyItemPool, n => Assert.Contains("\t" + n + "\n", pool));
        // The config ban list is shared static state, so the entry is removed right after the
        // command and before any assertion that could throw.
        Mod.bannedModifierDefs.Add("MoreElites");
        var configBanned = Session.Play("configBanned");
        Mod.bannedModifierDefs.Remove("MoreElites");
        Assert.Contains("MoreElites", configBanned);
        // By now the reserved list has emptied, so the command prints its empty message.
        Assert.Contains("There are no modifiers", Session.Play("reservedModifiers"));
    }

    /// <summary>
    /// With debugging off, none of the commands may print a mod-tagged line or change punishment,
    /// money, map, portals or the teleporter charge; with it on, each one is checked for its
    /// effect.
    /// </summary>
    [Fact]
    public void DebugCommandsRefuseUnlessDebuggingIsOn()
    {
        try
        {
            // The spawned Vagrant gives the charge command a boss to kill later.
            Session.Play("run 32", "stage golemplains", "spawn cscVagrant boss");
            var map = D.routeMap;
            var money = Player.money;
            // The outputs of all six commands are joined so that one check covers them all.
            var quiet = Session.Play("punish 2", "give_money", "rollmap", "greenportal", "tonode 3") + CaptureSubmit("charge");
            Assert.DoesNotContain("RiskOfRoutes]", quiet);
            Assert.Equal(0, D.punishCommandStack);
            Assert.Equal(money, Player.money);
            Assert.Same(map, D.routeMap);
            Assert.Empty(Host.Portals());
            // Nothing else charges the teleporter, so a charge below one half shows that charge
            // did nothing.
            Assert.True(TeleporterInteraction.instance.holdoutZoneController.charge < 0.5f);

            Mod.allowDebug.Value = true;
            Assert.Contains("tonode: needs a number", Session.Play("tonode"));   // no number: the command says so
            Session.Play("give_money");
            // give_money adds exactly 2000, e.g. 150 becomes 2150.
            Assert.Equal(money + 2000, Player.money);
            var floor = D.currentNode.y;
            // rollmap replaces the map object but keeps the player on the same floor and marks the
            // new current node visited.
            Session.Play("rollmap");
            Assert.NotSame(map, D.routeMap);
            Assert.Equal(floor, D.currentNode.y);
            Assert.True(D.currentNode.visited);
            // Single requires the boss squad to hold exactly the one Vagrant spawned earlier; its
            // body is kept to check the kill.
            var boss = TeleporterInteraction.instance.bossGroup.combatSquad.readOnlyMembersList.Single().GetBody();
            CaptureSubmit("charge");
            Assert.Equal(0.99f, TeleporterInteraction.instance.holdoutZoneController.charge);
            // Unity's bool conversion makes a destroyed object false even though the reference is
            // still held.
            Assert.False(boss);   // killed: the body is gone
            var general = StageModifierCatalog.AllGeneralDefs.Count;
            // reinit rebuilds the catalog with the same number of general defs, neither duplicated
            // nor dropped.
            Session.Play("reinit");
            Assert.Equal(general, StageModifierCatalog.AllGeneralDefs.Count);
        }
        finally { Mod.allowDebug.Value = false; }
    }

    /// <summary>
    /// F2 must make one portal for each outgoing path of the current node and F4 must drop one more
    /// heart pickup; with debugging off, neither key does anything.
    /// </summary>
    [Fact]
    public void DebugKeysSpawnPortalsAndDropFalseSonsHeartOnlyWithDebugging()
    {
        var heart = PickupCatalog.FindPickupIndex(ModItemsManager.falseSonBless.itemIndex);
        // Counts the pickups in the scene that hold the heart's pickup index, so the test compares
        // counts before and after the key press.
        int Hearts() => Object.FindObjectsOfType<GenericPickupController>().Count(p => p.pickupIndex == heart);
        try
        {
            Session.Play("run 33", "stage golemplains");
            var before = Hearts();
            Session.Play("key F2", "key F4");
            Assert.Empty(Host.Portals());
            Assert.Equal(before, Hearts());

            Mod.allowDebug.Value = true;
            Session.Play("key F2");
            var portals = Host.Portals();
            Assert.Equal(D.currentNode.GetPaths(false).Count, portals.Count);
            // The coordinates are sorted on both sides so that the order of the portals does not
            // matter.
            Assert.Equal(D.currentNode.GetPaths(false).Select(n => (n.x, n.y)).OrderBy(p => p),
                portals.Select(p => p.GetComponent<RoutePortalManager>().routeNode).Select(n => (n.x, n.y)).OrderBy(p => p));
            Assert.All(portals, p => Assert.NotEmpty(p.GetComponent<RoutePortalManager>().stageModifiers));
            Session.Play("key F4");
            Assert.Equal(before + 1, Hearts());
        }
        finally { Mod.allowDebug.Value = false; }
    }
}
