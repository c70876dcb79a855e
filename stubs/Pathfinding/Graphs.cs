// Stand-in for the A* Pathfinding Project's graph types: a grid graph of nodes on the XZ plane
// whose walkability and penalties GraphUpdateObjects set; nodes take extra connections.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public struct Int3 { }
    public struct GraphHitInfo { }
    public struct Progress { }

    public struct NNInfo
    {
        public GraphNode node;
        public NNInfo(GraphNode node) { this.node = node; }
    }

    public class GraphNode
    {
        public Vector3 position;
        public bool Walkable = true;
        public uint Penalty;
        internal NavGraph graph;
        internal int index;
        internal readonly List<GraphNode> connections = new List<GraphNode>();
        internal readonly List<uint> connectionCosts = new List<uint>();

        public void AddConnection(GraphNode node, uint cost)
        {
            RemoveConnection(node);
            connections.Add(node);
            connectionCosts.Add(cost);
        }

        public void RemoveConnection(GraphNode node)
        {
            int i = connections.IndexOf(node);
            if (i < 0)
                return;
            connections.RemoveAt(i);
            connectionCosts.RemoveAt(i);
        }
    }

    public class GraphUpdateObject
    {
        public Bounds bounds;
        public bool modifyWalkability;
        public bool setWalkability;
        public int addPenalty;

        public GraphUpdateObject() { }
        public GraphUpdateObject(Bounds b) { bounds = b; }

        // Nothing to back up: this stand-in keeps no undo of graph updates.
        public void WillUpdateNode(GraphNode node) { }

        public void Apply(GraphNode node)
        {
            if (modifyWalkability)
                node.Walkable = setWalkability;
            node.Penalty = (uint)(node.Penalty + addPenalty);
        }
    }

    public abstract class NavGraph
    {
        public string name;
        internal abstract void Scan();
        internal abstract GraphNode GetNearest(Vector3 position, bool walkable);
        internal abstract void UpdateArea(GraphUpdateObject o);
        internal abstract IEnumerable<GraphNode> Neighbours(GraphNode node);
    }

    public class GridGraph : NavGraph
    {
        public int width;
        public int depth;
        public float nodeSize = 1f;
        public Vector3 center;
        public Vector2 unclampedSize;
        GraphNode[] nodes = new GraphNode[0];
        Vector3 corner;

        static readonly int[] dx = { 1, 0, -1, 0, 1, -1, -1, 1 };
        static readonly int[] dz = { 0, 1, 0, -1, 1, 1, -1, -1 };

        public void UpdateSizeFromWidthDepth()
        {
            unclampedSize = new Vector2(width, depth) * nodeSize;
        }

        // No physics runs here, so no collider blocks a node: every node starts walkable.
        internal override void Scan()
        {
            corner = center - new Vector3(unclampedSize.x, 0, unclampedSize.y) / 2;
            nodes = new GraphNode[width * depth];
            for (int i = 0; i < nodes.Length; i++)
                nodes[i] = new GraphNode { graph = this, index = i, position = Mm(corner + new Vector3(i % width + 0.5f, 0, i / width + 0.5f) * nodeSize) };
        }

        // Node positions are kept to the millimetre, as the library's integer positions are.
        static Vector3 Mm(Vector3 v)
        {
            return new Vector3(Mathf.RoundToInt(v.x * 1000) * 0.001f, Mathf.RoundToInt(v.y * 1000) * 0.001f, Mathf.RoundToInt(v.z * 1000) * 0.001f);
        }

        GraphNode At(int x, int z)
        {
            return x < 0 || z < 0 || x >= width || z >= depth ? null : nodes[z * width + x];
        }

        internal override GraphNode GetNearest(Vector3 position, bool walkable)
        {
            if (nodes.Length == 0)
                return null;
            GraphNode best = At(Mathf.Clamp(Mathf.FloorToInt((position.x - corner.x) / nodeSize), 0, width - 1),
                Mathf.Clamp(Mathf.FloorToInt((position.z - corner.z) / nodeSize), 0, depth - 1));
            if (!walkable || best.Walkable)
                return best;
            best = null;
            foreach (GraphNode n in nodes)
                if (n.Walkable && (best == null || (n.position - position).sqrMagnitude < (best.position - position).sqrMagnitude))
                    best = n;
            return best;
        }

        // Every node whose centre lies inside the bounds, seen from above, is updated.
        internal override void UpdateArea(GraphUpdateObject o)
        {
            Vector3 min = (o.bounds.min - corner) / nodeSize, max = (o.bounds.max - corner) / nodeSize;
            for (int z = Math.Max(0, Mathf.CeilToInt(min.z - 0.5f)); z < depth && z + 0.5f <= max.z; z++)
                for (int x = Math.Max(0, Mathf.CeilToInt(min.x - 0.5f)); x < width && x + 0.5f <= max.x; x++)
                {
                    o.WillUpdateNode(nodes[z * width + x]);
                    o.Apply(nodes[z * width + x]);
                }
        }

        // Eight neighbours; a diagonal step may cut a corner, but not pass between two blocked nodes.
        internal override IEnumerable<GraphNode> Neighbours(GraphNode node)
        {
            int x = node.index % width, z = node.index / width;
            for (int i = 0; i < 8; i++)
            {
                GraphNode n = At(x + dx[i], z + dz[i]);
                if (n != null && n.Walkable && (i < 4 || At(x + dx[i], z).Walkable || At(x, z + dz[i]).Walkable))
                    yield return n;
            }
        }
    }
}
