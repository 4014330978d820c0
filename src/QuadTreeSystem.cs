/*
 * Builds a quadtree over the map area shown by the minimap and exposes it through the QuadTree
 * property. It also draws editor gizmos for the tree's nodes, the entities in them, and rectangles
 * queued for one-pass display. Awake needs a MinimapScreener in the scene.
 */
using UnityEngine;
using Assets._Controllable;
using System.Collections.Generic;
using QTree;
using Assets._Controllable.BasicEntity;



public class QuadTreeSystem : MonoBehaviour {
    
    public static QuadTreeSystem instance;

    private float width;
    private float length;
    private QTree.QuadTree quadTree;
    private List<BoundingRect> rectsToDrawInQueue;

    public bool drawBounds = true;

	/// <summary>
	/// Moves the origin back by 10% of the map size and grows the size by 10%, then applies
	/// Inflate(5,5). A map with left-bottom (0,0) and size (100,200) gives origin (-10,-20) and a
	/// size of 110 by 220 before inflating.
	/// </summary>
	void Awake ()
    {
        instance = this;
        MinimapScreener mm =  FindObjectOfType(typeof(MinimapScreener)) as MinimapScreener;
        float bx = mm.mapLeftBot.x - mm.mapSize.x * .1f;
        float by = mm.mapLeftBot.y - mm.mapSize.y * .1f;
        width = mm.mapSize.x * 1.1f;
        length = mm.mapSize.y * 1.1f;
        QTree.BoundingRect bounds = new QTree.BoundingRect(bx,by, width, length);
        bounds.Inflate(5,5);
        quadTree = new QTree.QuadTree(bounds);
        rectsToDrawInQueue = new List<BoundingRect>();
	}

    void OnDestroy()
    {
        instance = null;
    }

    public void DrawBoundingInQueue(BoundingRect rect)
    {
        rectsToDrawInQueue.Add(rect);
    }
    
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(transform.position, new Vector3(width, 0.01f, length));
        if (quadTree != null)
        {
            quadTree.ForEach(DrawNode);
        }
    }

    /// <summary>
    /// Queued rectangles are drawn once and then cleared, so callers must queue them again for
    /// every gizmo pass to keep them visible.
    /// </summary>
    void OnDrawGizmos()
    {
       
        if (rectsToDrawInQueue == null) return;
        foreach( var rect in rectsToDrawInQueue)
        {
            DrawBounding(rect, Color.white);
        }
        rectsToDrawInQueue.Clear();
    }

    /// <summary>
    /// Node bounds map their x to world x and Top/Bottom to world z. The height rises 0.0001 per
    /// entry so that nodes can be told apart, and the red channel grows with Count, going from cyan
    /// at 0 to white at 255.
    /// </summary>
    private void DrawNode(QTree.QuadTreeNode obj)
    {
        float x = (obj.Bounds.Left + obj.Bounds.Right) * 0.5f;
        float y = transform.position.y + obj.Count * 0.0001f;
        float z = (obj.Bounds.Top + obj.Bounds.Bottom) * 0.5f;
        float width = obj.Bounds.Width;
        float height = obj.Bounds.Height;

        Gizmos.color = new Color(obj.Count / 255f, 1, 1);
        
        Gizmos.DrawWireCube(new Vector3(x, y, z), new Vector3(width, 0.01f, height));
       
        if (drawBounds)
        {
            float yi = 0;
            // Each entity's box is stacked 0.01 above the previous one so that overlapping boxes
            // stay visible.
            foreach (Entity entity in obj.Contents)
            {
                yi += 0.01f;
                Gizmos.color = Color.red;
                x = (entity.BoundingRectangle.Left + entity.BoundingRectangle.Right) * 0.5f;
                z = (entity.BoundingRectangle.Top + entity.BoundingRectangle.Bottom) * 0.5f;
                width = entity.BoundingRectangle.Width;
                height = entity.BoundingRectangle.Height;
                Gizmos.DrawCube(new Vector3(x, y + yi, z), new Vector3(width, 0.01f, height));
            }
        }

    }

    public void DrawBounding(BoundingRect rect, Color c, float offset = 0)
    {
        float x = (rect.Left + rect.Right) * 0.5f;
        float y = transform.position.y + offset;
        float z = (rect.Top + rect.Bottom) * 0.5f;
        float width = rect.Width;
        float height = rect.Height;
        Gizmos.color = c;
        Gizmos.DrawWireCube(new Vector3(x, y, z), new Vector3(width, 0.01f, height));
    }

    public QTree.QuadTree QuadTree
    {
        get
        {
            return quadTree;
        }
    }
}
