/*
 * Defines network-sync forms of stage modifiers and route nodes, plus lists that write and read
 * them with Unity's networking writer and reader. A route node is flattened into its own
 * coordinates and the coordinates of its left, front, right and portal links, with -1 meaning no
 * link. A receiver therefore has to rebuild links by looking nodes up by position. Each list's
 * read method takes fields in exactly the order its write method emits them, so the two must
 * change together.
 */
using System;
//Server sync
using UnityEngine.Networking;
using RiskOfRoutes.StageModifiers;
namespace SamplePlugin
{
    //------------------Modifiers---------------------
    [Serializable]
    public struct ModifierSync : IEquatable<ModifierSync>
    {
        public string name;
        public int stack;
        public bool isArtifact;
        /// <summary>
        /// Stack defaults to 1 here; the other constructor takes it explicitly.
        /// </summary>
        public ModifierSync(ModifierDef mod)
        {
            name = mod.name;
            stack = 1;
            isArtifact = mod.isArtifact;

        }

        public ModifierSync(ModifierDef mod, int stack)
        {
            name = mod.name;
            this.stack = stack;
            isArtifact = mod.isArtifact;

        }

        /// <summary>
        /// Value equality over all three fields, so the same modifier at a different stack counts
        /// as a different entry.
        /// </summary>
        public bool Equals(ModifierSync other)
        {
            return this.name == other.name && this.stack == other.stack && this.isArtifact == other.isArtifact;
        }
    }
    public class SyncListModifier : SyncListStruct<ModifierSync>
    {
        public override void SerializeItem(NetworkWriter writer, ModifierSync item)
        {
            writer.Write(item.name);
            // Stack is sent as a packed unsigned value. A negative stack survives the unchecked
            // casts both ways, but it becomes a large number that takes more bytes.
            writer.WritePackedUInt32((uint)item.stack);
            writer.Write(item.isArtifact);
        }

        public override ModifierSync DeserializeItem(NetworkReader reader)
        {
            // Reads the name, then the stack, then the flag, matching the order SerializeItem
            // writes them.
            return new ModifierSync
            {
                name = reader.ReadString(),
                stack = (int)reader.ReadPackedUInt32(),
                isArtifact = reader.ReadBoolean(),
            };
        }
    }

    //------------------Maps ---------------------
    [Serializable]
    public struct RouteNodeSync : IEquatable<RouteNodeSync>
    {
        public RoutePortalType portalType;

        public int x;
        public int y;

        /// <summary>
        /// Link coordinates; -1 in both fields means that link is absent.
        /// </summary>
        public int frontX;
        public int frontY;
        public int leftX;
        public int leftY;
        public int rightX;
        public int rightY;
        /// <summary>
        /// Coordinates of portalNode, which may lie in the map's spare column.
        /// </summary>
        public int bonusX;
        public int bonusY;
        public bool visited;

        public bool shopVisited;
        public bool goldshoresVisited;
        public bool voidFieldsVisited;

        /// <summary>
        /// Every coordinate starts at -1, so any link that is null keeps -1 after the copies below.
        /// </summary>
        public RouteNodeSync(RouteMap.RouteNode node)
        {
            //setting all to -1 just in case
            this.x = -1;
            this.y = -1;
            this.frontX = -1;
            this.frontY = -1;
            this.leftX = -1;
            this.leftY = -1;
            this.rightX = -1;
            this.rightY = -1;
            this.bonusX = -1;
            this.bonusY = -1;

            x = node.x;
            y = node.y;
            visited = node.visited;
            portalType = node.portalType;

            RouteMap.RouteNode front = node.front;
            if (front != null)
            {
                frontX = front.x;
                frontY = front.y;
            }
            RouteMap.RouteNode left = node.left;
            if (left != null)
            {
                leftX = left.x;
                leftY = left.y;
            }
            RouteMap.RouteNode right = node.right;
            if (node.right != null)
            {
                rightX = right.x;
                rightY = right.y;
            }

            if (node.portalNode != null)
            {
                bonusX = node.portalNode.x;
                bonusY = node.portalNode.y;
            }

            this.shopVisited = node.shopVisited;
            this.goldshoresVisited = node.goldshoresVisited;
            this.voidFieldsVisited = node.voidFieldsVisited;

        }


        /// <summary>
        /// Compares every field, so any change to a node's links, type or flags makes the entry
        /// unequal.
        /// </summary>
        public bool Equals(RouteNodeSync other)
        {
            return x == other.x &&
                y == other.y &&
                visited == other.visited &&
                portalType == other.portalType &&
                frontX == other.frontX &&
                frontY == other.frontY &&
                leftX == other.leftX &&
                leftY == other.leftY &&
                rightX == other.rightX &&
                rightY == other.rightY &&
                bonusX == other.bonusX &&
                bonusY == other.bonusY &&
                shopVisited == other.shopVisited &&
                goldshoresVisited == other.goldshoresVisited &&
                voidFieldsVisited == other.voidFieldsVisited;
        }

    }
    public class SyncListRouteNode : SyncListStruct<RouteNodeSync>
    {
        public override void SerializeItem(NetworkWriter writer, RouteNodeSync item)
        {
            // Portal type is written as a full 32-bit int, which ReadInt32 reads back below.
            writer.Write((int)item.portalType);

            writer.WritePackedUInt32((uint)item.x);
            writer.WritePackedUInt32((uint)item.y);
            // The -1 sentinels become the largest unsigned values here; the int casts in
            // DeserializeItem turn them back into -1.
            writer.WritePackedUInt32((uint)item.frontX);
            writer.WritePackedUInt32((uint)item.frontY);
            writer.WritePackedUInt32((uint)item.leftX);
            writer.WritePackedUInt32((uint)item.leftY);
            writer.WritePackedUInt32((uint)item.rightX);
            writer.WritePackedUInt32((uint)item.rightY);
            writer.WritePackedUInt32((uint)item.bonusX);
            writer.WritePackedUInt32((uint)item.bonusY);
            // The four flags come last, in the same order DeserializeItem reads them.
            writer.Write(item.visited);
            writer.Write(item.shopVisited);
            writer.Write(item.goldshoresVisited);
            writer.Write(item.voidFieldsVisited);
        }

        public override RouteNodeSync DeserializeItem(NetworkReader reader)
        {
            // The initializer order sets the read order, which mirrors SerializeItem field by
            // field.
            return new RouteNodeSync
            {
                portalType = (RoutePortalType)reader.ReadInt32(),
                x = (int)reader.ReadPackedUInt32(),
                y = (int)reader.ReadPackedUInt32(),
                frontX = (int)reader.ReadPackedUInt32(),
                frontY = (int)reader.ReadPackedUInt32(),
                leftX = (int)reader.ReadPackedUInt32(),
                leftY = (int)reader.ReadPackedUInt32(),
                rightX = (int)reader.ReadPackedUInt32(),
                rightY = (int)reader.ReadPackedUInt32(),
                bonusX = (int)reader.ReadPackedUInt32(),
                bonusY = (int)reader.ReadPackedUInt32(),
                visited = reader.ReadBoolean(),
                shopVisited = reader.ReadBoolean(),
                goldshoresVisited = reader.ReadBoolean(),
                voidFieldsVisited = reader.ReadBoolean(),
            };
        }

    }
}
