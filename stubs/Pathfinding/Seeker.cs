// Stand-in for the A* Pathfinding Project's Path and Seeker: an A* search over the graphs of
// AstarPath.active, handed to the caller's OnPathDelegate as soon as it is done.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;
        public string errorLog = "";

        public float GetTotalLength()
        {
            float length = 0;
            for (int i = 1; i < vectorPath.Count; i++)
                length += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
            return length;
        }

        void Fail(string message)
        {
            error = true;
            errorLog = message;
        }

        // Runs from the walkable node nearest the start to the cheapest reached of the walkable
        // nodes nearest the ends. Costs count thousandths of a world unit, as penalties do; a
        // node's penalty is paid on entering it.
        internal void Search(Vector3 start, Vector3[] ends)
        {
            GraphNode from = AstarPath.active.GetNearest(start, true).node;
            HashSet<GraphNode> goals = new HashSet<GraphNode>();
            foreach (Vector3 end in ends)
            {
                GraphNode goal = AstarPath.active.GetNearest(end, true).node;
                if (goal != null)
                    goals.Add(goal);
            }
            if (from == null || goals.Count == 0)
            {
                Fail("Couldn't find a walkable node close to the start or end point");
                return;
            }

            Dictionary<GraphNode, float> cost = new Dictionary<GraphNode, float> { { from, 0 } };
            Dictionary<GraphNode, GraphNode> parent = new Dictionary<GraphNode, GraphNode>();
            HashSet<GraphNode> closed = new HashSet<GraphNode>();
            PriorityQueue<GraphNode, float> open = new PriorityQueue<GraphNode, float>();
            open.Enqueue(from, 0);
            GraphNode node;
            float ignored;
            while (open.TryDequeue(out node, out ignored))
            {
                if (goals.Contains(node))
                {
                    for (GraphNode n = node; n != null; n = parent.GetValueOrDefault(n))
                        vectorPath.Insert(0, n.position);
                    return;
                }
                if (!closed.Add(node))
                    continue;

                void Visit(GraphNode next, float g)
                {
                    g += next.Penalty;
                    float old;
                    if (closed.Contains(next) || (cost.TryGetValue(next, out old) && old <= g))
                        return;
                    cost[next] = g;
                    parent[next] = node;
                    float h = float.MaxValue;
                    foreach (GraphNode goal in goals)
                        h = Mathf.Min(h, Vector3.Distance(next.position, goal.position) * 1000);
                    open.Enqueue(next, g + h);
                }

                foreach (GraphNode next in node.graph.Neighbours(node))
                    Visit(next, cost[node] + Vector3.Distance(node.position, next.position) * 1000);
                for (int i = 0; i < node.connections.Count; i++)
                    if (node.connections[i].Walkable)
                        Visit(node.connections[i], cost[node] + node.connectionCosts[i]);
            }
            Fail("Searched whole area but could not find target");
        }
    }

    public class Seeker : MonoBehaviour
    {
        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            return StartMultiTargetPath(start, new[] { end }, false, callback);
        }

        // vectorPath leads to the target cheapest to reach; paths to every target (pathsForAll)
        // are not kept.
        public Path StartMultiTargetPath(Vector3 start, Vector3[] endPoints, bool pathsForAll, OnPathDelegate callback)
        {
            Path p = new Path();
            p.Search(start, endPoints);
            AstarPath.active.Log(p);
            if (callback != null)
                callback(p);
            return p;
        }
    }
}
