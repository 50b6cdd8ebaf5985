using System.Collections.Generic;
using System.Linq;
using RiskOfRoutes;
using SamplePlugin;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Sync to clients: the map request, the modifier and route-node SyncLists and the portal SyncVars, read back as a client would.
public class SyncTests
{
    static StageModifierDirector D => StageModifierDirector.instance;
    static RoutePortalManager Portal(int i) => Host.Portals()[i].GetComponent<RoutePortalManager>();

    static object Fields(RouteNodeSync n) => (n.portalType, n.x, n.y, n.frontX, n.frontY, n.leftX, n.leftY, n.rightX, n.rightY, n.bonusX, n.bonusY, n.visited, n.shopVisited, (n.goldshoresVisited, n.voidFieldsVisited));
    static object Fields(RoutePortalManager p) => (p.isUsingModifiers, p.isOval, p.portalType, p.isSeerStation, p.isUsingSceneExit, string.Join(",", p.stageModifiers), p.nodeSync, p.destinationSceneIndex);

    // A SyncList operation message as the server sends it: op, index, item.
    static NetworkReader Message<T>(SyncList<T> list, SyncList<T>.Operation op, int index, T item)
    {
        var w = new NetworkWriter();
        w.Write((byte)op);
        w.WritePackedUInt32((uint)index);
        if (op != SyncList<T>.Operation.OP_REMOVEAT && op != SyncList<T>.Operation.OP_CLEAR) list.SerializeItem(w, item);
        return new NetworkReader(w.ToArray());
    }

    static T Client<T>(T host, bool initial, T client = null) where T : NetworkBehaviour
    {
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
        Session.Play("request_map", "frame");
        Assert.Equal(state + 1, D.mapState);
        var map = D.routeMap;
        Assert.Equal((map.width, map.height), (D.mapWidth, D.mapHeight));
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
    public void SyncListsAndDirtySyncVarsRoundTrip()
    {
        Session.Play("run 9", "stage golemplains", "charge", "enter 0");
        var hostMods = D.modifiersSynced;
        Assert.NotEmpty(hostMods);
        var clientMods = new SyncListModifier();
        var big = new ModifierSync { name = "Mystery", stack = 300, isArtifact = true };
        foreach (var m in hostMods) clientMods.HandleMsg(Message(hostMods, SyncList<ModifierSync>.Operation.OP_ADD, 0, m));
        clientMods.HandleMsg(Message(hostMods, SyncList<ModifierSync>.Operation.OP_SET, 0, big));
        var expected = new[] { big }.Concat(hostMods.Skip(1)).Select(m => (m.name, m.stack, m.isArtifact));
        Assert.Equal(expected, clientMods.Select(m => (m.name, m.stack, m.isArtifact)));
        clientMods.HandleMsg(Message(hostMods, SyncList<ModifierSync>.Operation.OP_REMOVEAT, 0, default));
        Assert.Equal(expected.Skip(1), clientMods.Select(m => (m.name, m.stack, m.isArtifact)));

        var nodes = new SyncListRouteNode();
        var grid = D.routeMap.mapGrid.Cast<RouteMap.RouteNode>().Select(n => n ?? new RouteMap.RouteNode(-1, -1)).ToList();
        grid[1].shopVisited = grid[2].voidFieldsVisited = grid[3].goldshoresVisited = true;
        var sent = grid.Select(n => new RouteNodeSync(n)).ToList();
        foreach (var n in sent) nodes.HandleMsg(Message(nodes, SyncList<RouteNodeSync>.Operation.OP_ADD, 0, n));
        Assert.Equal(sent.Select(Fields), nodes.Select(Fields));

        // A portal's changed SyncVars only: nothing dirty writes nothing; the changed ones reach a client that has the initial state.
        Session.Play("charge");
        var host = Portal(0);
        var client = Client(host, true);
        host.ClearAllDirtyBits();
        var w = new NetworkWriter();
        Assert.False(host.OnSerialize(w, false));
        host.NetworkdestinationSceneIndex = host.destinationSceneIndex + 1;
        host.NetworkisUsingModifiers = !host.isUsingModifiers;
        host.NetworkisOval = !host.isOval;
        host.routeNode = D.routeMap.mapGrid[D.routeMap.width - 1, 4];
        Assert.True(host.OnSerialize(new NetworkWriter(), false));
        Client(host, false, client);
        Assert.Equal(Fields(host), Fields(client));
        Object.Destroy(client.gameObject);
    }
}
