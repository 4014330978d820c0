/*
 * Callback that receives one Pathfinding NavGraph and returns nothing.
 */
using Pathfinding;

public delegate void OnGraphDelegate(NavGraph graph);
