/*
 * Callback signatures for pathfinding: next-target lookup from a path and position, per-node and
 * per-graph callbacks, path and scan callbacks, scan progress, and a plain no-argument callback.
 */
using UnityEngine;

public delegate Vector3[] GetNextTargetDelegate(Pathfinding.Path p, Vector3 currentPosition);

public delegate void NodeDelegate(Pathfinding.GraphNode node);

public delegate void OnGraphDelegate(Pathfinding.NavGraph graph);

public delegate void OnPathDelegate(Pathfinding.Path p);

public delegate void OnScanDelegate(AstarPath script);

public delegate void OnScanStatus(Pathfinding.Progress progress);

public delegate void OnVoidDelegate();
