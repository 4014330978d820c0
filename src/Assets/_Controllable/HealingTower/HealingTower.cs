/*
 * A tower entity that creates an aura skill by name when initialized and keeps that skill's ally
 * and enemy boost lists. It also builds two invulnerability boosts, for Armor and MagicResist,
 * tied to the aura. Ally and enemy boosts whose activeTime is under 3 are cut to 1. The aura is
 * the tower's only skill, exposed as id 0.
 */
using UnityEngine;
using Assets._Controller;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Network.Codes;

namespace Assets._Controllable.HealingTower
{
  public class HealingTower : Attacker, IHealingTowerControllable
  {
    public string skillAuraName;
    internal Skill skillAura;
    internal System.Collections.Generic.List<EntityBoost> boosts, invulerabilityBoosts, enemyBoosts;

    public Transform[] targetsCatchPoints;

    public override void Awake()
    {
      base.Awake();
      // Sets the entity type after base Awake, so the base code does not overwrite it.
      EntityType = EType.HealingTower;
    }

    public override void Initialize(IEntityController controller, EntityInitValues initValues, Team team, int entityId)
    {
      base.Initialize(controller, initValues, team, entityId);
      // Creates the aura from skillAuraName, so that field must name a skill SkillManager can
      // create before Initialize runs.
      skillAura = SkillManager.CreateSkill(skillAuraName, this);
      skillAura.Level = 1;

      invulerabilityBoosts = new System.Collections.Generic.List<EntityBoost>();
      invulerabilityBoosts.Add(new EntityBoost(1f, true, BoostType.Armor, 3f, this,  skillAura,  string.Empty, -1, 1));
      invulerabilityBoosts.Add(new EntityBoost(1f, true, BoostType.MagicResist, 3f, this, skillAura, string.Empty, -1, 1));

      boosts = skillAura.AllyBoosts;
      enemyBoosts = skillAura.EnemyBoosts;

      foreach (var boost in boosts)
      {
          // Example: an activeTime of 2.5 becomes 1, while 3 or more is left unchanged.
          if (boost.activeTime < 3f)
              boost.activeTime = 1;
      }
      foreach (var enemyBoost in enemyBoosts)
      {
          if (enemyBoost.activeTime < 3f)
              enemyBoost.activeTime = 1;
      }
    }

    /// <summary>
    /// Maps only the aura to id 0; any other skill gives -1.
    /// </summary>
    public override int FindSkillId(Skill skill)
    {
      if (skill == skillAura) return 0;
      else return -1;
    }

    /// <summary>
    /// Id 0 is the aura; any other id logs a warning and returns null.
    /// </summary>
    public override Skill GetSkill(int id)
    {
      if (id == 0)
        return skillAura;
      else
      {
        Debug.LogWarning("Not found skill "+ id);
        return null;
      }
    }
  }
}
