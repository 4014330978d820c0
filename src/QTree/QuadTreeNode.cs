/*
 * Indexes entities by bounding rectangle in a quadtree. A node splits into four quadrants the
 * first time it inserts or updates, unless its area is 10 or less. An entity goes into the deepest
 * child whose bounds fully contain its rectangle; an entity that straddles quadrants stays in the
 * node's own contents. Queries test the node's own contents, then descend only into children that
 * can hold matches. Remove and Update find an entity through SavedInQTreeRect, the rectangle
 * recorded when it was placed, so that field must still describe where the entity is stored.
 */
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace QTree
{
	public class QuadTreeNode
	{
		/// <summary>
		/// Four children created together by CreateSubNodes; they are null until nodesInited is
		/// true.
		/// </summary>
		private QuadTreeNode[] m_nodes;
		private bool nodesInited;
		private List<Entity> m_contents;
		private BoundingRect m_bounds;
		private QuadTreeNode parent;

		public QuadTreeNode(BoundingRect bounds, QuadTreeNode parent)
		{
			this.m_contents = new List<Entity>();
			this.m_nodes = new QuadTreeNode[4];
			this.m_bounds = bounds;
			this.parent = parent;
		}

		public QuadTreeNode Parent
		{
			get
			{
				return parent;
			}
		}

		public bool IsEmpty
		{
			get
			{
				// A node that has children counts as non-empty even when the children hold
				// nothing, so queries still descend into it.
				return m_contents.Count == 0 && !nodesInited;
			}
		}

		public BoundingRect Bounds
		{
			get
			{
				return this.m_bounds;
			}
		}

		public QuadTreeNode[] Nodes
		{
			get
			{
				return this.m_nodes;
			}
		}

		public int Count
		{
			get
			{
				int num = 0;
				if (nodesInited)
				{
					for (int i = 0; i < this.m_nodes.Length; i++)
					{
						QuadTreeNode quadTreeNode = this.m_nodes[i];
						num += quadTreeNode.Count;
					}
				}
				num += this.Contents.Count;
				return num;
			}
		}

		public List<Entity> SubTreeContents
		{
			get
			{
				List<Entity> list = new List<Entity>();
				if (nodesInited)
				{
					for (int i = 0; i < this.m_nodes.Length; i++)
					{
						QuadTreeNode quadTreeNode = this.m_nodes[i];
						list.AddRange(quadTreeNode.SubTreeContents);
					}
				}
				list.AddRange(this.Contents);
				return list;
			}
		}

		public List<Entity> Contents
		{
			get
			{
				return this.m_contents;
			}
		}

		public List<Entity> Query(BoundingRect queryArea)
		{
			List<Entity> list = new List<Entity>();
			this.Query(ref list, queryArea);
			return list;
		}
        
		/// <summary>
		/// The node's own contents are tested one by one first. A child that fully contains the
		/// query area is the only child that can hold more matches, because each child stores only
		/// entities inside its own bounds, so the other siblings are skipped. A child lying fully
		/// inside the area has its whole subtree added without testing each entity. Other children
		/// are searched only when they overlap the area.
		/// </summary>
		private void Query(ref List<Entity> results, BoundingRect queryArea)
		{
			for (int i = 0; i < this.Contents.Count; i++)
			{
                Entity feature = this.Contents[i];
				if (queryArea.IntersectsWith(feature.BoundingRectangle))
				{
					results.Add(feature);
				}
			}
			if (nodesInited)
			{
				for (int j = 0; j < this.m_nodes.Length; j++)
				{
					QuadTreeNode quadTreeNode = this.m_nodes[j];
					if (!quadTreeNode.IsEmpty)
					{
						if (quadTreeNode.Bounds.Contains(queryArea))
						{
							quadTreeNode.Query(ref results, queryArea);
							return;
						}
						if (queryArea.Contains(quadTreeNode.Bounds))
						{
							results.AddRange(quadTreeNode.SubTreeContents);
						}
						else if (quadTreeNode.Bounds.IntersectsWith(queryArea))
						{
							quadTreeNode.Query(ref results, queryArea);
						}
					}
				}
			}
		}

		public List<Entity> Query(BoundingRect area, System.Func<Entity, bool> filter)
		{
			List<Entity> list = new List<Entity>();
			this.Query(ref list, area, filter);
			return list;
		}

		private void Query(ref List<Entity> results, BoundingRect queryArea, System.Func<Entity, bool> filter)
		{
			for (int i = 0; i < this.Contents.Count; i++)
			{
                Entity feature = this.Contents[i];
				if (queryArea.IntersectsWith(feature.BoundingRectangle) && filter(feature))
				{
					results.Add(feature);
				}
			}
			if (nodesInited)
			{
				for (int j = 0; j < this.m_nodes.Length; j++)
				{
					QuadTreeNode quadTreeNode = this.m_nodes[j];
					if (!quadTreeNode.IsEmpty)
					{
						if (quadTreeNode.Bounds.Contains(queryArea))
						{
							quadTreeNode.Query(ref results, queryArea, filter);
							return;
						}
						if (queryArea.Contains(quadTreeNode.Bounds))
						{
							// Even when the subtree lies wholly inside the area, the filter must
							// still run on each entity, so the area test is dropped but the filter
							// is kept.
							quadTreeNode.Query(results, filter);
						}
						else if (quadTreeNode.Bounds.IntersectsWith(queryArea))
						{
							quadTreeNode.Query(ref results, queryArea, filter);
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies only the filter to every entity in this subtree, depth first.
		/// </summary>
		private void Query(List<Entity> results, System.Func<Entity, bool> filter)
		{
			for (int i = 0; i < this.Contents.Count; i++)
			{
                Entity feature = this.Contents[i];
				if (filter(feature))
				{
					results.Add(feature);
				}
			}
			if (nodesInited)
			{
				for (int j = 0; j < this.m_nodes.Length; j++)
				{
					QuadTreeNode quadTreeNode = this.m_nodes[j];
					quadTreeNode.Query(results, filter);
				}
			}
		}

		/// <summary>
		/// Follows the same path as Query but returns its matches in fresh lists. It also appends
		/// to searchList the bounds of each node it walks, and to missedList the entities of those
		/// nodes that failed the area test. Subtrees taken whole through SubTreeContents add
		/// nothing to either list. Either list is created when passed as null.
		/// </summary>
		public List<Entity> DebugQuery(BoundingRect queryArea, ref List<Entity> missedList, ref List<BoundingRect> searchList)
		{
			List<Entity> list = new List<Entity>();
			if (missedList == null)
			{
				missedList = new List<Entity>();
			}
			if (searchList == null)
			{
				searchList = new List<BoundingRect>();
			}
			searchList.Add(Bounds);
			for (int i = 0; i < this.Contents.Count; i++)
			{
                Entity feature = this.Contents[i];
				if (queryArea.IntersectsWith(feature.BoundingRectangle))
				{
					list.Add(feature);
				}
				else
				{
					missedList.Add(feature);
				}
			}
			if (nodesInited)
			{
				for (int j = 0; j < this.m_nodes.Length; j++)
				{
					QuadTreeNode quadTreeNode = this.m_nodes[j];
					if (!quadTreeNode.IsEmpty)
					{
						if (quadTreeNode.Bounds.Contains(queryArea))
						{
							list.AddRange(quadTreeNode.DebugQuery(queryArea, ref missedList, ref searchList));
							break;
						}
						if (queryArea.Contains(quadTreeNode.Bounds))
						{
							list.AddRange(quadTreeNode.SubTreeContents);
						}
						else if (quadTreeNode.Bounds.IntersectsWith(queryArea))
						{
							list.AddRange(quadTreeNode.DebugQuery(queryArea, ref missedList, ref searchList));
						}
					}
				}
			}
			return list;
		}

		public void Insert(Entity item)
		{
			// An entity outside this node is logged and dropped, not stored.
			if (!this.m_bounds.Contains(item.BoundingRectangle))
			{
				Debug.LogWarning("Feature is out of the bounds of this quadtree node " + this.m_bounds + " <> " + item.BoundingRectangle);
			}
			else
			{
				if (!nodesInited)
				{
					// CreateSubNodes may refuse to split a small node. The second check then fails
					// and the entity is stored in this node's contents.
					this.CreateSubNodes();
				}
				if (nodesInited)
				{
					for (int i = 0; i < this.m_nodes.Length; i++)
					{
						QuadTreeNode quadTreeNode = this.m_nodes[i];
						if (quadTreeNode.Bounds.Contains(item.BoundingRectangle))
						{
							quadTreeNode.Insert(item);
							return;
						}
					}
				}
				this.Contents.Add(item);
			}
		}

		public void Remove(Entity item)
		{
			// The stored rectangle is used, not the current one, because the entity is still filed
			// where it was placed. Matching is by Id within the node that the rectangle leads to.
			if (!m_bounds.Contains(item.SavedInQTreeRect))
			{
				Debug.LogWarning("Feature is out of the bounds of this quadtree node " + m_bounds + " <> " + item.SavedInQTreeRect);
				return;
			}
			if (!nodesInited)
			{
				for (int i = 0; i < Contents.Count; i++)
				{
					if (Contents[i].Id == item.Id)
					{
						Contents.RemoveAt(i);
						return;
					}
				}
				return;
			}
			for (int j = 0; j < m_nodes.Length; j++)
			{
				QuadTreeNode quadTreeNode = m_nodes[j];
				if (quadTreeNode.Bounds.Contains(item.SavedInQTreeRect))
				{
					quadTreeNode.Remove(item);
					return;
				}
			}
			for (int i = 0; i < Contents.Count; i++)
			{
				if (Contents[i].Id == item.Id)
				{
					Contents.RemoveAt(i);
					return;
				}
			}
		}
        
		/// <summary>
		/// Walks down to the child that held the entity's old rectangle. If the new rectangle no
		/// longer fits that child, the entity is removed and reinserted from this node. If the
		/// entity sat in this node's contents but now fits a child, it is moved down. In both cases
		/// SavedInQTreeRect is updated. When neither rectangle fits any child, the entity stays
		/// where it is.
		/// </summary>
		public void Update(Entity item)
		{
			if (!this.m_bounds.Contains(item.BoundingRectangle))
			{
				Debug.LogWarning(item.name + "[ " + item.Id + " ] is out of the bounds of this quadtree node " + this.m_bounds + " <> " + item.BoundingRectangle, item);
			}
			else
			{
				if (!nodesInited)
				{
					this.CreateSubNodes();
				}
				if (nodesInited)
				{
					for (int i = 0; i < this.m_nodes.Length; i++)
					{
						QuadTreeNode quadTreeNode = this.m_nodes[i];
						if (quadTreeNode.Bounds.Contains(item.SavedInQTreeRect))
						{
							if (!quadTreeNode.Bounds.Contains(item.BoundingRectangle))
							{
								this.Remove(item);
								item.SavedInQTreeRect = item.BoundingRectangle;
								this.Insert(item);

							}
							else
							{
								quadTreeNode.Update(item);
							}
							return;
						}
						if (quadTreeNode.Bounds.Contains(item.BoundingRectangle))
						{
							this.Remove(item);
							item.SavedInQTreeRect = item.BoundingRectangle;
							this.Insert(item);
							return;
						}
					}
				}
			}
		}
        
		public void ForEach(QuadTree.QTAction action)
		{
			// Pre-order traversal: the node itself is handled before its four children.
			action.Invoke(this);
			if (nodesInited)
			{
				for (int i = 0; i < this.m_nodes.Length; i++)
				{
					QuadTreeNode quadTreeNode = this.m_nodes[i];
					quadTreeNode.ForEach(action);
				}
			}
		}

		private void CreateSubNodes()
		{
			// Nodes with an area of 10 or less stay leaves. Example: a 20x20 node splits into four
			// 10x10 nodes with area 100, which split into 5x5 nodes with area 25, which split into
			// 2.5x2.5 nodes. Those have an area of 6.25 and never split.
			if (this.m_bounds.Height * this.m_bounds.Width <= 10)
			{
				return;
			}
			float num = this.m_bounds.Width / 2f;
			float num2 = this.m_bounds.Height / 2f;
			// Each quadrant is half the width and half the height. Child 0 starts at Location,
			// child 1 is offset by half the height, child 2 by half the width, and child 3 by
			// both.
			this.m_nodes[0] = new QuadTreeNode(new BoundingRect(this.m_bounds.Location, new Size(num, num2)), this);
			this.m_nodes[1] = new QuadTreeNode(new BoundingRect(new Point(this.m_bounds.Left, this.m_bounds.Bottom + num2), new Size(num, num2)), this);
			this.m_nodes[2] = new QuadTreeNode(new BoundingRect(new Point(this.m_bounds.Left + num, this.m_bounds.Bottom), new Size(num, num2)), this);
			this.m_nodes[3] = new QuadTreeNode(new BoundingRect(new Point(this.m_bounds.Left + num, this.m_bounds.Bottom + num2), new Size(num, num2)), this);
			nodesInited = true;
		}
	}
}
