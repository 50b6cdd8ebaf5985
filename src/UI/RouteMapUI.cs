/*
 * Draws a route map and a punishment-timer bar onto a Unity UI canvas from the state held by
 * StageModifierDirector.instance. DrawMap refreshes the bar first and then clears the node
 * container. It then picks which columns hold visible nodes, lays those nodes out on a grid, and
 * in a second pass draws the connecting lines and optional intermission icons. Nodes come from a
 * flat list that GetNode indexes column by column (x * height + y), and GetChildren follows each
 * node's stored link coordinates. MapNodes is rebuilt on every draw and links each placed node to
 * its rect, so every node must be placed before any line can be drawn.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using SamplePlugin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static RiskOfRoutes.Log;

namespace RiskOfRoutes.UI;

public class RouteMapUI : MonoBehaviour
{
    /// <summary>
    /// Cloned for the start node, every grid node and every intermission icon; it must carry a
    /// RectTransform and an Image, since both are fetched without null checks.
    /// </summary>
    public GameObject nodePrefab;
    /// <summary>
    /// Cloned once per line segment; DrawLine reads its RectTransform and Image without null
    /// checks.
    /// </summary>
    public GameObject linePrefab;
    /// <summary>
    /// Everything under this container is destroyed on each DrawMap, and its rect size drives the
    /// whole grid layout.
    /// </summary>
    public RectTransform nodeContainer;
    public RectTransform mainContainer;

    public GameObject horizontalBars;
    public GameObject verticalBars;

    public Image barImageHorizontal;
    public Image barImageVertical;

    public GameObject labelHorizontal;
    public GameObject labelVertical;

    /// <summary>
    /// Picks the grid orientation for DrawMap; unlike isBarVertical, nothing in this class
    /// overwrites it from config.
    /// </summary>
    public bool isMapVertical = false;
    public bool isBarVertical = false;

    public Sprite empty;
    public Sprite drone;
    public Sprite chef;
    public Sprite item;
    public Sprite rare;
    public Sprite objective;
    public Sprite shop;
    public Sprite goldShores;
    public Sprite colossus;
    public Sprite hardware;
    public Sprite voidFields;
    public Sprite celestial;
    public Sprite falseSon;

    public Sprite lineImage;
    public Sprite starting;
    public Sprite solusWing;
    public Sprite heal;
    public Sprite combat;
    public Sprite utility;

    public static Vector3 CleanestHUDCenterPos = new(0, -300, 0);
    public static Vector3 CleanestHUDBottomRightPos = new(580, -480, 0);
    /// <summary>
    /// DrawMap snaps the map back to this local position at the start of every draw.
    /// </summary>
    public static Vector3 DefaultPos = new(0, -500, 0);
    public static Vector2 CleanestHudRectSize = new(-1300, -900);
    public static Vector2 DefaultRectSize = new(-1140, -900);

    /// <summary>
    /// Links each placed node to its on-screen rect for the line pass; DrawMap clears and refills
    /// it on every call.
    /// </summary>
    private Dictionary<RouteNodeSync, RectTransform> MapNodes = new();

    // actions
    public static event Action<GameObject> OnPunishmentBarDrawn;
    public static event Action<GameObject> OnRouteMapDrawn;

    /// <summary>
    /// A (-1,-1) selection gives a negative list index, so GetNode returns a fresh padding node and
    /// no map entry counts as selected.
    /// </summary>
    public void DrawMap()
    {
        DrawMap(new Vector2(-1, -1));
    }

    public void DrawBar()
    {
        // Re-read from config on every call, so a changed setting shows up on the next redraw.
        isBarVertical = RiskOfRoutes.punishmentBarOrientation.Value == RiskOfRoutes.MapOrientation.Vertical;

        // early return when the map can't be drawn
        // this happens before the timer is started, which is fine, since there's nothing to draw, then.
        if (StageModifierDirector.instance.punishmentTime == -1)
        {
            verticalBars.SetActive(false);
            horizontalBars.SetActive(false);
            return;
        }

        if (isBarVertical)
        {
            verticalBars.SetActive(true);
            horizontalBars.SetActive(false);
        }
        else
        {
            verticalBars.SetActive(false);
            horizontalBars.SetActive(true);
        }

        // punishmentTime is scaled by 60, so it is read as minutes against the seconds-based run
        // stopwatch. Example: punishmentTime 5 and 420 s in the stage gives 420 / 300 = 1.4, so
        // the bar is 0.4 full.
        var progress =
            ((Run.instance.GetRunStopwatch() - StageModifierDirector.instance.stageEnterTime)
             / (StageModifierDirector.instance.punishmentTime * 60) % 1);

        // Whole periods elapsed, from the same division without the modulo; 420 s at 5 minutes
        // gives 1.
        var punishments = (int)((Run.instance.GetRunStopwatch() - StageModifierDirector.instance.stageEnterTime)
                           / (StageModifierDirector.instance.punishmentTime * 60));
        

        barImageHorizontal.fillAmount = progress;
        barImageVertical.fillAmount = progress;

        barImageHorizontal.color = RiskOfRoutes.punishmentBarColor.Value;
        barImageVertical.color = RiskOfRoutes.punishmentBarColor.Value;

        // Both bar images get the same tooltip. A missing TooltipProvider logs and returns, which
        // also skips the labels and the OnPunishmentBarDrawn event.
        var barImages = new Image[] { barImageHorizontal, barImageVertical };
        foreach (var barImage in barImages)
        {
            var tooltip = barImage.GetComponent<TooltipProvider>();
            if (tooltip == null)
            {
                Error($"{nameof(DrawMap)}: No tooltip provider for bar images");
                return;
            }

            tooltip.titleToken = "PUNISHMENT_BAR_NAME";
            // The body is a formatted string rather than a token, with the period truncated to
            // whole minutes.
            tooltip.bodyToken = Language.GetStringFormatted("PUNISHMENT_BAR_DESCRIPTION",
                                                            (int)StageModifierDirector.instance.punishmentTime);
            tooltip.titleColor = RiskOfRoutes.punishmentBarColor.Value;
        }

        var labels = new[] { labelHorizontal, labelVertical };
        foreach (var label in labels)
        {
            if (label == null)
            {
                Error($"{nameof(DrawMap)}: No label found");
                return;
            }

            var tooltip = label.GetComponent<TooltipProvider>();
            if (tooltip == null)
            {
                Error($"{nameof(DrawMap)}: No tooltip provider for punish label");
                return;
            }

            tooltip.titleToken = Language.GetStringFormatted("PUNISHMENT_VALUE_NAME", punishments);
            tooltip.bodyToken = "PUNISHMENT_VALUE_DESCRIPTION";
            tooltip.titleColor = RiskOfRoutes.punishmentBarColor.Value;
            var tmp = label.GetComponent<TextMeshProUGUI>();
            if (tmp == null)
            {
                Error($"{nameof(DrawMap)}: No text component found");
                return;
            }

            // The vertical label shows only the bare count, while the horizontal label below gets
            // the full formatted text.
            if (label == labelVertical)
            {
                tmp.text = $"{punishments}";
                continue;
            }

            tmp.text = Language.GetStringFormatted("PUNISHMENT_VALUE_NAME", punishments);
        }

        OnPunishmentBarDrawn?.Invoke(gameObject);
    }

    /// <summary>
    /// selectedNodeCoords is cast to int grid coordinates. isObjective controls whether the
    /// selected node and the start node get the ping animation.
    /// </summary>
    public void DrawMap(Vector2 selectedNodeCoords, bool isObjective = false)
    {
        transform.localPosition = DefaultPos;

        // The bar is refreshed even when the map turns out empty and the method returns early
        // below.
        DrawBar();

        // The container is cleared before MapNodes, because the rects stored in the dictionary
        // belong to the objects being destroyed.
        ClearContainer();

        MapNodes.Clear();

        var width = StageModifierDirector.instance.mapWidth;
        var height = StageModifierDirector.instance.mapHeight;
        var isMoonVisited = StageModifierDirector.instance.isMoonVisited;
        var foundFalse = false;

        var map = StageModifierDirector.instance.routeNodesSynced;

        // An empty or null node list leaves the container cleared but undrawn, and OnRouteMapDrawn
        // does not fire.
        if (map == null || map.Count == 0)
        {
            if (map == null) Error($"{nameof(DrawMap)}: Map is null");
            if (map != null && map.Count == 0) Error($"{nameof(DrawMap)}: Map is empty");
            return;
        }

        // Config values are percentages; 80 gives a 0.8 scale on the whole map.
        var globalScale = RiskOfRoutes.routeMapSize.Value / 100f;
        var rect = GetComponent<RectTransform>();
        rect.localScale = new Vector3(globalScale, globalScale, 1f);

        // Icons are 42 units at 100 percent; an icon size of 150 gives 63.
        var iconScale = 42f * (RiskOfRoutes.routeMapIconSize.Value / 100f);

        var selectedNode = GetNode((int)selectedNodeCoords.x, (int)selectedNodeCoords.y, map, height);
        // draw the container of all nodes
        var linesContainer = new GameObject("Lines", typeof(RectTransform)).transform;
        // Lines is parented before Nodes, so Unity UI renders the lines underneath the node icons.
        linesContainer.SetParent(nodeContainer, false);
        var nodesContainer = new GameObject("Nodes", typeof(RectTransform)).transform;
        nodesContainer.SetParent(nodeContainer, false);
        var pingCurve = AssetManager.pingCurve;
        // draw start node
        var startNode = Instantiate(nodePrefab, nodesContainer);
        var startRect = startNode.GetComponent<RectTransform>();
        // build lanes and get count for iterations
        var lanes = GetEffectiveWidth(selectedNode, width, height, map);
        var count = lanes.Count;
        // set up scaling
        var fullW = nodeContainer.rect.width;
        var fullH = nodeContainer.rect.height;
        // Borders take a twentieth of the width and a tenth of the height from each side, leaving
        // 90% by 80% for the grid.
        var borderX = fullW / 20f;
        var borderY = fullH / 10f;

        var usableW = fullW - borderX * 2f;
        var usableH = fullH - borderY * 2f;

        // dynamically size the grid based on the number of available lanes
        var stepX = isMapVertical
            ? usableW / Mathf.Max(count - 1, 1)
            : usableW / height;

        // Rows split the long axis into height steps, and lanes split the short axis into count -
        // 1 gaps; Mathf.Max keeps one lane from dividing by zero. Example: usableH 400 with 3
        // lanes gives a step of 200, so the lanes sit at -200, 0 and 200.
        var stepY = isMapVertical
            ? usableH / height
            : usableH / Mathf.Max(count - 1, 1);

        // get directions / positions right.
        startRect.anchorMin = new Vector2(0.5f, 0.5f);
        startRect.anchorMax = new Vector2(0.5f, 0.5f);

        // The start node sits at the far positive end of the long axis, past the last row.
        var xStart = isMapVertical ? 0 : usableW / 2;
        var yStart = isMapVertical ? usableH / 2 : 0;

        startRect.anchoredPosition = new Vector2(xStart, yStart);
        startRect.sizeDelta = new Vector2(75f, 75f);
        // set sprite and visited color if applicable
        var startImage = startNode.GetComponent<Image>();
        startImage.sprite = objective;
        // Same gold as visited nodes and lines, shown once the moon has been visited.
        if (isMoonVisited) startImage.color = new Color(0.887f, 0.87f, 0.172f, 1f);

        // draw map nodes
        for (var i = 0; i < width + 1; i++)
        {
            // Column i is positioned by its index in the lane list, not by i itself, which closes
            // the gaps left by hidden columns.
            var laneIndex = lanes.IndexOf(i);
            if (laneIndex == -1) continue;

            for (var j = 0; j < height; j++)
            {
                var node = GetNode(i, j, map, height);

                // Set during this pass, before the Colossus link check in the line pass reads it,
                // so the order of the two loops matters.
                if (node.portalType == RoutePortalType.FalseSon && node.visited)
                    foundFalse = true;

                var baseAltar = node.portalType == RoutePortalType.Colossus // Colossus Only
                                || node.portalType == RoutePortalType.FalseSon // False Son Only
                                || node.portalType == RoutePortalType.Hardware; // Void Only

                var bottomNode =
                    node.portalType == RoutePortalType.SolusWing; // egg node, for those WHO USE assetbundles mod :skull:

                // this ignores empty nodes (those exclusively used for lines) as well as the first node
                // also dont draw special nodes when locked, excluding selected node since thats where the player is
                if (node.x == -1 || node.y == -1)
                    continue;

                // Row 0 entries with no portal type are still placed; SetIconAndTooltip returns
                // early for them, leaving the prefab look unchanged.
                if (node.portalType == RoutePortalType.None && j != 0)
                    continue;

                // Altar and SolusWing nodes stay hidden until visited or selected. These
                // conditions match GetEffectiveWidth, so the lane count fits what is drawn here.
                if ((baseAltar || bottomNode) && !node.visited && !node.Equals(selectedNode))
                    continue;

                // position node
                float xPos, yPos;
                // Horizontal example: usableW 900 and height 10 give stepX 90. Row 0 sits at -450,
                // rows 1 to 9 sit at -360 up to 360, and the start node sits at 450.
                if (isMapVertical)
                {
                    if (j == 0)
                    {
                        xPos = 0;
                        yPos = -(usableH / 2); // start node is the bottom
                    }
                    else
                    {
                        xPos = -(usableW / 2) + laneIndex * stepX;
                        yPos = -(usableH / 2) + j * stepY;
                    }
                }
                else
                {
                    if (j == 0)
                    {
                        xPos = -(usableW / 2); // start node is the bottom
                        yPos = 0;
                    }
                    else
                    {
                        xPos = -(usableW / 2) + j * stepX; // swap i and j
                        yPos = -(usableH / 2) + laneIndex * stepY;
                    }
                }

                var drawnNode = Instantiate(nodePrefab, nodesContainer);
                var drawnRect = drawnNode.GetComponent<RectTransform>();

                // The selected node pulses only on objective redraws and before the moon is
                // visited, and only when the shared curve asset is loaded.
                if (node.Equals(selectedNode)
                    && pingCurve != null
                    && !isMoonVisited
                    && isObjective)
                {
                    var obj = drawnNode.AddComponent<ObjectScaleCurve>();

                    obj.useOverallCurveOnly = pingCurve.useOverallCurveOnly;
                    obj.overallCurve = pingCurve.overallCurve;

                    obj.curveX = pingCurve.curveX;
                    obj.curveY = pingCurve.curveY;
                    obj.curveZ = pingCurve.curveZ;

                    obj.timeMax = pingCurve.timeMax;

                    // AddComponent already ran OnEnable before the curves were copied in, so
                    // toggling the component runs it again with the copied settings.
                    obj.enabled = false;
                    obj.enabled = true;
                }

                drawnRect.anchorMin = new Vector2(0.5f, 0.5f);
                drawnRect.anchorMax = new Vector2(0.5f, 0.5f);

                drawnRect.anchoredPosition = new Vector2(xPos, yPos);
                drawnRect.sizeDelta = new Vector2(iconScale, iconScale);

                // The selected node is gold along with visited ones, marking where the player
                // stands.
                var activeNode = node.visited || node.Equals(selectedNode);
                SetIconAndTooltip(drawnNode, GetNode(i, j, map, height).portalType, i, j, activeNode);
                // Dictionary.Add throws on a duplicate key, so each node may be placed only once
                // per draw.
                MapNodes.Add(node, drawnRect);
            }
        }

        // The start node pings whenever the moon is visited or this is an objective redraw.
        if (isMoonVisited || isObjective)
        {
            var pingObj = startNode.AddComponent<ObjectScaleCurve>();

            pingObj.useOverallCurveOnly = pingCurve.useOverallCurveOnly;
            pingObj.overallCurve = pingCurve.overallCurve;

            pingObj.curveX = pingCurve.curveX;
            pingObj.curveY = pingCurve.curveY;
            pingObj.curveZ = pingCurve.curveZ;

            pingObj.timeMax = pingCurve.timeMax;

            pingObj.enabled = false;
            pingObj.enabled = true;
        }

        // i HAD to do some jank crap for a second loop.
        // obviously line-drawing depends on node positions
        // so doing it in the above loop would always ruin whole
        // lanes because some nodes in said line didn't exist,
        // thus it was unable to match and draw the line
        foreach (var nodePair in MapNodes)
        {
            var key = nodePair.Key;
            // Last-row nodes link back to the start node; those lines turn gold only after the
            // moon is visited.
            var nodeRect = nodePair.Value;

            // draw line to start node
            if (key.y == height - 1)
                DrawLine(nodeRect.anchoredPosition, startRect.anchoredPosition, linesContainer,
                         key.visited && isMoonVisited);

            // Bonus portal links are included here, so altar nodes get connected.
            var childNodes = GetChildren(key, map, height, true);
            // draw lines to child nodes
            foreach (var childNode in childNodes)
            {
                // continue if its a locked portal node
                // we do this here and not at the above skip because it would not draw the line
                if ((key.portalType == RoutePortalType.Colossus || key.portalType == RoutePortalType.FalseSon) &&
                    !childNode.visited && !childNode.Equals(selectedNode))
                    continue;

                // cannot link to colossus if false son exists and isn't visited
                if (key.portalType == RoutePortalType.Colossus && childNode.portalType != RoutePortalType.Colossus &&
                    childNode.portalType != RoutePortalType.FalseSon && foundFalse)
                    continue;

                // Children that were never placed, such as hidden altars or padding, are missing
                // from MapNodes, so no line is drawn to them.
                if (MapNodes.TryGetValue(childNode, out var childNodeRect))
                {
                    DrawLine(nodeRect.anchoredPosition, childNodeRect.anchoredPosition,
                             linesContainer, childNode.visited && key.visited);

                    // Intermission icons appear only on segments where both ends were visited and
                    // the config option is enabled.
                    if (RiskOfRoutes.showIntermissionNodes.Value && key.visited && childNode.visited)
                        DrawIntermissionNodes(nodesContainer, nodeRect, childNode, childNodeRect);
                }
            }
        }

        OnRouteMapDrawn?.Invoke(gameObject);
    }

    /// <summary>
    /// Places one small icon for each intermission stage recorded on the child node, spread evenly
    /// along the segment from startRect to endRect.
    /// </summary>
    void DrawIntermissionNodes(Transform nodesContainer, RectTransform startRect, RouteNodeSync childNode, RectTransform endRect)
    {
        List<RoutePortalType> prevVisited = [];
        if (childNode.shopVisited) prevVisited.Add(RoutePortalType.Shop);
        if (childNode.goldshoresVisited) prevVisited.Add(RoutePortalType.Goldshores);
        if (childNode.voidFieldsVisited) prevVisited.Add(RoutePortalType.Arena);

        for (int n = 0; n < prevVisited.Count; n++)
        {
            var portalType = prevVisited[n];

            float fractionRaw = n + 1;
            float splits = 1 + prevVisited.Count;
            
            var visitedNode = Instantiate(nodePrefab, nodesContainer);
            var rectTransform = visitedNode.GetComponent<RectTransform>();
            rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransform.sizeDelta = new Vector2(36f, 36f);
            // Linear interpolation at (n + 1) / (count + 1). With two icons, splits is 3, so the
            // first icon sits 1/3 of the way and the second 2/3.
            rectTransform.anchoredPosition = startRect.anchoredPosition * ((splits - fractionRaw) / splits) + endRect.anchoredPosition * (fractionRaw / splits);
            // A grid position of -1 is passed because these icons are not on the grid, and they
            // are always tinted as visited.
            SetIconAndTooltip(visitedNode, portalType, -1, -1, true);
        }
    }

    /// <summary>
    /// Draws one line as a thin image, stretched to the segment's length and rotated to its angle.
    /// </summary>
    private void DrawLine(Vector2 start, Vector2 end, Transform lineContainer, bool visited = false)
    {
        var line = Instantiate(linePrefab, lineContainer);
        var lineRect = line.GetComponent<RectTransform>();

        var diff = end - start;
        var length = diff.magnitude;
        // Example: from (0,0) to (30,40) the length is 50, the angle is about 53.13 degrees, and
        // the image is placed at the midpoint (15,20).
        var angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;

        if (visited)
        {
            line.GetComponent<Image>().color = new Color(0.887f, 0.87f, 0.172f, 1f);
        }

        line.GetComponent<Image>().sprite = lineImage;

        // Three units thick and as long as the segment; the anchored position is set to the
        // midpoint.
        lineRect.sizeDelta = new Vector2(length, 3f);
        lineRect.anchoredPosition = start + diff / 2;
        lineRect.localRotation = Quaternion.Euler(0, 0, angle);
    }

    /// <summary>
    /// x and y are accepted but not read in this method.
    /// </summary>
    private void SetIconAndTooltip(GameObject routeNode, RoutePortalType portalType, int x = -1, int y = -1,
                                   bool visited = false)
    {
        var routeValue = empty;
        switch (portalType)
        {
            // A None node gets no sprite and no tooltip, so the prefab keeps its default look.
            case RoutePortalType.None:
                return;
            case RoutePortalType.Rare:
                routeValue = rare;
                break;
            case RoutePortalType.ItemType:
                routeValue = item;
                break;
            case RoutePortalType.DroneType:
                routeValue = drone;
                break;
            case RoutePortalType.ChefType:
                routeValue = chef;
                break;
            case RoutePortalType.Colossus:
                routeValue = colossus;
                break;
            case RoutePortalType.Hardware:
                routeValue = hardware;
                break;
            case RoutePortalType.SolusWing:
                routeValue = solusWing;
                break;
            case RoutePortalType.Goldshores:
                routeValue = goldShores;
                break;
            case RoutePortalType.Shop:
                routeValue = shop;
                break;
            case RoutePortalType.Arena:
                routeValue = voidFields;
                break;
            case RoutePortalType.FalseSon:
                routeValue = falseSon;
                break;
            case RoutePortalType.Combat:
                routeValue = combat;
                break;
            case RoutePortalType.Heal:
                routeValue = heal;
                break;
            case RoutePortalType.Utility:
                routeValue = utility;
                break;
            case RoutePortalType.Starting:
                routeValue = starting;
                break;
            default:
                routeValue = empty;
                break;
        }

        var routeImage = routeNode.GetComponent<Image>();
        var tooltip = routeNode.AddComponent<TooltipProvider>();
        // Tokens come from the enum name in upper case, so Goldshores becomes
        // ROUTENODE_GOLDSHORES_NAME and ROUTENODE_GOLDSHORES_DESCRIPTION.
        var name = portalType.ToString().ToUpper();
        tooltip.titleToken = $"ROUTENODE_{name}_NAME";
        tooltip.bodyToken = $"ROUTENODE_{name}_DESCRIPTION";
        tooltip.titleColor = new Color(0.9647059f, 0.3529412f, 0.22745098f);
        routeImage.sprite = routeValue;
        // Only visited nodes are recoloured; others keep the prefab's Image colour.
        if (visited) routeImage.color = new Color(0.887f, 0.87f, 0.172f, 1f);
    }

    private void ClearContainer()
    {
        // Iterates backwards so that destroying a child never shifts the indices still to be
        // visited; DestroyImmediate removes the children at once rather than at the end of the
        // frame.
        for (var i = nodeContainer.childCount - 1; i >= 0; i--)
            DestroyImmediate(nodeContainer.GetChild(i).gameObject);
    }

    /// <summary>
    /// Returns, in ascending order, the column indices 0 to width inclusive that hold at least one
    /// node DrawMap would show; DrawMap uses this list for both its lane count and its lane
    /// positions.
    /// </summary>
    public List<int> GetEffectiveWidth(RouteNodeSync selectedNode, int width, int height,
                                       List<RouteNodeSync> map)
    {
        List<int> columns = [];
        for (var i = 0; i < width + 1; i++)
        {
            var isColumnValid = false;

            for (var j = 0; j < height; j++)
            {
                var node = GetNode(i, j, map, height);

                // padding nodes (cursed) - dont even show them
                if (node.x == -1 || node.y == -1)
                    continue;

                if (node.portalType == RoutePortalType.None)
                    continue;

                var baseAltar = node.portalType == RoutePortalType.Colossus // Colossus Only
                                || node.portalType == RoutePortalType.FalseSon // False Son Only
                                || node.portalType == RoutePortalType.Hardware; // Void Only

                var bottomNode =
                    node.portalType == RoutePortalType.SolusWing; // egg node, for those WHO USE assetbundles mod :skull:

                // draw special nodes if its on the path (i.e. selected)
                var noBaseOrSelected = !((baseAltar || bottomNode) && !node.visited && !node.Equals(selectedNode));
                // The double negation leaves just the hidden case: an altar or SolusWing node that
                // is neither visited nor selected. Such nodes do not make a column valid.
                if (!noBaseOrSelected)
                    continue;

                isColumnValid = true;
                // One visible node is enough, so the scan of that column stops early.
                break;
            }

            if (isColumnValid)
                columns.Add(i);
        }

        return columns;
    }

    /// <summary>
    /// Collects the nodes reachable from node in the order left, front, right and then the optional
    /// bonus portal. A coordinate of -1 on either axis means that link does not exist.
    /// </summary>
    public List<RouteNodeSync> GetChildren(RouteNodeSync node,
                                           List<RouteNodeSync> map,
                                           int height,
                                           bool usePortalNode = false)
    {
        List<RouteNodeSync> children = [];

        // NEVER do the left & right override, it causes edge case desyncs, even though technically its fine
        if (node.leftX != -1 && node.leftY != -1)
            children.Add(GetNode(node.leftX, node.leftY, map, height));
        if (node.frontX != -1 && node.frontY != -1)
            children.Add(GetNode(node.frontX, node.frontY, map, height));
        if (node.rightX != -1 && node.rightY != -1)
            children.Add(GetNode(node.rightX, node.rightY, map, height));
        if (usePortalNode && node.bonusX != -1 && node.bonusY != -1)
            children.Add(GetNode(node.bonusX, node.bonusY, map, height));

        return children;
    }
    public RouteNodeSync GetNode(int x, int y,
                                 List<RouteNodeSync> map, int mapHeight)
    {
        // Column-major layout: with mapHeight 5, node (2,3) is at index 13.
        var index = x * mapHeight + y;

        // retrieve node from list, fill with padding if O.O.B.
        if (map != null && index >= 0 && index < map.Count)
            return map[index];

        // Negative or out-of-range indices, and a null list, return a fresh node rather than
        // throwing, so callers always get an object back.
        return new RouteNodeSync();
    }
}
