using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Polygon tests on the ground plane, where a Vector2 holds world x and z.
/// </summary>
public static class MathSupport
{
    /// <summary>
    /// Even-odd rule: a ray cast from point along +x crosses the polygon's edges an odd number of
    /// times when point lies inside. The polygon closes from its last corner back to the first.
    /// </summary>
    public static bool IsInPoly(IList<Vector2> poly, Vector2 point)
    {
        bool inside = false;
        for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
        {
            if ((poly[i].y > point.y) != (poly[j].y > point.y) &&
                point.x < (poly[j].x - poly[i].x) * (point.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
            {
                inside = !inside;
            }
        }
        return inside;
    }

    /// <summary>
    /// The four corners of a segment widened to width, half on each side: beg - side, beg + side,
    /// end + side, end - side. A zero-length segment collapses to two points.
    /// </summary>
    public class ThickLine : List<Vector2>
    {
        public ThickLine(Vector2 beg, Vector2 end, float width) : base(4)
        {
            Vector2 dir = end - beg;
            Vector2 side = new Vector2(dir.y, -dir.x).normalized * width * 0.5f;
            Add(beg - side);
            Add(beg + side);
            Add(end + side);
            Add(end - side);
        }
    }
}
