using UnityEngine;

/// <summary>
/// Axis-aligned rectangle given by its min and max corners.
/// </summary>
public class Boundary 
{
    public Vector2 min = Vector2.zero; // the min x,y coordinate pair of boundary 
    public Vector2 max = Vector2.zero; // the max x,y coordinate pair of boundary 
}
