/*
 * Checks network sync to clients. A host NetworkBehaviour is serialized with OnSerialize, and the
 * bytes are fed to a copy's OnDeserialize. The tests then compare tuples of the synced members, so
 * a mismatch shows the failing value. The first test checks that a map request bumps mapState and
 * lays the route grid out flat, then reads a portal back. The second test checks initial and delta
 * writes for the director and a portal. It also checks that a changed SyncList element and a
 * hidden-realm visit are both detected.
 */
using System.Collections.Generic;
using System.Linq;
using RiskOfRoutes;
using SamplePlugin;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Sync to clients: the map request through its ClientRpc, the director's and the portals' synced members, read back as a client would.
public class SyncTests
{
    /// <summary>
    /// Read fresh on every use rather than cached, since each run line can change the instance.
    /// </summary>
    static StageModifierDirector D => StageModifierDirector.instance;
    static RoutePortalManager Portal(int i) => Host.Portals()[i].GetComponent<RoutePortalManager>();

    static object Fields(RouteNodeSync n) => (n.portalType, n.x, n.y, n.frontX, n.frontY, n.leftX, n.leftY, n.rightX, n.rightY, n.bonusX, n.bonusY, n.visited, n.shopVisited, (n.goldshoresVisited, n.voidFieldsVisited));
    static object Fields(RoutePortalManager p) => (p.isUsingModifiers, p.isOval, p.portalType, p.isSeerStation, p.isUsingSceneExit, string.Join(",", p.stageModifiers), p.nodeSync, p.destinationSceneIndex);
    /// <summary>
    /// The SyncList is flattened to a string so its contents are compared, not the list object.
    /// </summary>
    static object Fields(StageModifierDirector d) => (string.Join(",", d.modifiersSynced.Select(m => (m.name, m.stack, m.isArtifact))), d.mapWidth, d.mapHeight, d.isMoonVisited, d.currentNodeSync, d.syncedBaseCurse, d.cursePerStack, d.punishmentTime,
        d.purifyLunarItemModifier, d.doppelStackTime, d.modifiersCanBeBanned, d.commonDefaultStack, d.uncommonDefaultStack, d.legendaryDefaultStack, d.bossDefaultStack, d.commonExtraRange, d.uncommonExtraRange, d.legendaryExtraRange, d.bossExtraRange, d.chanceForExtra);

    /// <summary>
    /// With initial true, every synced member is written; with false, only dirty ones. Passing an
    /// existing client applies a delta on top of its earlier state.
    /// </summary>
    static T Client<T>(T host, bool initial, T client = null) where T : NetworkBehaviour
    {
        // Each new copy lives on its own GameObject, which the caller destroys.
        client ??= new GameObject("ClientCopy").AddComponent<T>();
        var w = new NetworkWriter();
        host.OnSerialize(w, initial);
        client.OnDeserialize(new NetworkReader(w.ToArray()), initial);
        return client;
    }

    [Fact]
    public void RequestedMapAndPortalStateReadBackEqualOnAClient()
    {
        Session.Play("run 7", "stage golemplains", "charge");
        var state = D.mapState;
        var visited = D.routeMap.mapGrid.Cast<RouteMap.RouteNode>().Where(n => n != null).ToList();
        // Sets flags on three real nodes so the synced nodes must carry shop and hidden-realm
        // visits.
        visited[1].shopVisited = visited[2].voidFieldsVisited = visited[3].goldshoresVisited = true;
        Session.Play("request_map", "frame");
        Assert.Equal(state + 1, D.mapState);
        var map = D.routeMap;
        Assert.Equal((map.width, map.height), (D.mapWidth, D.mapHeight));
        // Columns run from 0 to width inclusive, hence width + 1. For example, width 4 and height
        // 5 give 25 entries, with node (2,3) at index 2*5+3 = 13.
        Assert.Equal((map.width + 1) * map.height, D.routeNodesSynced.Count);
        for (int x = 0; x <= map.width; x++)
            for (int y = 0; y < map.height; y++)
                Assert.Equal(Fields(new RouteNodeSync(map.mapGrid[x, y] ?? new RouteMap.RouteNode(-1, -1))), Fields(D.routeNodesSynced[x * map.height + y]));

        var host = Portal(1);
        var client = Client(host, true);
        Assert.Equal(Fields(host), Fields(client));
        Assert.Equal(new Vector2(host.routeNode.x, host.routeNode.y), client.nodeSync);
        Object.Destroy(client.gameObject);
    }

    [Fact]
    public void DirectorAndPortalSyncVarsRoundTrip()
    {
        // The director after a stage: all of it on a new client, then its Network* changes only.
        Session.Play("run 1919", "stage foggyswamp", "charge", "enter 1");
        var director = D;
        Assert.NotEmpty(director.modifiersSynced);
        var copy = Client(director, true);
        // Puts the host director back as the instance after the copy is made.
        StageModifierDirector.instance = director;
        Assert.Equal(Fields(director), Fields(copy));
        // Clearing dirty bits first means the non-initial write carries only the three Network*
        // setters that follow.
        director.ClearAllDirtyBits();
        director.NetworkcurrentNodeSync = new Vector2(3, 4);
        director.NetworksyncedBaseCurse = 0.5f;
        director.NetworkcursePerStack = 2;
        Client(director, false, copy);
        Assert.Equal(Fields(director), Fields(copy));
        Object.Destroy(copy.gameObject);
        // A synced modifier whose stack changes is sent again; a node whose only change is a hidden-realm visit differs.
        var ops = new List<SyncListModifier.Operation>();
        director.modifiersSynced.Callback = (op, i) => ops.Add(op);
        var changed = director.modifiersSynced[0];
        changed.stack++;
        director.modifiersSynced[0] = changed;
        director.modifiersSynced.Callback = null;
        // Assigning the changed struct back raises exactly one OP_SET.
        Assert.Equal(new[] { SyncListModifier.Operation.OP_SET }, ops);
        var node = director.routeMap.root;
        var unvisited = new RouteNodeSync(node);
        node.goldshoresVisited = true;
        // goldshoresVisited alone is enough to make the synced node compare unequal.
        Assert.False(unvisited.Equals(new RouteNodeSync(node)));

        // A portal's changed SyncVars only: nothing dirty writes nothing; the changed ones reach a client that has the initial state.
        Session.Play("charge");
        var host = Portal(0);
        var client = Client(host, true);
        host.ClearAllDirtyBits();
        var w = new NetworkWriter();
        // With nothing dirty, a non-initial serialize reports that it wrote nothing.
        Assert.False(host.OnSerialize(w, false));
        host.NetworkdestinationSceneIndex = host.destinationSceneIndex + 1;
        host.NetworkisUsingModifiers = !host.isUsingModifiers;
        host.NetworkisOval = !host.isOval;
        // Points the portal at the node in column width - 1, row 4, so its nodeSync differs from
        // the initial state.
        host.routeNode = D.routeMap.mapGrid[D.routeMap.width - 1, 4];
        Assert.True(host.OnSerialize(new NetworkWriter(), false));
        Client(host, false, client);
        Assert.Equal(Fields(host), Fields(client));
        Object.Destroy(client.gameObject);
    }
}
