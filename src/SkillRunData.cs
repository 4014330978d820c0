/*
 * A plain data object carrying a skill's global id, a target entity and an array of positions.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

public class SkillRunData
{
    public int skillGlobalId;
    public IEntityControllable entityTarget;
    public Vector3[] positionData;
}
