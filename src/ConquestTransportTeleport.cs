/*
 * Limits a transport teleport's destination to conquest points that its own team holds. Start
 * sorts all conquest points from furthest to closest. In Closer or Further mode it keeps only the
 * one chosen point. Each periodic check sets the inherited target from a point captured by the
 * teleport's team and runs the base teleport. A child effect object shows whether a destination is
 * currently available.
 */
using System;
using UnityEngine;
using Assets._Client;
using System.Linq;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using QTree;

public class ConquestTransportTeleport : TransportTeleport
{
    private ConquestPoint[] conquestpoints;
    private GameObject effect;
    public TeleportType teleportType;
    protected override void  Start()
    {
        base.Start();
        conquestpoints = (FindObjectsOfType(typeof(ConquestPoint)) as ConquestPoint[]);
        // Comparison returns -1 when the first point is further away, so the array ends furthest
        // first; distances 10, 30 and 20 sort to 30, 20, 10.
        Array.Sort(conquestpoints,Comparison);

        if (conquestpoints.Length > 1)
        {
            if (teleportType == TeleportType.Closer)
            {
                // Closer copies the closest point, which is last after sorting, into slot 0 before
                // trimming, while Further trims directly and keeps the furthest; with 30, 20, 10
                // that keeps 10 or 30.
                conquestpoints[0] = conquestpoints[conquestpoints.Length - 1];
                Array.Resize(ref conquestpoints,1);            
            }
            else if(teleportType == TeleportType.Further)
            {
                Array.Resize(ref conquestpoints, 1);
            }
            // The effect is the first child, and it is looked up only when more than one conquest
            // point exists.
            effect = transform.Cast<Transform>().Select(child => child.gameObject).FirstOrDefault();
        }
    }



    int Comparison(UnityEngine.Object o, UnityEngine.Object o1)
    {
        
        return Vector3.Distance(((ConquestPoint)o).Position, transform.position) > Vector3.Distance(((ConquestPoint)o1).Position, transform.position) ? -1 : 1;
    }

    protected override void TryTeleportUnits()
    {
        switch (teleportType)
        {
            case TeleportType.Default:
                // Default mode takes the first captured point in sorted order, which is the
                // furthest point the team holds.
                for (int i = 0; i < conquestpoints.Length; i++)
                {
                    if (conquestpoints[i].LastCaptureTeam == team)
                    {
                        ShowThatTeleportIsActive(true);
                        target = conquestpoints[i].Position;
                        base.TryTeleportUnits();
                        return;
                    }
                }
                ShowThatTeleportIsActive(false);
                break;
            case TeleportType.Closer:
            case TeleportType.Further:
                if (conquestpoints[0].LastCaptureTeam == team)
                {
                    ShowThatTeleportIsActive(true);
                    target = conquestpoints[0].Position;
                    base.TryTeleportUnits();
                    return;
                }
                ShowThatTeleportIsActive(false);
                break;
        }
    }

    /// <summary>
    /// Changes the effect's active state only when it differs from the wanted one.
    /// </summary>
    void ShowThatTeleportIsActive(bool state)
    {
        if (effect != null)
        {
            if (effect.activeSelf && !state)
            {
                effect.SetActive(false);
            }
            else if (!effect.activeSelf && state)
            {
                effect.SetActive(true);
            }
        }
    }
}
