/*
 * Finds entities inside areas of the ground plane. Each shape is first reduced to an axis-aligned
 * rectangle and queried on the QuadTreeSystem's quad tree. Circle, triangle and polygon searches
 * then filter that rough result with an exact shape test, while rectangle searches return the tree
 * result as it is. A Vector2's y is matched against the entity's world z. When no QuadTreeSystem
 * instance exists, every search returns a new empty list. The width-based triangle and thick-line
 * helpers build their shape and pass it on to the point-based searches.
 */
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace QTree
{
	// Returns Entities in certain areas
	public class QuadTreeFinder
	{
		public static List<Entity> FindRect(float left, float bottom, float width, float height)
		{
			if (QuadTreeSystem.instance == null)
			{
				return new List<Entity>();
			}
			
			return QuadTreeSystem.instance.QuadTree.Query(new BoundingRect(left, bottom, width, height));
		}

		public static List<Entity> FindRect(Vector2 middle, float radius)
		{
			if (QuadTreeSystem.instance == null)
			{
				return new List<Entity>();
			}

			return QuadTreeSystem.instance.QuadTree.Query(new BoundingRect(middle, radius));
		}

		public static List<Entity> FindTriangle(Vector2 begin, Vector2 end, float oppositeSideWidth)
		{
			Vector2 dir = end - begin;
			// inv is dir turned a quarter turn and scaled to oppositeSideWidth, which puts the
			// apex at begin and the far side through end. For example, begin (0,0), end (0,2) and
			// width 1 give the corners (1,2), (-1,2) and (0,0).
			Vector2 inv = new Vector2(dir.y, -dir.x).normalized * oppositeSideWidth;
			return FindTriangle(new Vector2(end.x, end.y) + inv, new Vector2(end.x, end.y) - inv, new Vector2(begin.x, begin.y));
		}

		public static List<Entity> FindTriangle(Vector2 p1, Vector2 p2, Vector2 p3)
		{
			if (QuadTreeSystem.instance == null)
			{
				return new List<Entity>();
			}

			float left = Mathf.Min(Mathf.Min(p1.x, p2.x), p3.x);
			float bottom = Mathf.Min(Mathf.Min(p1.y, p2.y), p3.y);
			float right = Mathf.Max(Mathf.Max(p1.x, p2.x), p3.x);
			float top = Mathf.Max(Mathf.Max(p1.y, p2.y), p3.y);

			var list = QuadTreeSystem.instance.QuadTree.Query(new BoundingRect(left, bottom, right - left, top - bottom));
			var newList = new List<Entity>();

			// Check each Entity if they are in the triangle.
			foreach (var o in list)
			{
				if (o == null)
				    continue;

				var pX = o.Position.x;
				var pZ = o.Position.z;
				// Each d gives the signed side of the point relative to one edge. The point is
				// inside or on the triangle when all three share a sign, which works for either
				// winding order.
				float d1 = pX * (p1.y - p2.y) + pZ * (p2.x - p1.x) + (p1.x * p2.y - p1.y * p2.x);
				float d2 = pX * (p2.y - p3.y) + pZ * (p3.x - p2.x) + (p2.x * p3.y - p2.y * p3.x);
				float d3 = pX * (p3.y - p1.y) + pZ * (p1.x - p3.x) + (p3.x * p1.y - p3.y * p1.x);

				if ((d1 <= 0 && d2 <= 0 && d3 <= 0) || (d1 >= 0 && d2 >= 0 && d3 >= 0))
				    newList.Add(o);
			}

			return newList;
		}

		public static List<Entity> FindCircle(Vector2 pos, float range)
		{
			if (QuadTreeSystem.instance == null)
			{
				return new List<Entity>();
			}

			// The query uses the square around the circle. Entities are then kept when their
			// squared distance is within range squared, so no square root is needed.
			var list = QuadTreeSystem.instance.QuadTree.Query(new BoundingRect(pos.x - range, pos.y - range, range * 2, range * 2));
			var newList = new List<Entity>();

			var sqrRange = range * range;
			for (int i = 0; i < list.Count; i++)
			{
				var entity = list[i];
				if (entity == null)
				{
					continue;
				}

				var pX = entity.Position.x;
				var pZ = entity.Position.z;
				var distanceX = pX - pos.x;
				var distanceY = pZ - pos.y;
				if (distanceX * distanceX + distanceY * distanceY <= sqrRange)
				{
					newList.Add(entity);
				}
			}

			return newList;
		}
		
		public static List<Entity> FindInLine(MathSupport.ThickLine poly)
		{
			return FindInPoly(poly);
		}

		public static List<Entity> FindInLine(Vector2 beg, Vector2 end, float width)
		{
			var poly = new MathSupport.ThickLine(beg, end, width);
			return FindInPoly(poly);
		}

		public static List<Entity> FindInPoly(IList<Vector2> poly)
		{
			if (QuadTreeSystem.instance == null)
			{
				return new List<Entity>();
			}

			// Builds the polygon's bounding box. poly needs at least one point, because poly[0] is
			// read unguarded.
			var min = poly[0];
			var max = poly[0];
			for (int i = 1; i < poly.Count; i++)
			{
				if (poly[i].x < min.x)
				{
					min.x = poly[i].x;
				}

				if (poly[i].y < min.y)
				{
					min.y = poly[i].y;
				}

				if (poly[i].x > max.x)
				{
					max.x = poly[i].x;
				}

				if (poly[i].y > max.y)
				{
					max.y = poly[i].y;
				}
			}

			var center = (max + min)*.5f;
			var list = QuadTreeSystem.instance.QuadTree.Query(new BoundingRect(min.x, min.y, Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y)));
			var newList = new List<Entity>();

			foreach (var o in list)
			{
				// An entity whose centre lies outside still counts when the point one radius from
				// its centre, toward the box centre, lies inside, so edge overlap in that
				// direction is caught.
				if (!MathSupport.IsInPoly(poly, o.QuadTreePosition))
				{
					if (!MathSupport.IsInPoly(poly, o.QuadTreePosition + (center - o.QuadTreePosition).normalized * o.Radius))
					{
						continue;
					}
				}

				newList.Add(o);
			}

			return newList;
		}
		
		// Helper function, defines a straight line by the points given => func = ax + by
		private static void CalcFuncLine(Vector2 p1, Vector2 p2, out float a, out float b, out float c)
		{
			if (p1.x == p2.x)
			{
				a = -1.0f;
				b = 0.0f;
				c = p1.x;
				return;
			}
			
			if (p1.y == p2.y)
			{
				a = 0.0f;
				b = 1.0f;
				c = p1.y;
				return;
			}

			// Points on the line satisfy a·x + y = c, with a the negated slope. For example, (0,1)
			// and (1,3) give a = -2 and c = 1.
			a = -(p1.y - p2.y)/(p1.x - p2.x);
			b = 1.0f;
			c = p1.y + a * p1.x;
		}
	}

}
