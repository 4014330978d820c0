/*
 * Callback that receives one Pathfinding GraphNode and returns nothing.
 */
using Pathfinding;

public delegate void NodeDelegate(GraphNode node);
