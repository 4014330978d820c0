/*
 * Callback that receives one Pathfinding Progress value and returns nothing.
 */
using Pathfinding;

public delegate void OnScanStatus(Progress progress);
