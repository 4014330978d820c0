using Assets._Controllable.BasicEntity;
using Assets._Controllable.MovementSkill;
using UnityEngine;

public class SkillRunData
{
    public int skillGlobalId;
    public IEntityControllable entityTarget;
    public Vector3[] positionData;
}
