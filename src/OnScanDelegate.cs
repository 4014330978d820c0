/*
 * Callback that receives the AstarPath instance and returns nothing.
 */
using Pathfinding;

public delegate void OnScanDelegate(AstarPath script);
