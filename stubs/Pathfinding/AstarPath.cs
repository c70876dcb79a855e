// Stand-in for the A* Pathfinding Project's AstarPath and AstarData (the library's enums,
// delegates and interfaces are in src/): holds the graphs, scans them, applies graph updates and
// finds the nearest node.
using System;
using UnityEngine;
using Pathfinding;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    public AstarData astarData = new AstarData();
    public PathLog logPathResults = PathLog.Normal;

    public NavGraph[] graphs { get { return astarData.graphs; } }

    void Awake()
    {
        active = this;
    }

    public void Scan()
    {
        foreach (NavGraph graph in graphs)
            if (graph != null)
                graph.Scan();
    }

    // Applied at once: a path here is searched when it is asked for, so none waits on an update.
    public void UpdateGraphs(GraphUpdateObject o)
    {
        foreach (NavGraph graph in graphs)
            if (graph != null)
                graph.UpdateArea(o);
    }

    public NNInfo GetNearest(Vector3 position)
    {
        return GetNearest(position, false);
    }

    internal NNInfo GetNearest(Vector3 position, bool walkable)
    {
        GraphNode best = null;
        foreach (NavGraph graph in graphs)
        {
            GraphNode node = graph == null ? null : graph.GetNearest(position, walkable);
            if (node != null && (best == null || (node.position - position).sqrMagnitude < (best.position - position).sqrMagnitude))
                best = node;
        }
        return new NNInfo(best);
    }

    internal void Log(Path p)
    {
        if (logPathResults == PathLog.None || (logPathResults == PathLog.OnlyErrors && !p.error))
            return;
        if (p.error)
            Debug.LogWarning("Path Failed : " + p.errorLog);
        else
            Debug.Log("Path Completed : " + p.vectorPath.Count + " nodes, length " + p.GetTotalLength());
    }
}

namespace Pathfinding
{
    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        // A removed graph leaves an empty slot, which the next added graph fills.
        public NavGraph AddGraph(Type type)
        {
            NavGraph graph = (NavGraph)Activator.CreateInstance(type);
            int i = Array.IndexOf(graphs, null);
            if (i < 0)
            {
                i = graphs.Length;
                Array.Resize(ref graphs, i + 1);
            }
            graphs[i] = graph;
            return graph;
        }

        public bool RemoveGraph(NavGraph graph)
        {
            int i = Array.IndexOf(graphs, graph);
            if (i < 0)
                return false;
            graphs[i] = null;
            return true;
        }
    }
}
