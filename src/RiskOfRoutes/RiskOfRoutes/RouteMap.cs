/*
 * Builds a grid of route nodes for choosing later stages. A single starting node at row 0 links to
 * up to three chains of nodes. Each chain climbs one row at a time and moves at most one column
 * sideways per step. The constructor retries path generation until enough nodes branch.
 * SetupRewards then gives every reached cell a portal type, and CheckNodeCorrect rerolls types so
 * a node differs from its children and children differ from each other. A portal type of None
 * marks a cell no route reached, and the Colossus and hardware methods use that to find free
 * cells, with one spare column past the width as a last resort.
 */
using RiskOfRoutes;
using RiskOfRoutes.StageModifiers;
using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RouteMap
{
    //Routing
    public int width;
    public int height;
    /// <summary>
    /// Indexed [column, row]. Columns 0 to width-1 hold route cells and column width is the spare
    /// column. Row 0 holds only the root at column 0, so its other cells stay null.
    /// </summary>
    public RouteNode[,] mapGrid;
    public RouteNode root;

    /// <summary>
    /// Upper bound on chains started from row 1; fewer start when width is smaller, since each
    /// chain needs its own column.
    /// </summary>
    public int startingRoutes = 3;
    public bool isMoonVisited = false;
    /// <summary>
    /// Set to true whenever this class builds or changes the grid; nothing here sets it back to
    /// false.
    /// </summary>
    public bool isDirty = false;
    public RouteMap(Xoroshiro128Plus rng)
    {
        width = RiskOfRoutes.RiskOfRoutes.routeMapWidth.Value;
        height = 5;
        // The spare column at index width stays null until a special node finds no free cell.
        mapGrid = new RouteNode[width + 1, height];

        mapGrid[0, 0] = new RouteNode(0, 0);
        root = mapGrid[0, 0];
        root.visited = true;
        root.portalType = RoutePortalType.Starting;


        // Each attempt rebuilds rows 1 to 4 from scratch; if all 100 attempts fail, the grid from
        // the last one is kept.
        int attempts = 100;
        bool success = false;
        List<RouteNode> firstNodes = new List<RouteNode>();

        while (attempts > 0 && !success)
        {
            attempts--;

            //Create routes
            for (int x = 0; x < width; x++)
            {
                for (int y = 1; y < height; y++) { mapGrid[x, y] = new RouteNode(x, y); }
            }

            //max leaf creation from root check
            int goodOnes = 0;

            // firstNodes is reassigned on every attempt, so after the loop it matches the grid
            // that is kept.
            firstNodes = SetupPaths(rng);            
            for (int x = 0; x < width; x++)
            {
                for (int y = 1; y < height; y++)
                {
                    RouteNode node = mapGrid[x, y];
                    if (node == null) { Log.Error("this should happern"); }
                    // Counts outgoing left/front/right links; a node with two or more is a
                    // branching point.
                    int outputPaths = node.GetPaths().Count;

                    if(outputPaths > 1) { goodOnes +=1; }
                }
            }
            Log.Info($"Good oens count:{goodOnes}");
            // More than two branching nodes are needed, so a grid where only two nodes split goes
            // round again.
            success = goodOnes > 2;
            if (!success) Log.Info("Trying to create map with more choices");
        }

        // Sorting by column assigns the root's left, front and right to the chains from left to
        // right, whatever order they were picked in. These links follow that order, not the column
        // difference that Connect uses.
        firstNodes.Sort((a, b) => a.x.CompareTo(b.x));
        if (firstNodes.Count >= 1) root.left = firstNodes[0];
        if (firstNodes.Count >= 2) root.front = firstNodes[1];
        if (firstNodes.Count >= 3) root.right = firstNodes[2];

        // Rewards come after the root links exist, because the type check walks the graph starting
        // from the root.
        SetupRewards(rng);

        this.isDirty = true;
    }

    /// <summary>
    /// Replaces the placeholder type on every reached cell in rows 1 to 4 with a weighted pick. It
    /// then walks from the root to reroll clashing types.
    /// </summary>
    public void SetupRewards(Xoroshiro128Plus rng)
    {
        //Assign rewards

        WeightedSelection<RoutePortalType> defaultSelector = new WeightedSelection<RoutePortalType>(8);
        defaultSelector.AddChoice(RoutePortalType.Heal, 1);
        defaultSelector.AddChoice(RoutePortalType.Combat, 1);
        defaultSelector.AddChoice(RoutePortalType.Utility, 1);
        defaultSelector.AddChoice(RoutePortalType.DroneType, 1);

        // Weights 1, 1, 1, 1, 0.8 and 0.8 sum to 5.6, so each of the first four types has about an
        // 18 percent chance and Rare or ChefType about 14 percent.
        WeightedSelection<RoutePortalType> mainSelector = new WeightedSelection<RoutePortalType>(8);
        mainSelector.AddChoice(RoutePortalType.Heal, 1);
        mainSelector.AddChoice(RoutePortalType.Combat, 1);
        mainSelector.AddChoice(RoutePortalType.Utility, 1);
        mainSelector.AddChoice(RoutePortalType.DroneType, 1);
        mainSelector.AddChoice(RoutePortalType.ChefType, 0.8f);
        mainSelector.AddChoice(RoutePortalType.Rare, 0.8f);


        for (int x = 0; x < width; x++)
        {
            // For each column, rows are rolled in the order 1, 3, 2, so reordering these blocks
            // changes which types a given seed yields.
            if (mapGrid[x, 1].portalType != RoutePortalType.None)
            {
                mapGrid[x, 1].portalType = defaultSelector.Evaluate(rng.nextNormalizedFloat);
            }

            if (mapGrid[x, 3].portalType != RoutePortalType.None)
            {
                mapGrid[x, 3].portalType = mainSelector.Evaluate(rng.nextNormalizedFloat);
            }

            if (mapGrid[x, 2].portalType != RoutePortalType.None)
            {
                mapGrid[x, 2].portalType = mainSelector.Evaluate(rng.nextNormalizedFloat);
            }

            if (mapGrid[x, 4].portalType != RoutePortalType.None)
            {
                // Row 4 is set without a roll, but the later check still rerolls it when its
                // parent on row 3 is also ChefType.
                mapGrid[x, 4].portalType = RoutePortalType.ChefType;
            }

        }

        // Keyed by grid position and shared across all calls, so each cell is checked once even
        // where routes merge.
        HashSet<Vector2> checkMemory = new HashSet<Vector2>();
        List<RouteNode> nearRoot = root.GetPaths();
        CheckNodeCorrect(root, rng, checkMemory);
        foreach (RouteNode node in nearRoot)
        {
            CheckNodeCorrect(node, rng, checkMemory);
        }
    }
    /// <summary>
    /// Picks uniformly among reached cells on the given row in columns 0 to width-1, so a node in
    /// the spare column is never returned.
    /// </summary>
    public RouteNode GetRandomNodeOnFloor(int floor, Xoroshiro128Plus rng)
    {
        List<RouteNode> nodes = new List<RouteNode>();
        for (int x = 0; x < width; x++)
        {
            RouteNode node = mapGrid[x, floor];
            if (node != null && node.portalType != RoutePortalType.None) nodes.Add(node);
        }
        return rng.NextElementUniform(nodes);
    }

    //Utility help
    private void CheckNodeCorrect(RouteNode node, Xoroshiro128Plus rng, HashSet<Vector2> memory)
    {
        // Depth-first pass that gives each node with children two guarantees: no child shares the
        // node's type, and no two children share a type with each other.
        Vector2 posOfNode = new Vector2(node.x, node.y);
        if (memory.Contains(posOfNode)) { return; }
        memory.Add(posOfNode);

        RoutePortalType currentType = RoutePortalType.None;
        List<RouteNode> connectedNodes = node.GetPaths();
        // A leaf is still recorded in memory, but it has nothing to compare.
        if (connectedNodes.Count == 0) { return; }

        currentType = node.portalType;

        //first prevention, do the same check on connected nodes and nodes next to root
        foreach (RouteNode nextNode in connectedNodes)
        {
            if (nextNode.portalType == node.portalType)
            {
                // Example: a Heal node with a Heal child rerolls that child from the five other
                // types.
                nextNode.portalType = RollPortalType(rng, node.portalType);
            }
        }

        if (connectedNodes.Count > 1)
        {
            if (connectedNodes.Count == 2)
            {
                if (connectedNodes[0].portalType == connectedNodes[1].portalType)
                {
                    // The second child is rolled without the first child's type and without the
                    // parent's type, so the fix cannot recreate either clash.
                    connectedNodes[1].portalType = RollPortalType(rng, connectedNodes[0].portalType, currentType);
                }
            }
            else if (connectedNodes.Count == 3)
            {
                if (connectedNodes[0].portalType == connectedNodes[1].portalType)
                {
                    connectedNodes[1].portalType = RollPortalType(rng, connectedNodes[0].portalType, currentType);
                }

                if (connectedNodes[2].portalType == connectedNodes[0].portalType || connectedNodes[2].portalType == connectedNodes[1].portalType)
                {
                    // With at most three types skipped, at least three of the six remain, so this
                    // roll always has a choice.
                    connectedNodes[2].portalType = RollPortalType(rng, connectedNodes[0].portalType, connectedNodes[1].portalType, currentType);
                }
            }

        }


        foreach (RouteNode nextNode in connectedNodes)
        {
            CheckNodeCorrect(nextNode, rng, memory);
        }

    }
    /// <summary>
    /// Builds a fresh selector over the six reward types minus the skipped ones, with Rare and
    /// ChefType weighted 0.8 and the rest 1. Example: skipping Combat and Heal leaves weights 1, 1,
    /// 0.8 and 0.8, total 3.6. Skip values outside the six, such as Starting, remove nothing.
    /// </summary>
    private RoutePortalType RollPortalType(Xoroshiro128Plus rng, params RoutePortalType[] skipTypes)
    {
        WeightedSelection<RoutePortalType> linkSelector = new WeightedSelection<RoutePortalType>(8);
        RoutePortalType[] types = new RoutePortalType[] { RoutePortalType.Combat, RoutePortalType.Heal, RoutePortalType.Utility, RoutePortalType.DroneType, RoutePortalType.Rare, RoutePortalType.ChefType };

        foreach (RoutePortalType type  in types)
        {
            if (skipTypes.Contains(type)) { continue; }
            if(type == RoutePortalType.Rare || type == RoutePortalType.ChefType) linkSelector.AddChoice(type, 0.8f);
            else linkSelector.AddChoice(type, 1f);
        }

        return linkSelector.Evaluate(rng.nextNormalizedFloat);
    }

    /// <summary>
    /// Starts each chain at a distinct row-1 column chosen uniformly, marks that cell and grows its
    /// route. It returns the start nodes in pick order.
    /// </summary>
    public List<RouteNode> SetupPaths(Xoroshiro128Plus rng)
    {
        //Select 3 random starting paths
        List<RouteNode> firstNodes = new List<RouteNode>();
        List<int> possibleFirsts = new List<int>();
        for (int x = 0; x < width; x++) { possibleFirsts.Add(x); }

        for (int i = 0; i < startingRoutes; i++)
        {
            if (possibleFirsts.Count == 0)
            {
                break;
            }
            int firstRoute = rng.NextElementUniform(possibleFirsts);
            // Removing the pick keeps chain starts in different columns; once the columns run out,
            // the loop stops early.
            possibleFirsts.Remove(firstRoute);

            //this could be placed elsewhere, but it seems ok
            RouteNode node = mapGrid[firstRoute, 1];
            if(node == null) { continue; }

            // Rare here only marks the cell as reached (not None); SetupRewards overwrites it
            // later.
            node.portalType = RoutePortalType.Rare;

            CreateRoute(node, node.x, node.y, rng);
            firstNodes.Add(node);
        }
        //Add to the availble nodes
        return firstNodes;
    }

    /// <summary>
    /// Grows a route upward from curr, one row per call. Each call links to one of up to three
    /// cells on the next row (diagonal left, straight up or diagonal right) and recurses until the
    /// top row.
    /// </summary>
    public void CreateRoute(RouteNode curr, int x, int y, Xoroshiro128Plus rng)
    {


        //the end check doesnt really make absolute sence, but i cant bother
        if (y >= height - 1) return;


        // Calls on the top row return before this point, so the recursion depth is at most height
        // minus one minus y.
        List<RouteNode> possibleNodes = new List<RouteNode>();
        for (int i = 0; i < 3; i++)
        {
            int checkX = x - 1 + i;
            int checkY = y + 1;
            if (checkX < 0 || checkX > width - 1) continue;
            // Skips the left diagonal when the left neighbour already links right, and the right
            // diagonal when the right neighbour links left, so two links never cross. Example:
            // from (2,1), if (1,1).right is set, (1,2) is not offered.
            if (i == 0 && mapGrid[checkX, y].right != null) continue;
            else if (i == 2 && mapGrid[checkX, y].left != null)continue;

            possibleNodes.Add(mapGrid[x - 1 + i, y + 1]);
        }

        if(possibleNodes.Count == 0) { return; }
        RouteNode nextNode = rng.NextElementUniform<RouteNode>(possibleNodes);

        // With two or more candidates, a 20 percent roll adds a second branch. Because of the
        // short-circuit, the float is drawn from rng only when a second candidate exists.
        if(possibleNodes.Count > 1 && rng.nextNormalizedFloat < 0.2f)
        {
            possibleNodes.Remove(nextNode);
            RouteNode extraNode = rng.NextElementUniform(possibleNodes);
            extraNode.portalType = RoutePortalType.Rare;
            // The extra branch is linked and grown before the main one, so its links can already
            // block diagonals when the main route grows. A cell already on a route can be picked
            // again, which merges the two routes.
            Connect(curr, extraNode);
            CreateRoute(extraNode, extraNode.x, extraNode.y, rng);
        }

        nextNode.portalType = RoutePortalType.Rare;
        Connect(curr, nextNode);
        CreateRoute(nextNode, nextNode.x, nextNode.y, rng);
        
    }


    /// <summary>
    /// Returns the Colossus or FalseSon node for a target row, reusing one already there or placing
    /// one on a free cell near current's column. The target is current's own row when currentLayer
    /// is true, otherwise the next row. It returns null when current is on the top row or the
    /// target is above row 3.
    /// </summary>
    public RouteNode CreateColossusNode(RouteNode current, bool currentLayer = false)
    {
        //Only works at this moment if you are in the correct colum
        int limit = currentLayer ? current.y : current.y + 1;

        if (current.y == height - 1 || limit > 3) return null;

        Log.Info("Creating colossus node");
        isDirty = true;
        RouteNode node = null;

        for (int x = 0; x < width + 1; x++)
        {
            // The scan includes the spare column; when a node is reused here, current.portalNode
            // is left unchanged.
            if (mapGrid[x, limit] != null && (mapGrid[x, limit].portalType == RoutePortalType.Colossus || mapGrid[x, limit].portalType == RoutePortalType.FalseSon))
            {
                node = mapGrid[x, limit];
                Log.Info("Floor already has colossus node");
                return node;
            }
        }

        Log.Info("Has no colossus nodes");


        for (int i = 0; i <  width; i++)
        {
            // Searches outward from current's column: offset 0 checks the same column twice, then
            // each offset tries right before left. Example: from column 2 with columns 2 and 3
            // taken and column 1 free, offset 1 picks column 1.
            int[] checkIndices = { current.x + i, current.x - i };
            foreach (int checkIndex in checkIndices)
            {
                if (checkIndex >= 0 && checkIndex < width && mapGrid[checkIndex, limit].portalType == RoutePortalType.None)
                {
                    node = mapGrid[checkIndex, limit];
                    break;
                }
            }
            if (node != null)
            {
                break; 
            }
        }



        //Seems like a safer option
        if (node == null)
        {
            Log.Warning("No place for colossus node, placing on extra");
            // Falls back to the spare column, replacing whatever cell is there.
            mapGrid[width, limit] = new RouteNode(width, limit);
            node = mapGrid[width, limit];
        }

        if (node != null)
        {
            // Row 3 gets FalseSon and lower rows get Colossus. FalseSon links to a node on its own
            // row and Colossus to one on the next row, which stays inside the grid because a
            // Colossus is never above row 2.
            node.portalType = limit != 3 ? RoutePortalType.Colossus : RoutePortalType.FalseSon;
            current.portalNode = node;
            if (node.portalType == RoutePortalType.FalseSon) ConnectToRandomNode(node, true);
            else ConnectToRandomNode(node);
            return node;
        }
        else
        {
            Log.Error("Still null");
            return null;
        }
    }

    /// <summary>
    /// Uses the same reuse check and outward search as CreateColossusNode, but always on the next
    /// row, with SolusWing on row 4 and Hardware below. Unlike the Colossus path, the new node gets
    /// no onward link.
    /// </summary>
    public RouteNode CreateHardwareNode(RouteNode current)
    {
        int limit = current.y + 1;

        Log.Info("Creating hardware node");
        isDirty = true;
        RouteNode node = null;

        for (int x = 0; x < width + 1; x++)
        {
            if (mapGrid[x, limit] != null && (mapGrid[x, limit].portalType == RoutePortalType.Hardware || mapGrid[x, limit].portalType == RoutePortalType.SolusWing))
            {
                node = mapGrid[x, limit];
                Log.Info("Floor already has hardware node");
                return node;
            }
        }

        Log.Info("Has no hardware nodes");


        for (int i = 0; i < width; i++)
        {
            int[] checkIndices = { current.x + i, current.x - i };
            foreach (int checkIndex in checkIndices)
            {
                if (checkIndex >= 0 && checkIndex < width && mapGrid[checkIndex, limit].portalType == RoutePortalType.None)
                {
                    node = mapGrid[checkIndex, limit];
                    break;
                }
            }
            if (node != null)
            {
                break;
            }
        }



        //Seems like a safer option
        if (node == null)
        {
            Log.Warning("No place for hardware node, placing on extra");
            mapGrid[width, limit] = new RouteNode(width, limit);
            node = mapGrid[width, limit];
        }

        if (node != null)
        {
            node.portalType = limit != 4 ? RoutePortalType.Hardware : RoutePortalType.SolusWing;
            current.portalNode = node;
            return node;
        }
        else
        {
            Log.Error("Still null");
            return null;
        }
    }

    /// <summary>
    /// Sets node.front to a uniform pick among reached cells in columns 0 to width-1 of the target
    /// row, excluding node itself. It draws from the run's stage generator, not the rng the map was
    /// built with.
    /// </summary>
    private void ConnectToRandomNode(RouteNode node, bool thisLayer = false)
    {


        int baseLayer = node.y;
        int targetLayer = thisLayer ? baseLayer : baseLayer + 1;

        List<RouteNode> validNodes = new List<RouteNode>();
        for (int x = 0; x < width; x++)
        {
            RouteNode searchNode = mapGrid[x, targetLayer];
            if(searchNode != null && searchNode.portalType != RoutePortalType.None && searchNode != node)
            {
                validNodes.Add(searchNode);
            }
        }

        if (validNodes.Count > 0)
        {
            // front is set whatever the column difference, so this link does not follow Connect's
            // left/front/right rule.
            node.front = Run.instance.stageRng.NextElementUniform(validNodes);
        }
        else
        {
            Log.Warning("ConnectToRandomNode: No valid target nodes to connect");
        }
    }

    private void Connect(RouteNode curr, RouteNode next)
    {

        //Basic algorithm right now, check if its right or left
        //curr.x - next.x = -1 means right
        //curr.x - next.x = 0 means front
        //curr.x - next.x = 1 means left

        int value = curr.x - next.x;

        if(value == -1)
        {
            curr.right = next;
        }
        else if(value == 0)
        {
            curr.front = next;
        }
        else
        {
            // Any difference other than -1 or 0 lands here, not only 1.
            curr.left = next;
        }
    }

    public RouteNode GetStartingNode()
    {
        return mapGrid[0, 0];
    }


    /// <summary>
    /// One grid cell. left, front and right are outgoing links; portalNode points to a special node
    /// and is left out of GetPaths unless requested.
    /// </summary>
    public class RouteNode
    {
        /// <summary>
        /// None means no route reached this cell, and the create methods treat such a cell as free.
        /// </summary>
        public RoutePortalType portalType;

        public int x;
        public int y;       
        public bool visited;

        public bool shopVisited;
        public bool goldshoresVisited;
        public bool voidFieldsVisited;

        public RouteNode left;
        public RouteNode front;
        public RouteNode right;
        public RouteNode portalNode;

        public RouteNode(int x, int y)
        {
            this.portalType = RoutePortalType.None;
            this.x = x;
            this.y = y;
        }

        public List<RouteNode> GetPaths(bool usePortalNode = false)
        {
            List<RouteNode> paths = new List<RouteNode>();
            if (left != null) paths.Add(left);
            if (front != null) paths.Add(front);
            if (right != null) paths.Add(right);
            // The portal link is listed last, and only when usePortalNode is true; the type checks
            // in RouteMap call GetPaths without it.
            if (portalNode != null & usePortalNode) paths.Add(portalNode);
            return paths;
        }

        public override string ToString()
        {
            return $"Node:{x}.{y} with {GetPaths().Count} paths";
        }

    }

}
