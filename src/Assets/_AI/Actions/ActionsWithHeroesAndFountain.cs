using System.Collections.Generic;
using Assets._Controller.Dispatcher;
using React;
using UnityEngine;

/// <summary>
/// Bot actions for heroes whose skills carry them: a skill cast away from the enemies, towards
/// the own fountain, is an escape.
/// </summary>
public class ActionsWithHeroesAndFountain : HeroActions
{
    /// <summary>
    /// A line skill from the hero, as far as it reaches, towards the fountain.
    /// </summary>
    protected IEnumerator<NodeResult> CastLineShotTowardsFountain(int skillId)
    {
        return CastTowardsFountain(skillId, true);
    }

    /// <summary>
    /// An area skill on the point towards the fountain, as far as it reaches.
    /// </summary>
    protected IEnumerator<NodeResult> CastAreaTargetTowardsFountain(int skillId)
    {
        return CastTowardsFountain(skillId, false);
    }

    private IEnumerator<NodeResult> CastTowardsFountain(int skillId, bool line)
    {
        var skill = Hero.GetSkill(skillId);
        Vector3 toFountain = FountainPosition - Hero.Position;
        toFountain.y = 0;
        if (skill == null || !skill.IsActivable || skill.ManaCost > Hero.Mana || toFountain.sqrMagnitude < 0.01f)
        {
            yield return NodeResult.Failure;
            yield break;
        }

        float distance = line ? skill.Range : Mathf.Min(skill.Range, toFountain.magnitude);
        Vector3 end = Hero.Position + toFountain.normalized * distance;
        var skillParams = new SkillParams();
        skillParams.startPosition = Hero.Position;
        skillParams.endPosition = end;
        skillParams.targetPosition = end;
        Controller.UseSkill(skill, skillParams);
        yield return NodeResult.Success;
    }
}
