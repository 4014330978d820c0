/*
 * Callback given a Pathfinding Path and the current position that returns a Vector3 array.
 */
using Pathfinding;
using UnityEngine;

public delegate Vector3[] GetNextTargetDelegate(Path p, Vector3 currentPosition);
