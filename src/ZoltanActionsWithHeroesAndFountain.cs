/*
 * Wraps the inherited fountain-directed line-shot cast into two named coroutine actions, each
 * bound to a fixed skill index.
 */
using System.Collections.Generic;

using React;

using Assets._Controllable.BasicEntity;
using UnityEngine;

class ZoltanActionsWithHeroesAndFountain : ActionsWithHeroesAndFountain
{
    /// <summary>
    /// Skill indices passed to the base line-shot cast.
    /// </summary>
    private const int BullRushID = 0;
    private const int WhirlingDwarvishID = 1;
    private const int WorthItID = 2;


    public IEnumerator<NodeResult> CastBullRushTowordsFountain()
    {
        return CastLineShotTowardsFountain(BullRushID);
    }

    public IEnumerator<NodeResult> CastWorthItTowardsFountain()
    {
        return CastLineShotTowardsFountain(WorthItID);
    }
}
