/*
 * Callback that receives a Pathfinding Path and returns nothing.
 */
using Pathfinding;

public delegate void OnPathDelegate(Path p);
