/*
 * Repeatedly queries the quad tree for entities inside a circle, a line with a range, a triangle
 * or a polygon, and reports each one to subscribers until the object is destroyed. Callers add the
 * component, call Initialize and subscribe to onEntityTrigger. Start schedules destruction after
 * lifeTime, Update runs one shape query per checkInterval, and OnDestroy raises onDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

using Assets._Controllable.BasicEntity;
using QTree;
using System;

public class SkillTrigger : MonoBehaviour
{
	
	/// <summary>
	/// points2D must hold at least one point for Area, two for Line and three for Triangle,
	/// matching the indexes the Check methods read.
	/// </summary>
	public SkillTriggerType activatorType;

	public Vector2[] points2D;

    public event Action<Entity, SkillTrigger> onEntityTrigger;
    public event Action<SkillTrigger> onDestroy;

    public float checkInterval = 1;
    public float range;
    public float lifeTime;

    /// <summary>
    /// Starts at zero, so the first check happens on the first Update.
    /// </summary>
    float nextCheckTime;
	
	public void Initialize(SkillTriggerType activatorType, Vector2[] points2D, float checkInterval, float range, float lifeTime)
	{
        this.activatorType = activatorType;
        this.points2D = points2D;
        this.checkInterval = checkInterval;
        this.range = range;
        this.lifeTime = lifeTime;
	}

    private void Start()
    {
        // When Initialize is called right after AddComponent, Start runs later, so lifeTime is
        // already set here.
        Destroy(gameObject, lifeTime);
    }

    void Update()
	{
        // With no subscribers, no query is made and the check time is not advanced, so the first
        // check follows as soon as a handler is attached.
        if (Time.time < nextCheckTime || onEntityTrigger == null || QuadTreeSystem.instance == null) 
            return;

        nextCheckTime = Time.time + checkInterval;

        if (activatorType == SkillTriggerType.Area) CheckArea();
        if (activatorType == SkillTriggerType.Line) CheckLine();
        if (activatorType == SkillTriggerType.Triangle) CheckTriangle();
        if (activatorType == SkillTriggerType.Polygon) CheckPolygon();
	}

	public void CheckArea()
	{
		var entities = QuadTreeFinder.FindCircle(points2D[0], range);
		OnFindEntities(entities);
	}


	public void CheckLine()
	{
		var entities = QuadTreeFinder.FindInLine(points2D[0], points2D[1], range);
		OnFindEntities(entities);
	}


	public void CheckTriangle()
	{
		var entities = QuadTreeFinder.FindTriangle(points2D[0], points2D[1], points2D[2]);
		OnFindEntities(entities);
	}


	public void CheckPolygon()
	{
		var entities = QuadTreeFinder.FindInPoly(points2D);
		OnFindEntities(entities);
	}

    void OnFindEntities(List<Entity> entities)
    {
        for (int i = 0; i < entities.Count; i++)
        {
            onEntityTrigger(entities[i], this);
        }
    }

    void OnDestroy()
    {
        if (onDestroy != null)
            onDestroy(this);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        for (int i = 0; i < points2D.Length; i++)
        {
            var p = new Vector3(points2D[i].x, transform.position.y, points2D[i].y);
            Gizmos.DrawWireSphere(p, range);

            if (i < points2D.Length - 1)
            {
                var p2 = new Vector3(points2D[i + 1].x, transform.position.y, points2D[i + 1].y);
                Gizmos.DrawLine(p, p2);
            }
        }
    }
}
